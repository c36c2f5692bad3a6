/*
 * Declares the calls the sync job makes against the EIS service: a reachability probe, plus
 * lookups, creates, updates and deletes for users, groups and group assignments.
 */
using System;
using jalroTix.Model;

namespace jalroTix
{
    public interface IDalrotiaEISApi
    {
        bool IsEISReachable();

        SyncObject FindOne(long dalrotiaId);
        SyncObject FindOne(String email);
        SyncObject Create(SyncObject resource);
        UserGroup Create(UserGroup userGroup);
        UserGroupAssignment Create(UserGroupAssignment userGroupAssignment);

        SyncObject Update(SyncObject resource);

        /// <summary>
        /// SyncJob removes a user's local records only when this returns true.
        /// </summary>
        bool Delete(SyncObject resource);
        bool Delete(UserGroup userGroup);
        bool DeleteUserGroupAssignment(string userGroupAssignment);
    }
}
