/*
 * Makes sure every group named in a separator-joined list exists in EIS and in the local cache,
 * tallying outcomes in a SyncResultCounts. Each name is looked up locally first. A cached group is
 * only marked current, while a missing one is created through the EIS API and then inserted
 * locally. Dry-run mode, read from the configuration at each check, skips every write but still
 * counts groups as created or unchanged. Counts are logged at the end and after every hundredth
 * group.
 */
using System;
using NLog;
using jalroTix.Model;

namespace jalroTix
{
    public class GroupSynchronizer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static Logger auditLog = LogManager.GetLogger("auditlog");

        private jalroTixConf _pushServiceConfig;
        private IUserPersistenceService _persistenceService;
        private IDalrotiaEISApi _eisApi;

        public GroupSynchronizer(jalroTixConf pushServiceConfig, IUserPersistenceService persistenceService,
            IDalrotiaEISApi eisApi)
        {
            _pushServiceConfig = pushServiceConfig;
            _persistenceService = persistenceService;
            _eisApi = eisApi;
        }

        /// <summary>
        /// Returns the same counts object whose summary is logged just before.
        /// </summary>
        public SyncResultCounts SyncGroups(string dalrotiaGroupsToSync)
        {
            logger.Trace("Initiating GroupSynchronizer.SyncGroups().");
            var summaryCounts = new SyncResultCounts();

            bool isDryRunMode = _pushServiceConfig.GetIsDryRunMode();

            SyncNewAndUpdatedGroups(dalrotiaGroupsToSync, summaryCounts);

            OutputGroupSummaryCounts("Groups summary:\n", summaryCounts);
            logger.Trace("Completed GroupSynchronizer.SyncGroups");
            return summaryCounts;
        }

        private void SyncNewAndUpdatedGroups(string dalrotiaGroupsToSync, SyncResultCounts summaryCounts)
        {
            // dalrotiaGroupsToSync is ez_group1;ez_group2;ez_group3...

            string groupsSeparator = Configuration.Instance.GetServiceConfiguration().GetADStringSeparator();
            // Splitting keeps empty entries, which the check below skips; with separator ';' the
            // input "a;;b;" yields a, empty, b, empty.
            foreach (string dalrotiaGroupName in dalrotiaGroupsToSync.Split(new string[] { groupsSeparator }, StringSplitOptions.None))
            {
                if(string.IsNullOrEmpty(dalrotiaGroupName))
                {
                    // An empty entry, such as one from a trailing or doubled separator, is skipped.
                    continue;
                }
                // Counted before the lookup, so groups that later error are included in the
                // existent total.
                summaryCounts.incrementGroupsExistent();

                // The lookup sits outside the try, so an exception from it leaves this method and
                // ends the whole run.
                UserGroup localUserGroup = _persistenceService.FindUserGroupByName(dalrotiaGroupName);
                try
                {
                    if (localUserGroup != null)
                    {
                        logger.Debug(string.Format("group name: {0} already exists; no action required.", localUserGroup.name));
                        if (!_pushServiceConfig.GetIsDryRunMode())
                        {
                            localUserGroup.SyncStatus = SyncStatus.SYNC_CURRENT;
                            _persistenceService.UpdateSyncStatus(localUserGroup);
                        }
                        summaryCounts.incrementGroupsUnchanged();
                    }
                    else
                    {
                        HandleGroupNotFoundLocally(dalrotiaGroupName, summaryCounts);
                    }
                }
                catch (System.SystemException e)
                {
                    // Only SystemException is caught here. Only a group already found in the cache
                    // has its status set to SYNC_ERROR; a missing one is just counted.
                    logger.Error(e, string.Format("Error synchronizing group name: [{0}]", dalrotiaGroupName));
                    if (localUserGroup != null)
                    {
                        localUserGroup.SyncStatus = SyncStatus.SYNC_ERROR;
                        _persistenceService.Update(localUserGroup);
                    }
                    summaryCounts.incrementGroupsErrored();
                }


                // Fires whenever the existent count reaches a multiple of 100; for 250 names, sums
                // are logged after the 100th and 200th.
                if (summaryCounts.getGroupsExistent() % 100 == 0)
                {
                    OutputGroupSummaryCounts("Intermediate cumulative group summary counts:", summaryCounts);
                }
            }
        }

        private void HandleGroupNotFoundLocally(string groupName, SyncResultCounts summaryCounts)
        {
            if (!_pushServiceConfig.GetIsDryRunMode())
            {
                logger.Debug(string.Format("Attempting to create User Group: {0}.", groupName));
                UserGroup eisUserGroup = new UserGroup() { name = groupName };
                // Create returns null both on an API failure and when no default organization is
                // set, and both cases are counted as errors here.
                eisUserGroup = _eisApi.Create(eisUserGroup);

                if (eisUserGroup != null)
                {
                    summaryCounts.incrementGroupsCreated();
                    eisUserGroup.SyncStatus = SyncStatus.SYNC_CURRENT;
                    // The cached copy is the object returned by Create, which carries the fields
                    // merged from the server's reply.
                    _persistenceService.Insert(eisUserGroup);
                    logger.Debug(string.Format("Successfully created group in EIS: [{0}]", eisUserGroup.name));
                    auditLog.Debug(string.Format("NEW_GROUP_CREATED_IN_EIS,{0}", eisUserGroup.name));
                }
                else
                {
                    summaryCounts.incrementGroupsErrored();
                }
            }
            else
            {
                logger.Debug(string.Format("DRY RUN MODE. Group does not exist in EIS; would create in EIS and cache locally: [{0}]", groupName));
                auditLog.Debug(string.Format("DRY_NEW_GROUP_CREATED_IN_EIS,{0}", groupName));
                // In dry run nothing is sent, yet the group is counted as created so the summary
                // reflects what a real run would do.
                summaryCounts.incrementGroupsCreated();
            }
        }

        private static void OutputGroupSummaryCounts(string prefix, SyncResultCounts summaryCounts)
        {
            logger.Info(string.Format("{0}: {1}", prefix, summaryCounts.SummaryGroupCountsToString()));
        }

    }
}
