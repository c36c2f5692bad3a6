/*
 * Compares a cached SyncObject with a current one to decide what a sync must change. Group lists
 * are held as one string, split on the configured separator and compared as sets. Profile fields
 * are checked one at a time, stopping at the first difference, and the Is checks log both records
 * as JSON when debug logging is on.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.Serialization.Json;
using jalroTix.Model;

using NLog;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json;

namespace jalroTix
{
	public class SyncObjectTools
	{
		static NLog.Logger logger = LogManager.GetCurrentClassLogger();
		static JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			ReferenceLoopHandling = ReferenceLoopHandling.Serialize
		};


		public static string[] StringSplitter(string bigString)
		{
			// StringSplitOptions.None keeps empty entries: an empty input gives one empty string,
			// and with a separator of "," the input "a,,b" gives a, an empty entry and b.
			string separator = Configuration.Instance.GetServiceConfiguration().GetADStringSeparator();
			// A null list, such as the groups of a record that has none, splits as an empty one.
			return (bigString ?? string.Empty).Split(new string[] { separator }, StringSplitOptions.None);
		}

		public static bool IsGroupAssignmentChanged(SyncObject orig, SyncObject compare)
		{
			string[] origSplit = StringSplitter(orig.groups);
			string[] compareSplit = StringSplitter(compare.groups);

			// Set comparison ignores order and duplicates, so "a,b" and "b,a,a" count as
			// unchanged; null and empty both split to one empty entry and also match.
			HashSet<string> origSet = new HashSet<string>(origSplit);

			if (!origSet.SetEquals(compareSplit))
			{
				TraceDiff(orig, "groups", compare);
				return true;
			}
			return false;
		}

		public static HashSet<string> GetRemovedGroupAssignments(SyncObject orig, SyncObject compare)
		{
			// Returns null, not an empty set, when nothing was cached, so callers must check for
			// null; for example, cached "a,b,c" and current "b" give {a, c}.
			if (string.IsNullOrEmpty(orig.groups))
			{
				return null;
			}

			string[] origSplit = StringSplitter(orig.groups);
			string[] compareSplit = StringSplitter(compare.groups);

			HashSet<string> deltaSet = new HashSet<string>(origSplit.Except(compareSplit));
			return deltaSet;
		}

		public static HashSet<string> GetAddedGroupAssignments(SyncObject orig, SyncObject compare)
		{
			// Null when the current list is empty; for example, cached null and current "a,b" give
			// {a, b}, since the cached side is just one empty entry.
			if (string.IsNullOrEmpty(compare.groups))
			{
				return null;
			}

			string[] origSplit = StringSplitter(orig.groups);
			string[] compareSplit = StringSplitter(compare.groups);

			// relative compliment of compare with respect to orig
			HashSet<string> deltaSet = new HashSet<string>(compareSplit.Except(origSplit));
			return deltaSet;
		}

		public static bool IsAdDetailChanged(SyncObject orig, SyncObject compare)
		{
			// Replaces null adGuid values on both passed objects with empty strings, so the
			// callers' objects are changed by this check.
			if (orig.adGuid == null)
			{
				orig.adGuid = "";
			}
			if (compare.adGuid == null)
			{
				compare.adGuid = "";
			}
			if (orig.adGuid != compare.adGuid)
			{
				TraceDiff(orig, "active", compare);
				return true;
			}

			return false;
		}

		public static bool IsEisDetailChanged(SyncObject orig, SyncObject compare)
		{
			if (orig == null || compare == null)
				throw new SystemException("Can't compare null resources!");

			if (orig.active != compare.active)
			{
				TraceDiff(orig, "active", compare);
				return true;
			}

			if (orig.is_frozen != compare.is_frozen)
			{
				TraceDiff(orig, "active", compare);
				return true;
			}

			// Compared with !=, so a null and an empty email count as different, while the name
			// checks below treat them as equal.
			if (orig.email != compare.email)
			{
				TraceDiff(orig, "email", compare);
				return true;
			}

			if (AreStringFieldsDifferent(orig.first_name, compare.first_name))
			{
				TraceDiff(orig, "first_name", compare);
				return true;
			}

			if (AreStringFieldsDifferent(orig.last_name, compare.last_name))
			{
				TraceDiff(orig, "last_name", compare);
				return true;
			}

			return false;
		}

		private static void TraceDiff(SyncObject orig, string field, SyncObject compare)
		{
			// Returns before serializing, so the JSON cost is paid only when debug logging is on.
			if (!logger.IsDebugEnabled)
			{
				return;
			}

			var cachedJson = JsonConvert.SerializeObject(orig, Formatting.None, jsonSerializerSettings);
			var compareJson = JsonConvert.SerializeObject(compare, Formatting.None, jsonSerializerSettings);

			logger.Trace($"SyncObject differs on field [{field}]. Cached record: [{cachedJson}] " +
				$"and current record: [{compareJson}]");
		}

		/// <summary>
		/// Null and empty are treated as equal; otherwise the comparison is ordinal and
		/// case-sensitive, so "Ann" and "ann" differ.
		/// </summary>
		public static bool AreStringFieldsDifferent(string orig, string compare)
		{
			if (string.IsNullOrEmpty(orig))
			{
				// previously empty and now non-empty
				return !string.IsNullOrEmpty(compare);
			}

			return !orig.Equals(compare);
		}
	}
}
