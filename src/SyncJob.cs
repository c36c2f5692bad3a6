using System;
using System.Collections.Generic;
using System.Configuration;
using NLog;
using Quartz;
using jalroTix.Model;
using System.Linq;
using System.Threading.Tasks;
using System.DirectoryServices;


namespace jalroTix
{
    /// <summary>
    /// Implementation of the <code>IJob</code> interface.
    /// <para>
    /// The <see cref="DisallowConcurrentExecutionAttribute"/> makes sure, that never 
    /// two instances of this job be executing at the same time.
    /// </para>
    /// </summary>
    [DisallowConcurrentExecution]
    public class SyncJob : Quartz.IJob
    {
        /// <summary>
        /// Replaceable through SetSyncObjectFactory so every user iterator built in SyncUsers
        /// receives the same factory instance.
        /// </summary>
        private SyncObjectFactory _syncObjectFactory;

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static Logger auditLog = LogManager.GetLogger("auditlog");
        /// <summary>
        /// Shared by every instance; configuration changes reach the job only through
        /// GetServiceConfiguration on this singleton.
        /// </summary>
        private static Configuration _configuration = Configuration.Instance;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncJob()
        {
            _syncObjectFactory = new SyncObjectFactory();
        }

        /// <summary>
        /// Must be called before Execute to take effect, because SyncUsers passes the current
        /// factory to each iterator it builds.
        /// </summary>
        public void SetSyncObjectFactory(SyncObjectFactory syncObjectFactory)
        {
            _syncObjectFactory = syncObjectFactory;
        }

        /// <summary>
        /// Runs one sync iteration: validates the configuration, the local database and
        /// the connectivity to EIS, then syncs groups and users and logs a summary.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            logger.Info("execute SyncJob");

            // Checked before any configuration or database work, so an unreachable domain ends the
            // iteration without touching the local cache or EIS.
            if (!BaseUserIterator.IsDomainAccessible())
            {
                logger.Error("Couldn't access Domain, skipping sync for this iteration");
                return;
            }


            try
            {
                // Loads the service configuration before validation; the result is discarded and
                // fetched again below once the configuration has passed the check.
                _configuration.GetServiceConfiguration();

                if (!_configuration.IsValidConfiguration())
                {
                    logger.Fatal("Invalid configuration data. Please configure the sync tool again.");
                    return;
                }

                jalroTixConf serviceConfiguration = _configuration.GetServiceConfiguration();

                LocalUserPersistenceService userPersistenceService = LocalUserPersistenceService.GetInstance(
                    serviceConfiguration.GetDbConnectionString(), serviceConfiguration.GetDbInitializer());

                if (!userPersistenceService.CanConnectToDatabase())
                {
                    logger.Fatal("Can't read local Database");
                    return;
                }


                DalrotiaEISApi dalrotiaEisApi = DalrotiaEISApi.GetInstance();

                //initialize counters
                SyncResultCounts summaryCounts = new SyncResultCounts();

                if (dalrotiaEisApi.IsEISReachable())
                {
                    // With no organization assigned, nothing is marked stale, synced or deleted
                    // and no summary is logged.
                    if(_configuration.GetServiceConfiguration().OrganizationsOfAdmin.Count == 0)
                    {
                        logger.Fatal("Error! No organization has been assigned to the administrator.");
                    }
                    else
                    {
                        //sync groups first
                        logger.Info("Validated configuration and connectivity. Proceeding to SyncGroups.");
                        // Groups are synced before users so that the allowlisted groups already
                        // exist when user group assignments are created.
                        SyncResultCounts groupResults = SyncGroups(serviceConfiguration, userPersistenceService, dalrotiaEisApi);
                        summaryCounts.Add(groupResults);

                        //pull and create/update users
                        logger.Info("Validated configuration and connectivity. Proceeding to SyncUsers.");
                        Dictionary<string, SyncResultCounts> userResults =
                            SyncUsers(serviceConfiguration, userPersistenceService, dalrotiaEisApi);
                        // Each user source contributes one entry, plus an "Obsolete users" entry
                        // when deletion ran; all are folded into one summary.
                        foreach(SyncResultCounts userResult in userResults.Values)
                        {
                            summaryCounts.Add(userResult);
                        }
                        
                        //safe to log every time, as this gets only run when EIS is available
                        logger.Info("====SUMMARY FOR THIS ITERATION====");
                        logger.Info(String.Format("====SYNCED AD users: {0}", summaryCounts.SummaryUserCountsToString()));
                        logger.Info(String.Format("====DELETED AD users this iteration: {0}", summaryCounts.SummaryUserDeletedCountsToString()));
                        logger.Info(String.Format("====SYNCED User-Group-Assignments: {0}", summaryCounts.SummaryGroupAssignmentsCountsToString()));
                        logger.Info(String.Format("====SYNCED AD groups: {0}", summaryCounts.SummaryGroupCountsToString()));
                        logger.Info(String.Format("====DELETED AD groups: {0}", summaryCounts.SummaryGroupDeletedCountsToString()));
                        logger.Info("==================================");
                    }
                }
                else
                {
                    logger.Fatal("Unable to connect to the dalrotia EIS API.");
                }
            }
            catch (Exception e)
            {
                // Any failure ends this iteration only; the scheduler runs the job again on the
                // next trigger.
                logger.Fatal(e, "Uncaught exception within the SyncJob");
            }

            logger.Info("Leaving SyncJob.Execute() method");
        }

        /// <summary>
        /// Marks cached groups stale, re-syncs the allowlisted groups, then deletes those still
        /// stale unless dry run is on.
        /// </summary>
        public SyncResultCounts SyncGroups(jalroTixConf serviceConfiguration,
            LocalUserPersistenceService userPersistenceService,
            IDalrotiaEISApi dalrotiaEisApi)
        {

            // Has to run before GroupSynchronizer, which is expected to mark every group it sees
            // as current; anything left stale is deleted below.
            MarkExistingGroupsAsStale(serviceConfiguration.GetIsDryRunMode(), userPersistenceService);
            string allowedGroups = Configuration.Instance.GetServiceConfiguration().GetDalrotiaGroupsToSync();
            GroupSynchronizer groupSynchronizer = new GroupSynchronizer(
                serviceConfiguration,
                userPersistenceService,
                dalrotiaEisApi);

            SyncResultCounts syncResultCounts = groupSynchronizer.SyncGroups(allowedGroups);

            if (!serviceConfiguration.GetIsDryRunMode())
            {
                // Increments the same counts object it receives, so the returned counts hold both
                // sync and deletion results.
                syncResultCounts = DeleteObsoleteGroups(userPersistenceService, dalrotiaEisApi, syncResultCounts);
                logger.Info("Deleted: {0} groups.", syncResultCounts.getGroupsDeleted());
            }

            return syncResultCounts;
        }

        /// <summary>
        /// Returns one count entry per distinct user source description; a source whose ToString
        /// matches an earlier one is skipped rather than synced twice.
        /// </summary>
        public Dictionary<string, SyncResultCounts> SyncUsers(jalroTixConf serviceConfiguration,
            LocalUserPersistenceService userPersistenceService,
            IDalrotiaEISApi dalrotiaEisApi)
        {
            // Mark those users as stale who are currently in our persistence database and
            // haven't been synced since the last run. They will be reactivated if they
            // appear in the current run. Those users who don't, can be deleted (=deactivated),
            // because they have been deleted in the meantime. This will not be executed on a dry run because the
            // IsEnabled() of the User Object would return false and therefore the all users would be deactivated.
            MarkActiveUsersAsStale(serviceConfiguration.GetIsDryRunMode(), userPersistenceService);

            // Create our return type;
            Dictionary<string, SyncResultCounts> syncResultCountsDictionary = new Dictionary<string, SyncResultCounts>();

            //check if we need to check if users are yet to be deleted in source ad
            bool doDelete = !serviceConfiguration.GetIsDryRunMode();

            //create Iterators for all filter configurations
            List<IADReader> iterators = new List<IADReader>();
            // Loop through search roots
            foreach(DSSearchRoot dsSearchRoot in serviceConfiguration.GetSearchRoots())
            {
                //filter settings are supplied as group name => search needs to happen recursively, see ADGroupUserIterator.cs for more details
                if ((dsSearchRoot.filterType == FilterType.GROUP_NAME) && (!string.IsNullOrEmpty( dsSearchRoot.groupName)) )
                {
                    iterators.Add(new ADGroupUserIterator(
                        _syncObjectFactory,
                        dsSearchRoot.serverName,
                        dsSearchRoot.path,
                        dsSearchRoot.groupName
                        ));
                    
                }
                else
                {
                    //filter settings are supplied as ldap query => normal search
                    iterators.Add(new ADFilterUserIterator(
                        _syncObjectFactory,
                        dsSearchRoot.serverName,
                        dsSearchRoot.path,
                        dsSearchRoot.ldapQuery
                    ));
                }                
            }

            // Run the synchronization for each user source
            foreach(IADReader userIterator in iterators)
            {
                try
                {
                    logger.Info(
                        "Initiating SyncUsers loop with user source: [{0}]", userIterator.ToString());

                    // Keeps Dictionary.Add from throwing on a duplicate key when two search roots
                    // describe themselves the same way.
                    if (!syncResultCountsDictionary.ContainsKey(userIterator.ToString()))
                    {
                        SyncResultCounts syncResultCount =
                            new DirectorySynchronizer(
                                serviceConfiguration,
                                userPersistenceService,
                                userIterator,
                                dalrotiaEisApi).SyncUsers();

                        // Reached only after a successful sync, so a source that threw leaves no
                        // entry in the dictionary.
                        syncResultCountsDictionary.Add(userIterator.ToString(), syncResultCount);

                        logger.Info("Completed SyncUsers loop with user source: [{0}]", userIterator.ToString());
                    }
                }
                catch (SystemException ex)
                {
                    // we will not try to delete users that weren't synced because of errors, so set:
                    doDelete = false;
                    logger.Error(
                        ex, "Error syncing users with user source: [{0}], exception: [{1}], inner exception: [{2}]..",
                        userIterator.ToString(), ex.Message, (ex.InnerException == null ? "inner exception is null" : ex.InnerException.Message));
                    // A failing source does not stop the other sources, but doDelete stays false,
                    // so no user is deleted this iteration.
                    continue;
                }
            }

            // Deletion needs every source to have completed; otherwise users from a failed source
            // would still be stale and would be deleted wrongly.
            if (doDelete)
            {
                logger.Info("Started deleting users that don't exist in AD anymore...");
                var obsoleteCounts = DeleteObsoleteUsers(userPersistenceService, dalrotiaEisApi);
                syncResultCountsDictionary.Add("Obsolete users", obsoleteCounts);
                
                logger.Info("Deleted (users removed from all sources): {0}", obsoleteCounts.getUsersDeleted());
            }
            
            return syncResultCountsDictionary;
        }

        /// <summary>
        /// This marks all users as stale, so that they can be deleted later
        /// </summary>
        private void MarkActiveUsersAsStale(bool isDryRunMode, IUserPersistenceService persistenceService)
        {
            if (isDryRunMode)
            {
                return;
            }
            logger.Info("Marking all locally cached user records as stale.");
            persistenceService.MarkExistingUsersAsStale();
        }

        /// <summary>
        /// Skipped in dry run; SyncGroups only deletes when dry run is off, so marks would never be
        /// used.
        /// </summary>
        private void MarkExistingGroupsAsStale(bool isDryRunMode, IUserPersistenceService persistenceService)
        {
            if (isDryRunMode)
            {
                return;
            }
            logger.Info("Marking all locally cached group records as stale.");
            persistenceService.MarkExistingUserGroupsAsStale();
        }

        /// <summary>
        /// Any users which no longer exist in any of the configured sources will be removed from EIS and local cache
        /// </summary>
        /// <param name="persistenceService">the local cache of users</param>
        /// <param name="dalrotiaEisApi">the EIS API used for deletion</param>
        /// <returns>Counters on success and failure of deletions</returns>
        private SyncResultCounts DeleteObsoleteUsers(
            IUserPersistenceService persistenceService,
            IDalrotiaEISApi dalrotiaEisApi)
        {
            SyncResultCounts result = new SyncResultCounts();
            logger.Info("Deleting user records that don't exist in AD anymore (stale records)...");

            // Iterate over all deactivated users
            foreach (jalroTix.Model.SyncObject resource in persistenceService.FindSyncObjectsPendingDeactivation())
            {
                // Counted before the admin check, so the admin account is included in the
                // non-existent count but is never deleted.
                result.incrementUsersNonExistent();
                // Ensure that the Administrator Account is not deleted
                if (resource.email != _configuration.GetServiceConfiguration().GetAdminEmail())
                {
                    try
                    {
                        // A false return leaves the user and its assignments cached and adds no
                        // error count; the user is tried again next time.
                        if (dalrotiaEisApi.Delete(resource))
                        {
                            // Remove the user's group assignments from the local cache
                            IList<UserGroupAssignment> userGroupAssignments = persistenceService.GetUserGroupAssignments(resource);
                            foreach (UserGroupAssignment userGroupAssignment in userGroupAssignments)
                            {
                                logger.Info("Will delete all user group assignments in local cache for user:{0}.", resource.email);
                                // Assignments are removed before the user so that no cached
                                // assignment is left pointing at a missing user.
                                persistenceService.Delete(userGroupAssignment);
                                result.incrementGroupAssignmentsDeleted();
                            }

                            persistenceService.Delete(resource);
                            result.incrementUsersDeleted();
                            logger.Debug(String.Format("Deleted user from EIS and local database: email: [{0}], AdGuid: [{1}].",
                                resource.email, resource.adGuid));

                            auditLog.Debug(String.Format("AUDIT,REMOVED_FROM_SOURCES_DEACTIVATED,{0},{1}",
                                resource.email, resource.adGuid));
                        }
                    }
                    catch (SystemException ex)
                    {
                        logger.Error(ex, String.Format(
                            "Error deleting user from EIS and local database: email: [{0}], uuid: [{1}] -- will continue loop.",
                            resource.email, resource.uuid));

                        result.incrementUsersDeletionErrored();
                    }
                }
            }

            logger.Info("Completed deleting user records that don't exist in AD anymore.");

            return result;
        }

        /// <summary>
        /// Mutates and returns the counts passed in; on EIS success the group's assignments are
        /// removed locally before the group itself.
        /// </summary>
        private SyncResultCounts DeleteObsoleteGroups(
            IUserPersistenceService persistenceService,
            IDalrotiaEISApi dalrotiaEisApi,
            SyncResultCounts syncResultCounts)
        {
            logger.Info("Deleting groups that don't exist in AD anymore...");

            foreach (UserGroup group in persistenceService.FindUserGroupsPendingDeactivation())
            {
                try
                {
                    // Counted before the EIS call, so a group whose deletion throws is counted
                    // both as non-existent and as errored.
                    syncResultCounts.incrementGroupsNonExistent();
                    if (dalrotiaEisApi.Delete(group))
                    {
                        logger.Debug("Deleting all user group assignments in local cache for group name:{0}...", group.name);
                        foreach (UserGroupAssignment userGroupAssignment in 
                            persistenceService.GetUserGroupAssignmentsByGroupName(group.name))
                        {
                            persistenceService.Delete(userGroupAssignment);
                        }
                        persistenceService.Delete(group);
                        syncResultCounts.incrementGroupsDeleted();
                        logger.Debug(String.Format("Deleted group from EIS and local cache: name: [{0}], uuid: [{1}].",
                            group.name, group.uuid));

                        auditLog.Debug(String.Format("AUDIT,REMOVED_GROUP_FROM_SOURCES_DEACTIVATED,{0},{1}",
                            group.name, group.uuid));
                    }
                }
                catch (SystemException ex)
                {
                    logger.Error(ex, String.Format(
                        "Error deleting group from EIS and local database: name: [{0}], uuid: [{1}] -- will continue loop.",
                        group.name, group.uuid));

                    syncResultCounts.incrementGroupsDeletionErrored();
                }
            }

            logger.Info("Completed deleting group records that don't exist in AD anymore");

            return syncResultCounts;
        }
    }
}
