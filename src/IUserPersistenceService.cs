/*
 * Declares the local store of users, groups and group assignments that each sync run reconciles.
 * SyncJob calls the MarkExisting...AsStale methods before syncing, except in dry-run mode.
 * Afterwards it deletes the records returned by the Find...PendingDeactivation queries, removing
 * the assignments of a user or group before the record itself.
 */
using System.Collections.Generic;
using jalroTix.Model;

namespace jalroTix
{
    public enum UsernameType 
    {
        /// <summary>User identifiers are email addresses</summary>
        FIRST_EMAIL_ADDRESS = 1,
        /// <summary>User identifiers are UPNs</summary>
        UPN = 2
    }

    public interface IUserPersistenceService
    {
        bool CanConnectToDatabase();

        void Insert(SyncObject resource);

        void Insert(UserGroup resource);

        void Insert(UserGroupAssignment resource);

        SyncObject FindOneByGuid(string adGuid);

        SyncObject FindOneByUuid(string uuid);
        SyncObject FindOneByEmail(string email);

        UserGroup FindUserGroupByName(string userGroupName);

        /// <summary>
        /// Looks up an assignment by the user's uuid together with the group name.
        /// </summary>
        UserGroupAssignment FindUserGroupAssignment(string userUuid, string groupName);

        /// <summary>
        /// SyncJob deletes each assignment returned here before deleting the group that has this
        /// name.
        /// </summary>
        List<UserGroupAssignment> GetUserGroupAssignmentsByGroupName(string groupName);

        /// <summary>
        /// SyncJob deletes each assignment returned here before deleting the user.
        /// </summary>
        List<UserGroupAssignment> GetUserGroupAssignments(SyncObject user); 

        List<SyncObject> FindResourcesPendingGroupsSync();

        void Update(SyncObject updatedResource);

        void Update(UserGroup updatedGroup);

        void UpdateManagerAndSyncStatus(SyncObject updated);

        void UpdateSyncStatus(SyncObject updated);
        
        void UpdateSyncStatus(UserGroup userGroup);

        void MarkExistingUsersAsStale();

        void MarkExistingUserGroupsAsStale();

        void MarkExistingUserGroupAssignmentsAsStale();

        List<SyncObject> FindSyncObjectsPendingDeactivation();

        List<UserGroup> FindUserGroupsPendingDeactivation();

        void Delete(SyncObject syncObject);

        void Delete(UserGroup userGroup);

        void Delete(UserGroupAssignment userGroupAssignment);
    }
}
