/*
 * Tallies the outcomes of a sync run for users, groups and group assignments in 23 int counters.
 * Each counter is raised one at a time by its own increment method and read by a getter. Add folds
 * another tally into this one field by field, so partial results can be summed into a run total.
 * The Summary methods turn the totals into log sentences. Nothing here locks, and the counters
 * wrap past int.MaxValue in C#'s default unchecked context.
 */
using System.Linq;

namespace jalroTix
{
	public class SyncResultCounts
	{
		/// <summary>
		/// Users selected from AD; the summary presents it as the total behind the created,
		/// updated, unchanged and errored counts.
		/// </summary>
		private int _usersExistent;
		private int _usersCreated;
		private int _usersUpdated;
		/// <summary>
		/// Not printed by any summary; only getUsersOnlyAdDetailChanged exposes it.
		/// </summary>
		private int _usersOnlyADdetailchanged;
		private int _usersUnchanged;
		private int _usersErrored;
		/// <summary>
		/// Users no longer selected from AD, reported together with _usersDeleted and
		/// _usersDeletionErrored in the removal summary.
		/// </summary>
		private int _usersNonExistent;
		private int _usersDeleted;
		private int _usersDeletionErrored;
		private int _groupsExistent;
		private int _groupsCreated;
		private int _groupsUnchanged;
		private int _groupsErrored;
		private int _groupsNonExistent;
		private int _groupsDeleted;
		private int _groupsDeletionErrored;
		/// <summary>
		/// Not printed by any summary; it is read only through getgroupsNotFound.
		/// </summary>
		private int _groupsNotFound;
		/// <summary>
		/// Of the six assignment counters only created and deleted reach a summary string; the rest
		/// are read through their getters alone.
		/// </summary>
		private int _groupAssignmentsExistent;
		private int _groupAssignmentsSet;
		private int _groupAssignmentsCreated;
		private int _groupAssignmentsDeleted;
		private int _groupAssignmentsNotFound;
		private int _groupAssignmentsErrored;

		public void incrementUsersExistent()
		{
			_usersExistent++;
		}
		public int getUsersExistent()
		{
			return _usersExistent;
		}

		public void incrementUsersNonExistent()
		{
			_usersNonExistent++;
		}
		public int getUsersNonExistent()
		{
			return _usersNonExistent;
		}

		public void incrementUsersCreated()
		{
			_usersCreated++;
		}

		public int getUsersCreated()
		{
			return _usersCreated;
		}


		public void incrementUsersUpdated()
		{
			_usersUpdated++;
		}

		public int getUsersUpdated()
		{
			return _usersUpdated;
		}

		public void incrementUsersDeleted()
		{
			_usersDeleted++;
		}

		public int getUsersDeleted()
		{
			return _usersDeleted;
		}

		public void incrementUsersUnchanged()
		{
			_usersUnchanged++;
		}

		public int getUsersUnchanged()
		{
			return _usersUnchanged;
		}

		public void incrementUsersOnlyADDetailChanged()
		{
			_usersOnlyADdetailchanged++;
		}

		public int getUsersOnlyAdDetailChanged()
		{
			return _usersOnlyADdetailchanged;
		}


		public void incrementUsersErrored()
		{
			_usersErrored++;
		}

		public int getUsersErrored()
		{
			return _usersErrored;
		}

		public void incrementUsersDeletionErrored()
		{
			_usersDeletionErrored++;
		}

		public int getUsersDeletionErrored()
		{
			return _usersDeletionErrored;
		}

		public void incrementGroupsExistent()
		{
			_groupsExistent++;
		}

		public void incrementGroupsNonExistent()
		{
			_groupsNonExistent++;
		}

		public void incrementGroupsCreated()
		{
			_groupsCreated++;
		}

		public void incrementGroupsDeleted()
		{
			_groupsDeleted++;
		}

		public void incrementGroupsUnchanged()
		{
			_groupsUnchanged++;
		}

		public void incrementGroupsNotFound()
		{
			_groupsNotFound++;
		}

		public void incrementGroupsErrored()
		{
			_groupsErrored++;
		}

		public void incrementGroupsDeletionErrored()
		{
			_groupsDeletionErrored++;
		}

		public int getGroupsExistent()
		{
			return _groupsExistent;
		}

		public int getGroupsNonExistent()
		{
			return _groupsNonExistent;
		}

		/// <summary>
		/// Lower-case g, unlike getGroupsExistent; C# names are case-sensitive, so callers must
		/// match this spelling exactly.
		/// </summary>
		public int getgroupsCreated()
		{
			return _groupsCreated;
		}

		public int getgroupsNotFound()
		{
			return _groupsNotFound;
		}


		public int getGroupsDeleted()
		{
			return _groupsDeleted;
		}


		public int getGroupsUnchanged()
		{
			return _groupsUnchanged;
		}


		public int getgroupsErrored()
		{
			return _groupsErrored;
		}


		public int getgroupsDeletionErrored()
		{
			return _groupsDeletionErrored;
		}

		/// <summary>
		/// Also spelled with a lower-case g, while incrementGroupAssignmentsCreated is capitalized.
		/// </summary>
		public void incrementgroupAssignmentsExistent()
		{
			_groupAssignmentsExistent++;
		}

		public void incrementGroupAssignmentsCreated()
		{
			_groupAssignmentsCreated++;
		}

		public void incrementGroupAssignmentsDeleted()
		{
			_groupAssignmentsDeleted++;
		}

		public int getGroupAssignmentsCreated()
		{
			return _groupAssignmentsCreated;
		}

		public int getGroupAssignmentsDeleted()
		{
			return _groupAssignmentsDeleted;
		}

		public void incrementgroupAssignmentsSet()
		{
			_groupAssignmentsSet++;
		}

		public void incrementgroupAssignmentsNotFound()
		{
			_groupAssignmentsNotFound++;
		}


		public void incrementgroupAssignmentsErrored()
		{
			_groupAssignmentsErrored++;
		}

		public int getgroupAssignmentsExistent()
		{
			return _groupAssignmentsExistent;
		}

		public int getgroupAssignmentsSet()
		{
			return _groupAssignmentsSet;
		}

		public int getgroupAssignmentsNotFound()
		{
			return _groupAssignmentsNotFound;
		}

		public int getgroupAssignmentsErrored()
		{
			return _groupAssignmentsErrored;
		}

		/// <summary>
		/// Adds each of the 23 counters of toAdd into this one, reading its private fields
		/// directly, which C# allows inside the same class; toAdd itself is left unchanged. For
		/// example, 3 users created here and 2 in toAdd leave 5. A null toAdd throws
		/// NullReferenceException at the first line.
		/// </summary>
		public void Add(SyncResultCounts toAdd)
		{
			_usersExistent += toAdd._usersExistent;
			_usersCreated += toAdd._usersCreated;
			_usersUpdated += toAdd._usersUpdated;
			_usersUnchanged += toAdd._usersUnchanged;
			_usersOnlyADdetailchanged += toAdd._usersOnlyADdetailchanged;
			_usersErrored += toAdd._usersErrored;
			_usersNonExistent += toAdd._usersNonExistent;
			_usersDeleted += toAdd._usersDeleted;
			_usersDeletionErrored += toAdd._usersDeletionErrored;

			_groupsExistent += toAdd._groupsExistent;
			_groupsCreated += toAdd._groupsCreated;
			_groupsUnchanged += toAdd._groupsUnchanged;
			_groupsErrored += toAdd._groupsErrored;
			_groupsNonExistent += toAdd._groupsNonExistent;
			_groupsDeleted += toAdd._groupsDeleted;
			_groupsDeletionErrored += toAdd._groupsDeletionErrored;
			_groupsNotFound += toAdd._groupsNotFound;

			_groupAssignmentsExistent += toAdd._groupAssignmentsExistent;
			_groupAssignmentsSet += toAdd._groupAssignmentsSet;
			_groupAssignmentsCreated += toAdd._groupAssignmentsCreated;
			_groupAssignmentsDeleted += toAdd._groupAssignmentsDeleted;
			_groupAssignmentsNotFound += toAdd._groupAssignmentsNotFound;
			_groupAssignmentsErrored += toAdd._groupAssignmentsErrored;
		}

		public string SummaryUserCountsToString()
		{
			// Prints the existent, created, updated, unchanged and errored counts; the
			// only-AD-detail count is left out of this line.
			return $"[{ getUsersExistent() }] total users selected from AD, which resulted in [{ getUsersCreated() }] created, [{ getUsersUpdated() }] updated, [{ getUsersUnchanged() }] unchanged, and [{ getUsersErrored() }] errored";
		}

		public string SummaryUserDeletedCountsToString()
		{
			return $"[{ getUsersNonExistent() }] total users no longer selected from AD, which resulted in [{ getUsersDeleted() }] removed, and [{ getUsersDeletionErrored() }] errored";
		}

		public string SummaryGroupCountsToString()
		{
			// Groups not found are left out of this sentence.
			return $"[{ getGroupsExistent()}] total groups selected from AD, which resulted in [{ getgroupsCreated()}] created, [{ getGroupsUnchanged()}] unchanged, and [{ getgroupsErrored()}] errored";
		}

		public string SummaryGroupDeletedCountsToString()
		{
			return $"[{ getGroupsNonExistent()}] total groups no longer selected from AD, which resulted in [{ getGroupsDeleted()}] removed, and [{ getgroupsDeletionErrored()}] errored";
		}

		public string SummaryGroupAssignmentsCountsToString()
		{
			// Prints only created and removed; existent, set, not found and errored assignments
			// never appear in any summary.
			return $"Group assignments: [{ getGroupAssignmentsCreated()}] created, [{ getGroupAssignmentsDeleted()}] removed";
		}
	}
}
