using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using NLog;
using jalroTix.Model;


namespace jalroTix
{
    /// <summary>
    /// Turns directory users into SyncObjects, keeping only groups that appear in the configured
    /// allowlist.
    /// </summary>
    public class SyncObjectFactory
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static Configuration _configManager = Configuration.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncObjectFactory()
        {
        }

        /// <summary>
        /// Creates a sync object from the given directory user.
        /// </summary>
        /// <param name="user">the directory user</param>
        /// <returns>the sync object</returns>
        public jalroTix.Model.SyncObject CreateSyncObject(ezUser user)
        {
            var syncObject = new SyncObject();

            syncObject.email = user.EmailAddress;

            // Assign the AD Guid so it will be available to correlate with EIS
            syncObject.adGuid = user.Guid.ToString();

            // used to determine primary source
            syncObject.distinguishedName = user.DistinguishedName;


            //The user object should not be active if the account is not enabled
            syncObject.active = user.Enabled.HasValue && user.Enabled.Value;
            //Inactive users are frozen.
            syncObject.is_frozen = !syncObject.active;

            //The main user attributes.
            syncObject.first_name = user.GivenName;
            syncObject.last_name = user.Surname;


            var groups = user.GetAuthorizationGroups().GetEnumerator();
            string combinedgrps = "";
            string SEP = Configuration.Instance.GetServiceConfiguration().GetADStringSeparator();
            using (groups)
            {
                // Groups that cannot be resolved throw NoMatchingPrincipalException and are
                // silently left out of the list.
                while (groups.MoveNext())
                {
                    try
                    {
                        System.DirectoryServices.AccountManagement.Principal p = groups.Current;
                        combinedgrps = combinedgrps + p.Name + SEP;
                    }
                    catch (System.DirectoryServices.AccountManagement.NoMatchingPrincipalException)
                    {
                    }
                }
            }
            // Strips the trailing separator, which is there unless no group name was found.
            if (combinedgrps.Length > 0)
            {
                combinedgrps = combinedgrps.Remove(combinedgrps.LastIndexOf(SEP, StringComparison.Ordinal));
            }

            //filter out the groups from the user groups, which has to match with the group allowlist configuration allowed to sync
            string allowedGroups = Configuration.Instance.GetServiceConfiguration().GetDalrotiaGroupsToSync();
            string[] allStrings = combinedgrps.Split(new string[] { SEP }, StringSplitOptions.None);
            string[] allowedStrings = allowedGroups.Split(new string[] { SEP }, StringSplitOptions.None);
            // Intersection with the allowlist; for example, groups "A,B,C" and allowlist "B,C,D"
            // give "B,C". Matching is exact and case-sensitive, and duplicates collapse.
            syncObject.groups = String.Join(SEP, allStrings.Intersect(allowedStrings));

            return syncObject;
        }

        /// <summary>
        /// Blank or whitespace input falls back to the configured default claim-email language.
        /// </summary>
        private string DetermineLanguage(String input)
        {
            if (!String.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            String defaultLang = _configManager.GetServiceConfiguration().GetClaimEmailLanguage();
            logger.Trace(String.Format("Language code (using default): {0}", defaultLang));
            return defaultLang;
        }
    }

    /// <summary>
    /// This exception is to be thrown when a new SyncObject is to be created,
    /// even tho there already is one by that name.
    /// </summary>
    public class UserExistsException : Exception
    {
        public SyncObject existing { get; set; }
        public UserExistsException(SyncObject value)
        {

            existing = value;
        }
    }
}
