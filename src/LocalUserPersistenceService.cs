/*
 * Stores directory-synced users (SyncObjects), user groups and user-to-group assignments in a
 * local database through an Entity Framework context, SyncDBContext. One shared instance, created
 * through GetInstance, keeps the connection string and initializer. Each public method opens its
 * own short-lived context from them, so no tracked entities survive between calls. Lookups return
 * detached objects. Updates reload the row by a key (email, adGuid, name or uuid) in a fresh
 * context, copy fields onto it and save. Stale-marking and wipe operations skip change tracking
 * and run raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using NLog;
using jalroTix.Model;

namespace jalroTix
{
    /// <summary>
    /// This class handles all the promotion/demotions between ActiveDirectory objects and the local Database
    /// </summary>
    public class LocalUserPersistenceService : IUserPersistenceService
    {
        /// <summary>
        /// Kept for the life of the shared instance and passed to every context this class opens.
        /// </summary>
        private String _connectionString;
        /// <summary>
        /// Given to every new context; the constructor checks only the connection string, so this
        /// may be null.
        /// </summary>
        private IDatabaseInitializer<SyncDBContext> _dbInitStrategy;
        /// <summary>
        /// Set once by GetInstance and never replaced afterwards.
        /// </summary>
        private static LocalUserPersistenceService _instance = null;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards creation of the shared instance so two threads racing through GetInstance build
        /// only one.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private LocalUserPersistenceService(string connectionString, IDatabaseInitializer<SyncDBContext> dbInitStrategy)
        {
            // Only null is rejected here; an empty connection string is stored as given.
            if (connectionString == null) throw new SystemException("connection string cannot be null.");

            _connectionString = connectionString;
            _dbInitStrategy = dbInitStrategy;
        }

        public static LocalUserPersistenceService GetInstance(string connectionString, IDatabaseInitializer<SyncDBContext> dbInitStrategy)
        {
            // The unlocked check avoids taking the lock once the instance exists; the second check
            // inside the lock stops a thread that waited from creating another one.
            if (_instance == null)
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        // Only the first call's arguments are used; later calls with a different
                        // connection string or initializer get the existing instance unchanged.
                        _instance = new LocalUserPersistenceService(connectionString, dbInitStrategy);
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Returns true whenever Exists() returns without throwing, whether or not the database
        /// exists. Initialization runs only for an existing database, and its failure is logged as
        /// fatal but still yields true. False comes only from an exception thrown outside that
        /// inner try.
        /// </summary>
        public Boolean CanConnectToDatabase()
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                try
                {
                    if (context.Database.Exists())
                    {
                        _logger.Debug(String.Format("DB init, connection string: {0}, init strategy: {1}", 
                            jalroTixConf.GetMaskedDbConnectionString(this._connectionString),
                            this._dbInitStrategy)
                        );
                        try
                        {
                            // With force set to false, the initializer runs only if it has not
                            // already run for this context type in the current app domain.
                            context.Database.Initialize(false);
                        }
                        catch (Exception e)
                        {
                            _logger.Fatal(e, "DB init failed. ");
                        }
                    }
                    
                    return true;
                }
                catch(Exception e)
                {
                    _logger.Fatal(e, "DBContext failed.");
                }
            }

            return false;
        }

        /// <summary>
        /// Stages a new user for insertion
        /// </summary>
        /// <param name="syncObject">the new user</param>
        public void Insert(SyncObject syncObject)
        {
            // The row is added and saved through the private overload before this returns, so a
            // failed save surfaces here as the exception from SaveChanges.
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                this.Insert(context, syncObject);
            }
        }

        /// <summary>
        /// Retrieves user with a specific AD GUID
        /// </summary>
        /// <param name="adGuid"></param>
        public SyncObject FindOneByGuid(String adGuid)
        {
            // The context is disposed on return, so the object handed back is no longer tracked;
            // edits to it are stored only through a method that reloads and saves the row, such as
            // Update.
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return this.FindOneByGuid(context, adGuid);
            }
        }

        public void Insert(UserGroup userGroup)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Saved at once in its own context; no check for an existing group with the same
                // name is made here.
                context.UserGroups.Add(userGroup);
                context.SaveChanges();
            }
        }

        public SyncObject FindOneByDistinguishedName(String distinguishedName)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return this.FindOneByDistinguishedName(context, distinguishedName);
            }
        }

        public SyncObject FindOneByEmail(String emailAddress)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return this.FindOneByEmail(context, emailAddress);
            }
        }

        public List<SyncObject> FindResourcesPendingGroupsSync()
        {
            return null;
        }

        /// <summary>
        /// Returns every SyncObject whose syncStatus is SYNC_STALE, for example those marked by
        /// MarkExistingUsersAsStale whose status no later update changed.
        /// </summary>
        public List<SyncObject> FindSyncObjectsPendingDeactivation()
        {
            return this.FindSyncObjectsWithStatus(SyncStatus.SYNC_STALE);
        }

        public List<UserGroup> FindUserGroupsPendingDeactivation()
        {
            return this.FindUserGroupsWithStatus(SyncStatus.SYNC_STALE);
        }

        public void DeleteAll()
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                if (_logger.IsDebugEnabled)
                {
                    // With debug logging on, the context's SQL log is given a handler that drops
                    // every message.
                    context.Database.Log = s => { };
                }

                // Empties all three tables through raw SQL; see the context overload for the
                // order.
                DeleteAll(context);
            }
        }

        /// <summary>
        /// Inserts or updates a user in the DB
        /// </summary>
        /// <param name="updated"></param>
        public void Update(SyncObject updated)
        {
            // Email is the match key, so the stored email never changes here. For example, a
            // stored row and an updated object with the same email but different adGuid values
            // leave the row with the updated object's adGuid.
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                if (_logger.IsDebugEnabled)
                {
                    context.Database.Log = s => { };
                }

                SyncObject existing = this.FindOneByEmail(context, updated.email);

                if (existing == null)
                {
                    // The private Insert already saves through this context, so returning skips a
                    // second SaveChanges.
                    this.Insert(context, updated);
                    return;
                }

                // existing is tracked by this context, so SaveChanges writes only the fields
                // UpdateData changed.
                this.UpdateData(context, updated, existing);
                context.SaveChanges();
            }
        }

        public void Update(UserGroup userGroup)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                if (_logger.IsDebugEnabled)
                {
                    context.Database.Log = s => { };
                }

                // Groups are matched by name; SingleOrDefault throws if more than one group has
                // that name.
                UserGroup existing = context.UserGroups.SingleOrDefault(ug => ug.name == userGroup.name);

                if (existing == null)
                {
                    // Insert(UserGroup) opens and saves through its own second context; this one
                    // has nothing pending, so returning is enough.
                    Insert(userGroup);
                    return;
                }

                // Only SyncStatus is copied for groups.
                this.UpdateData(context, userGroup, existing);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes a user with the email address of the given object, if found.
        /// </summary>
        /// <param name="deleted"></param>
        public void Delete(SyncObject deleted)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
			{
				if (_logger.IsDebugEnabled)
                {
                    context.Database.Log = s => { };
                }

                // The row found by email is the one removed.
                SyncObject existing = this.FindOneByEmail(context, deleted.email);
                if (existing != null)
                {
                    // The helper saves itself and logs and rethrows any exception. The
                    // SaveChanges that follows then has nothing left to write.
                    this.Delete(context, existing);
                    context.SaveChanges();
                }
            }
        }

        public void Delete(UserGroup userGroup)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
			{
				if (_logger.IsDebugEnabled)
                {
                    context.Database.Log = s => { };
                }

                // The lookup uses its own context, so existing arrives detached; DeleteUserGroup
                // attaches it to this context before removing it. The match is by uuid, not by
                // name as in Update.
                UserGroup existing = this.FindUserGroupByUuid(userGroup.uuid);

                if (existing != null)
                {
                    // DeleteUserGroup saves by itself, so the SaveChanges after it has nothing
                    // left to write.
                    this.DeleteUserGroup(context, existing);
                    context.SaveChanges();
                }
            }
        }

        public void Delete(UserGroupAssignment userGroupAssignment)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
			{
				if (_logger.IsDebugEnabled)
                {
                    context.Database.Log = s => { };
                }

                // As with groups, the assignment is loaded in another context and reaches
                // DeleteUserGroupAssignment detached, which attaches it before removal.
                UserGroupAssignment existing = this.FindUserGroupAssignmentByUuid(userGroupAssignment.uuid);

                if (existing != null)
                {
                    this.DeleteUserGroupAssignment(context, existing);
                    context.SaveChanges();
                }
            }
        }

        public void Insert(UserGroupAssignment userGroupAssignment)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                context.UserGroupAssignments.Add(userGroupAssignment);
                context.SaveChanges();
            }
        }

        public List<UserGroupAssignment> FindAllByUserUrl(string userUrl)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Exact match on the user column; returns an empty list, not null, when no
                // assignment matches.
                return context.UserGroupAssignments.Where(uga => uga.user == userUrl).ToList();
            }
        }

        private void DeleteUserGroupAssignment(SyncDBContext context, UserGroupAssignment userGroupAssignment)
        {
            try
            {
                // Remove on an entity the context does not track throws, so the detached
                // assignment is first attached (or swapped for the tracked copy) before removal.
                GetOrAttach<UserGroupAssignment>(((IObjectContextAdapter)context).ObjectContext, "UserGroupAssignments", ref userGroupAssignment);
                context.UserGroupAssignments.Remove(userGroupAssignment);
                context.SaveChanges();
            }
            catch (System.Exception e)
            {
                _logger.Error(String.Format("Error deleting UserGroupAssignment: {0}, uuid: {1}, exception message: {2}", userGroupAssignment.uuid, userGroupAssignment.uuid, e.Message));
                // A bare throw rethrows the original exception with its stack trace after logging.
                throw;
            }
        }

        private UserGroupAssignment FindUserGroupAssignmentByUuid(String uuid)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Runs in its own context, so the result is detached; null when no assignment has
                // this uuid.
                return context.UserGroupAssignments.SingleOrDefault(uga => uga.uuid == uuid);
            }
        }


        public UserGroupAssignment FindUserGroupAssignment(String userUuid, String groupName)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Both the user column and the group name must match; null if none does, and
                // SingleOrDefault throws if several do.
                return context.UserGroupAssignments.SingleOrDefault(uga => uga.user == userUuid && uga.userGroupName == groupName);
            }
        }

        public List<UserGroupAssignment> GetUserGroupAssignmentsByGroupName(String groupName)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return context.UserGroupAssignments.Where(uga => uga.userGroupName == groupName).ToList();
            }
        }

        public List<UserGroupAssignment> GetUserGroupAssignments(SyncObject user)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Filters on the user's uuid, so user must not be null.
                return context.UserGroupAssignments.Where(uga => uga.user == user.uuid).ToList();
            }
        }

        /// <summary>
        /// Updates the sync status for a specific sync object.
        /// </summary>
        /// <param name="updated"></param>
        public void UpdateManagerAndSyncStatus(SyncObject updated)
        {
            // Only syncStatus is copied. A row with updated.adGuid must exist: FindOneByGuid
            // returns null otherwise and the next line throws NullReferenceException.
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                SyncObject existing = this.FindOneByGuid(context, updated.adGuid);
                existing.syncStatus = updated.syncStatus;

                context.SaveChanges();
            }
        }

        public void UpdateSyncStatus(SyncObject updated)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Here the SQL log is discarded unconditionally, not only when debug logging is
                // on.
                context.Database.Log = s => { };
                SyncObject existing = this.FindOneByGuid(context, updated.adGuid);
                existing.syncStatus = updated.syncStatus;

                context.SaveChanges();
            }
        }

        public void UpdateSyncStatus(UserGroup userGroup)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
				context.Database.Log = s => { };
                // Located by name; a group with that name must exist, or the next line throws on
                // null.
                UserGroup existing = context.UserGroups.SingleOrDefault(ug => ug.name == userGroup.name);
                existing.SyncStatus = userGroup.SyncStatus;

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Updates the sync status property of all existing active objects to be stale
        /// </summary>
        public void MarkExistingUsersAsStale()
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // ExecuteSqlCommand sends {0} and {1} as parameters. Only rows whose
                // provisioningStatus is PROVISIONED_ACTIVE are marked stale; all other rows keep
                // their current status.
                string sqlCommand = "UPDATE SyncObjects SET SyncStatus = {0} WHERE provisioningStatus = {1}";
                context.Database.ExecuteSqlCommand(sqlCommand, SyncStatus.SYNC_STALE, ProvisioningStatus.PROVISIONED_ACTIVE); 
            }
        }

        public void MarkExistingUserGroupsAsStale()
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Unlike users, every group is marked stale with no provisioning filter.
                context.Database.ExecuteSqlCommand("UPDATE UserGroups SET SyncStatus = {0}", SyncStatus.SYNC_STALE);
            }
        }

        public void MarkExistingUserGroupAssignmentsAsStale()
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Every assignment row is marked stale.
                context.Database.ExecuteSqlCommand("UPDATE UserGroupAssignments SET SyncStatus = {0}", SyncStatus.SYNC_STALE);
            }
        }

        /// <summary>
        /// Shared by the public Insert and by Update; the add is saved immediately through the
        /// caller's context.
        /// </summary>
        private void Insert(SyncDBContext context, SyncObject syncObject)
        {
            context.SyncObjects.Add(syncObject);
            context.SaveChanges();
        }

        /// <summary>
        /// Ensures entity is the instance the context tracks under entity's key. If the context
        /// already tracks one, entity is replaced through ref by that instance. Otherwise entity is
        /// attached as unchanged, so a following Remove can mark it deleted.
        /// </summary>
        private static void GetOrAttach<T>(ObjectContext context, string entitySetName, ref T entity)
        {
            bool attach = false;
            ObjectStateEntry entry;

            // CreateEntityKey builds the key from the entity's key values, and
            // TryGetObjectStateEntry reports whether the context already holds an entry for that
            // key.
            if (!context.ObjectStateManager.TryGetObjectStateEntry(context.CreateEntityKey(entitySetName, entity), out entry))
                attach = true;
            else
            {
                // An entry in the Detached state still leads to an attach.
                attach = entry.State == EntityState.Detached;
                // Swapping to the tracked instance matters: attaching a second object with the
                // same key would throw.
                entity = (T)entry.Entity;
            }

            if (attach)
                context.AttachTo(entitySetName, entity);
        }

        private void Delete(SyncDBContext context, SyncObject syncObject)
        {
            try
            {
                // In Delete(SyncObject) the row was loaded by this same context, so the lookup
                // finds its entry and the tracked instance is kept.
                GetOrAttach<SyncObject>(((IObjectContextAdapter)context).ObjectContext, "SyncObjects", ref syncObject);
                context.SyncObjects.Remove(syncObject);
                context.SaveChanges();
            }
            catch(System.Exception e)
            {
                _logger.Error(String.Format("Error deleting SyncObject: {0}, uuid: {1}, exception message: {2}", syncObject.email, syncObject.uuid, e.Message));
                throw;
            }
        }

        private void DeleteUserGroup(SyncDBContext context, UserGroup userGroup)
        {
            try
            {
                GetOrAttach<UserGroup>(((IObjectContextAdapter)context).ObjectContext, "UserGroups", ref userGroup);
                context.UserGroups.Remove(userGroup);
                context.SaveChanges();
            }
            catch(System.Exception e)
            {
                _logger.Error(String.Format("Error deleting UserGroup: {0}, uuid: {1}, exception message: {2}", userGroup.name, userGroup.uuid, e.Message));
                throw;
            }
        }

        public void DeleteAll(SyncDBContext context)
        {
            // The three statements run one after another, each on its own; if a later one fails,
            // rows already deleted by earlier ones stay deleted.
            context.Database.ExecuteSqlCommand("DELETE from SyncObjects");
            context.Database.ExecuteSqlCommand("DELETE from UserGroupAssignments");
            context.Database.ExecuteSqlCommand("DELETE from UserGroups");
        }

        private SyncObject FindOneByGuid(SyncDBContext context, String adGuid)
        {
            // Exact match on adGuid; SingleOrDefault returns null for no match and throws if
            // several rows share the value.
            return context.SyncObjects.SingleOrDefault(so => so.adGuid == adGuid);
        }

        public SyncObject FindOneByUuid(String uuid)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Opens its own context, so the result is detached; null when no row has this
                // uuid.
                return context.SyncObjects.SingleOrDefault(so => so.uuid == uuid);
            }
        }

        private SyncObject FindOneByDistinguishedName(SyncDBContext context, String distinguishedName)
        {
            return context.SyncObjects.SingleOrDefault(so => so.distinguishedName == distinguishedName);
        }

        private SyncObject FindOneByEmail(SyncDBContext context, String emailAddress)
        {
            // Used by Update and Delete as their match key; throws if more than one row has the
            // same email.
            return context.SyncObjects.SingleOrDefault(so => so.email == emailAddress);
        }

        private UserGroup FindUserGroupByUuid(String uuid)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return context.UserGroups.SingleOrDefault(ug => ug.uuid == uuid);
            }
        }

        public UserGroup FindUserGroupByName(String userGroupName)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                return context.UserGroups.SingleOrDefault(so => so.name == userGroupName);
            }
        }

        /// <summary>
        /// Updates all provisioning information in the existing user.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="updated"></param>
        /// <param name="existing"></param>
        private void UpdateData(SyncDBContext context, SyncObject updated, SyncObject existing)
        {
            // email and uuid are not copied, so the row keeps its identity; groups is replaced by
            // the updated object's collection reference.
            existing.adGuid = updated.adGuid;
            existing.first_name = updated.first_name;
            existing.last_name = updated.last_name;
            existing.is_frozen = updated.is_frozen;
            existing.distinguishedName = updated.distinguishedName;
            existing.provisioningStatus = updated.provisioningStatus;
            existing.syncStatus = updated.syncStatus;
            existing.active = updated.active;
            existing.groups = updated.groups;
        }

        private void UpdateData(SyncDBContext context, UserGroup updated, UserGroup existing)
        {
            // name and uuid stay as stored.
            existing.SyncStatus = updated.SyncStatus;
        }

        private void UpdateList<T>(DbSet<T> set, IList<T> existing, IList<T> updated) where T : class
        {
            if (existing != null)
                set.RemoveRange(existing);

            if (updated != null && updated.Count > 0)
            {
                if (existing == null)
                    existing = new List<T>();

                foreach (T entity in updated)
                    existing.Add(entity);
            }
        }

        private List<SyncObject> FindSyncObjectsWithStatus(SyncStatus status)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // ToList runs the query before the using block disposes the context; a lazy query
                // returned from here could no longer execute.
                return context.SyncObjects.Where(so => so.syncStatus == status).ToList();
            }
        }

        private List<UserGroup> FindUserGroupsWithStatus(SyncStatus status)
        {
            using (var context = new SyncDBContext(this._connectionString, this._dbInitStrategy))
            {
                // Materialized for the same reason as FindSyncObjectsWithStatus.
                return context.UserGroups.Where(ug => ug.SyncStatus == status).ToList();
            }
        }
    }
}
