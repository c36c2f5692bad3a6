/*
 * Pushes each user read from one directory source into EIS and the local cache. SyncUsers first
 * checks that the source can be reached, then hands every user to SyncUser, which looks the user
 * up in the cache by adGuid and then by email and branches to CreateUser or UpdateUser. Both of
 * these end in SyncGroupAssignments, which turns the difference between the old and new group
 * lists into membership creations and deletions in EIS and the cache. One SyncResultCounts is
 * passed down through every call and tallies each outcome. In dry-run mode each write to EIS or
 * the cache is skipped, while lookups, audit lines and counts still run, so a dry run reports what
 * a real run would change.
 */
using System;
using System.Collections.Generic;
using NLog;
using jalroTix.Model;

namespace jalroTix
{
    /// <summary>
    /// Creates or updates in the service and in the local cache every user that one directory
    /// source yields, with its group memberships; it honors dry-run mode.
    /// </summary>
    public class DirectorySynchronizer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Change records go to the separate logger named auditlog, one comma-separated line per
        /// change written by Audit, apart from the class's diagnostic logger.
        /// </summary>
        private static Logger auditLog = LogManager.GetLogger("auditlog");

        private jalroTixConf _pushServiceConfig;
        private IUserPersistenceService _persistenceService;
        private IADReader _adReader;
        private IDalrotiaEISApi _eisApi;

        public DirectorySynchronizer(jalroTixConf pushServiceConfig, IUserPersistenceService persistenceService,
            IADReader adReader, IDalrotiaEISApi eisApi)
        {
            _pushServiceConfig = pushServiceConfig;
            _persistenceService = persistenceService;
            _adReader = adReader;
            _eisApi = eisApi;
        }

        /// <summary>
        /// Throws when the source can't be read, so the caller records no counts for it and
        /// deletes no user in this iteration.
        /// </summary>
        public SyncResultCounts SyncUsers()
        {
            logger.Trace("Initiating DirectorySynchronizer.SyncUsers().");
            // The || short-circuits, so the directory entry is only probed once the server
            // answers; no user is read unless both checks pass.
            if (!_adReader.IsADServerReachable() || !_adReader.IsDirectoryEntryAccessible())
            {
                throw new SystemException(string.Format("Can't read the directory source: [{0}]", _adReader));
            }

            var summaryCounts = new SyncResultCounts();
            // A failing user does not end the loop, because SyncUser catches SystemException and
            // counts that user as errored; any other exception type leaves SyncUsers.
            foreach (SyncObject adUser in _adReader.GetDirectoryUsersEnum())
            {
                summaryCounts.incrementUsersExistent();
                SyncUser(adUser, summaryCounts);
            }

            logger.Info(string.Format("Users summary: {0} {1}", summaryCounts.SummaryUserCountsToString(), summaryCounts.SummaryGroupAssignmentsCountsToString()));
            logger.Trace("Completed DirectorySynchronizer.SyncUsers");
            return summaryCounts;
        }

        private void SyncUser(SyncObject adUser, SyncResultCounts summaryCounts)
        {
            SyncObject cachedUser = null;
            try
            {
                // Users imported from EIS have no adGuid yet, so they are found by email.
                cachedUser = _persistenceService.FindOneByGuid(adUser.adGuid) ?? _persistenceService.FindOneByEmail(adUser.email);
                // Null from both lookups means the user has never been cached, so it must be
                // created in EIS.
                if (cachedUser == null)
                {
                    CreateUser(adUser, summaryCounts);
                }
                else
                {
                    UpdateUser(cachedUser, adUser, summaryCounts);
                }
            }
            catch (SystemException e)
            {
                logger.Error(e, string.Format("Error synchronizing user: [{0}]", adUser.email));
                // Only a user that already had a cache row can be marked, and dry-run mode leaves
                // the cache untouched; the mark goes on the cached row, not on the fresh directory
                // object.
                if (cachedUser != null && !_pushServiceConfig.GetIsDryRunMode())
                {
                    cachedUser.syncStatus = SyncStatus.SYNC_ERROR;
                    _persistenceService.Update(cachedUser);
                }
                summaryCounts.incrementUsersErrored();
            }
        }

        private void CreateUser(SyncObject adUser, SyncResultCounts summaryCounts)
        {
            if (!_pushServiceConfig.GetIsDryRunMode())
            {
                // Copied into a new list, so the user does not share the configuration's own list.
                adUser.organizations = new List<string>(_pushServiceConfig.OrganizationsOfAdmin);
                // Create fills the directory's object from the service's answer, so it keeps its
                // adGuid, distinguishedName and groups.
                if (_eisApi.Create(adUser) == null)
                {
                    throw new SystemException("EIS refused to create the user.");
                }
                _persistenceService.Insert(adUser);
            }
            Audit("NEW_USER_CREATED_IN_EIS", adUser);
            summaryCounts.incrementUsersCreated();

            // A blank SyncObject with empty groups serves as the old side, so every group of the
            // new user comes out as added and no removal set is passed.
            SyncGroupAssignments(adUser, SyncObjectTools.GetAddedGroupAssignments(new SyncObject() { groups = string.Empty }, adUser), null, summaryCounts);
        }

        private void UpdateUser(SyncObject cachedUser, SyncObject adUser, SyncResultCounts summaryCounts)
        {
            // The uuid and provisioning status exist only in the cache, so they are carried onto
            // the fresh directory object before it is compared and later written back as the
            // cached row.
            adUser.uuid = cachedUser.uuid;
            adUser.provisioningStatus = cachedUser.provisioningStatus;

            // An EIS-relevant change takes precedence over an AD-only change, so each user raises
            // exactly one of these three counters.
            if (SyncObjectTools.IsEisDetailChanged(cachedUser, adUser))
            {
                // In dry-run mode the && skips the EIS call entirely, so no refusal can be raised.
                if (!_pushServiceConfig.GetIsDryRunMode() && _eisApi.Update(adUser) == null)
                {
                    throw new SystemException("EIS refused to update the user.");
                }
                Audit("USER_UPDATED_IN_EIS", adUser);
                summaryCounts.incrementUsersUpdated();
            }
            else if (SyncObjectTools.IsAdDetailChanged(cachedUser, adUser))
            {
                summaryCounts.incrementUsersOnlyADDetailChanged();
            }
            else
            {
                summaryCounts.incrementUsersUnchanged();
            }

            // Groups are synced whichever branch ran, since memberships can change while the
            // user's details do not.
            SyncGroupAssignments(adUser,
                SyncObjectTools.GetAddedGroupAssignments(cachedUser, adUser),
                SyncObjectTools.GetRemovedGroupAssignments(cachedUser, adUser),
                summaryCounts);

            if (!_pushServiceConfig.GetIsDryRunMode())
            {
                // SYNC_CURRENT lifts the stale mark, so obsolete-user deletion leaves this user.
                adUser.syncStatus = SyncStatus.SYNC_CURRENT;
                _persistenceService.Update(adUser);
            }
        }

        /// <summary>
        /// Either set may be null when the user had, or has, no groups.
        /// </summary>
        private void SyncGroupAssignments(SyncObject user, HashSet<string> addedGroups, HashSet<string> removedGroups,
            SyncResultCounts summaryCounts)
        {
            // Each added group must already be in the local cache, which supplies the group's uuid
            // and organization for the EIS request.
            foreach (string groupName in addedGroups ?? new HashSet<string>())
            {
                UserGroup group = _persistenceService.FindUserGroupByName(groupName);
                if (group == null)
                {
                    logger.Warn(string.Format("Group [{0}] of user [{1}] is not in the local cache; membership not created.", groupName, user.email));
                    summaryCounts.incrementgroupAssignmentsNotFound();
                    continue;
                }

                // The group lookup above still runs in dry-run mode, so a missing group is counted
                // the same way as in a real run.
                if (!_pushServiceConfig.GetIsDryRunMode())
                {
                    UserGroupAssignment assignment = _eisApi.Create(new UserGroupAssignment()
                    {
                        user = DalrotiaEISApi.USER_URL_PREFIX + user.uuid + "/",
                        user_group = DalrotiaEISApi.ORGANIZATION_URL_PREFIX + group.parent_lookup_organization + "/user_groups/" + group.uuid + "/"
                    });
                    // A refusal skips only this group; the remaining groups are still tried.
                    if (assignment == null)
                    {
                        logger.Error(string.Format("EIS refused the membership of user [{0}] in group [{1}].", user.email, groupName));
                        summaryCounts.incrementgroupAssignmentsErrored();
                        continue;
                    }

                    // Cached as the import caches memberships: by user and group uuid.
                    assignment.user = user.uuid;
                    assignment.user_group = group.uuid;
                    assignment.userGroupName = group.name;
                    _persistenceService.Insert(assignment);
                }
                Audit("NEW_GROUP_ASSIGNMENT_CREATED_IN_EIS", user, groupName);
                summaryCounts.incrementGroupAssignmentsCreated();
            }

            foreach (string groupName in removedGroups ?? new HashSet<string>())
            {
                // The membership is found in the cache by user uuid and group name, because the
                // EIS delete needs the membership's own uuid.
                UserGroupAssignment assignment = _persistenceService.FindUserGroupAssignment(user.uuid, groupName);
                if (assignment == null)
                {
                    summaryCounts.incrementgroupAssignmentsNotFound();
                    continue;
                }

                if (!_pushServiceConfig.GetIsDryRunMode())
                {
                    // The cache row is deleted only after EIS confirms the delete, so on failure
                    // the cache still holds the membership that EIS kept.
                    if (!_eisApi.DeleteUserGroupAssignment(assignment.uuid))
                    {
                        summaryCounts.incrementgroupAssignmentsErrored();
                        continue;
                    }
                    _persistenceService.Delete(assignment);
                }
                Audit("GROUP_ASSIGNMENT_REMOVED_FROM_EIS", user, groupName);
                summaryCounts.incrementGroupAssignmentsDeleted();
            }
        }

        /// <summary>
        /// In dry-run mode the line says what a real run would do, with a DRY_ prefix.
        /// </summary>
        private void Audit(string action, SyncObject user, string groupName = null)
        {
            // For example, a membership seen during a dry run is logged as
            // DRY_NEW_GROUP_ASSIGNMENT_CREATED_IN_EIS.
            string prefix = _pushServiceConfig.GetIsDryRunMode() ? "DRY_" : string.Empty;
            logger.Debug(string.Format("{0}{1}: [{2}] {3}", prefix, action, user.email, groupName));
            // The fourth CSV field is the group name on membership lines and the user's adGuid on
            // user lines.
            auditLog.Debug(string.Format("{0}{1},{2},{3}", prefix, action, user.email, groupName ?? user.adGuid));
        }
    }
}
