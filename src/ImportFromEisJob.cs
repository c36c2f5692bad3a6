/*
 * Rebuilds the local cache from EIS as a scheduled Quartz job. Execute validates the
 * configuration, opens the local persistence service and loads the administrator's organizations
 * into the configuration. It then picks the first organization as the default parent for new
 * groups. The import clears the local database and fills it in a fixed order: users, then each
 * organization's groups, then group assignments, whose handling needs both the imported users and
 * a uuid-to-name map of the groups. Each stage pages through the API with FindAllPerPage and, on
 * error, logs and stops that stage or that organization.
 */
using jalroTix.Model;
using NLog;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace jalroTix
{
    /// <summary>  
    /// This class implements <see cref="IJob"/>.  
    /// </summary>  
    /// <remarks>  
    /// This class represents a job, which synchronize AD with EIS.
    /// 
    /// Quartz disallows concurrent job execution. If the previous synchronization is still ongoing
    /// the next time being scheduled, the job will run again after the previous execution completes.
    /// </remarks>  
    [DisallowConcurrentExecutionAttribute]
    public class ImportFromEisJob : IJob
    {
        /// <summary>
        /// Assigned in Execute; every import helper relies on it being set there first.
        /// </summary>
        private LocalUserPersistenceService _userPersistenceService;
        /// <summary>
        /// Assigned in Execute before SaveOrganizationsOfAdminInConfig reads the admin email from
        /// it.
        /// </summary>
        private jalroTixConf serviceConfiguration;
        private DalrotiaEISApi dalrotiaEisApi = DalrotiaEISApi.GetInstance();
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static Configuration _configuration = Configuration.Instance;

        /// <summary>  
        /// Initializes a new instance of the <see cref="ImportFromEisJob"/> class.  
        /// </summary>  
        public ImportFromEisJob()
        {
        }

        /// <summary>  
        /// Called by the <see cref="IScheduler" /> when a <see cref="ITrigger" />  
        /// fires that is associated with the <see cref="IJob" />.  
        /// </summary>  
        /// <remarks>  
        /// Run synchronization
        /// </remarks>  
        /// <param name="context">The execution context.</param>  
        public async Task Execute(IJobExecutionContext context)
        {
            logger.Trace("Starting Import Job");
            try
            {
                // Stops before any database or network access when no valid configuration exists.
                if (!_configuration.IsValidConfiguration())
                {
                    logger.Fatal("jalroTix Service configuration not found.");
                    return;
                }

                serviceConfiguration = _configuration.GetServiceConfiguration();
                _userPersistenceService = LocalUserPersistenceService.GetInstance(serviceConfiguration.GetDbConnectionString(), serviceConfiguration.GetDbInitializer());

                // The administrator's organizations must be in the configuration before
                // GetOrganizationsUrls and the import read them. A missing admin, or an admin with
                // no organizations, ends the run.
                if (!SaveOrganizationsOfAdminInConfig())
                {
                    return;
                }

                var urlsOfAllOrganizations = dalrotiaEisApi.GetOrganizationsUrls();
                if (!urlsOfAllOrganizations.Any())
                {
                    logger.Fatal("Error! No organizations found for the current admin");
                    return;
                }

                // Select one organization and save its ID for creating any new User Groups
                string oneOrgUrl = urlsOfAllOrganizations[0];
                // Drops the trailing slash and the organization URL prefix to leave the bare uuid;
                // for ORGANIZATION_URL_PREFIX + "abc/" this gives "abc".
                string oneOrgUuid = oneOrgUrl.Remove(oneOrgUrl.Length - 1).Replace(DalrotiaEISApi.ORGANIZATION_URL_PREFIX, string.Empty);
                dalrotiaEisApi.DefaultOrganizationForGroups = oneOrgUuid;

                // Import
                ImportUsersFromEis();
            }
            catch (Exception e)
            {
                // Anything thrown by the stages is logged here, so the task still completes
                // normally for Quartz.
                logger.Fatal(e, "Uncaught exception within the SyncJob");
            }
            
            logger.Trace("Leaving ImportFromEisJob.Execute() method");
        }

        private bool SaveOrganizationsOfAdminInConfig()
        {
            // The administrator record comes from a lookup by email; its organizations list holds
            // organization URLs.
            SyncObject admin = dalrotiaEisApi.FindOne(serviceConfiguration.GetAdminEmail());
            if (admin?.organizations == null || admin.organizations.Count == 0)
            {
                logger.Fatal("Error! Check login credentials.");
                return false;
            }

            // Cleared first so organizations no longer listed for the administrator do not remain
            // from an earlier run.
            serviceConfiguration.OrganizationsOfAdmin.Clear();
            foreach (var organization in admin.organizations)
            {
                serviceConfiguration.OrganizationsOfAdmin.Add(organization);
            }

            logger.Info("Successfully saved organizations of current administrator in configuration.");
            return true;
        }

        private void ImportUsersFromEis()
        {
            if (!_userPersistenceService.CanConnectToDatabase())
            {
                logger.Fatal("Can't read local Database");
                return;
            }

            // Besides testing the connection, this reloads the current token onto the shared
            // client.
            if (!dalrotiaEisApi.IsEISReachable())
            {
                logger.Fatal("Unable to connect to the dalrotia EIS API.");
                return;
            }

            if (_configuration.GetServiceConfiguration().OrganizationsOfAdmin.Count == 0)
            {
                logger.Fatal("Error! No organization has been assigned to the administrator.");
                return;
            }

            logger.Info("Validated configuration and connectivity. Proceeding to import users from EIS to local db.");

            //Clear local database
            _userPersistenceService.DeleteAll();

            //Import all users from eis to local database
            ImportUsersFromEisInternal();
            // Every cached row was removed before import, so a failure in a later stage leaves the
            // cache partly filled. Users come first because assignment handling looks users up
            // locally to append group names.
            var userGroups = ImportUserGroupsFromEis();
            ImportUserGroupAssignmentsFromEis(userGroups);
        }

        /// <summary>
        /// Returns a map from group uuid to name for the assignment import. Each organization's
        /// groups are paged from its absolute URL, tagged IMPORTED_FROM_EIS with their organization
        /// uuid and inserted locally.
        /// </summary>
        private Dictionary<string, string> ImportUserGroupsFromEis()
        {
            var userGroups = new Dictionary<string, string>();

            foreach (var organization in dalrotiaEisApi.GetOrganizationsUrls())
            {
                // The organization entry is an absolute URL ending in a slash, so appending
                // user_groups/ gives its group collection, which HttpClient requests as given.
                string userGroupsPage = organization + "user_groups/?per_page=" + DalrotiaEISApi.RECORDS_PER_PAGE;
                try
                {
                    do
                    {
                        IList<UserGroup> userGroupsInOrganization = dalrotiaEisApi.FindAllPerPage<UserGroup>(ref userGroupsPage);

                        if (userGroupsInOrganization == null || userGroupsInOrganization.Count == 0)
                        {
                            break;
                        }

                        string organizationForGroup = organization.Remove(organization.Length - 1).Replace(DalrotiaEISApi.ORGANIZATION_URL_PREFIX, string.Empty);
                        
                        // If 'userGroupsInOrganization' is not empty or null save it into local database and
                        // execute the method until there is no more data to do (until 'FindAllPerPage' will get userGroupsPage = null)
                        foreach (var userGroup in userGroupsInOrganization)
                        {
                            userGroup.SyncStatus = SyncStatus.IMPORTED_FROM_EIS;
                            userGroup.parent_lookup_organization = organizationForGroup;
                            // Dictionary.Add throws on a repeated uuid. The catch below then drops
                            // that organization's remaining pages, while groups already inserted
                            // stay.
                            userGroups.Add(userGroup.uuid, userGroup.name);
                            _userPersistenceService.Insert(userGroup);
                        }

                    } while (!string.IsNullOrEmpty(userGroupsPage));
                }
                catch (Exception)
                {
                    logger.Error("Error while importing user groups to local cache.");
                }
            }
            logger.Info(userGroups.Any() ? "Successfully imported groups to local cache." : "Found no user groups to import.");
            return userGroups;
        }

        /// <summary>
        /// Turns one page of assignments from link form into bare uuids, stores each, and appends
        /// the group name to the assigned user's cached groups string.
        /// </summary>
        private void SaveUserGroupAssignmentsPerPage(Dictionary<string, string> userGroups, IList<UserGroupAssignment> userGroupAssignmentsInPage)
        {
            foreach (UserGroupAssignment userGroupAssignmentDTO in userGroupAssignmentsInPage)
            {
                // Get group name
                int index = userGroupAssignmentDTO.user_group.IndexOf("/user_groups/", StringComparison.OrdinalIgnoreCase);
                // 13 is the length of "/user_groups/", so the substring starts at the group uuid;
                // dropping the trailing slash then turns ".../user_groups/g1/" into "g1".
                String userGroupUuid = userGroupAssignmentDTO.user_group.Substring(index + 13);
                userGroupUuid = userGroupUuid.Remove(userGroupUuid.Length - 1);
                // A group uuid missing from the imported map throws KeyNotFoundException. The
                // caller's catch then ends this page and the rest of that organization's
                // assignments.
                userGroupAssignmentDTO.userGroupName = userGroups[userGroupUuid];
                userGroupAssignmentDTO.user_group = userGroupUuid;

                // Set status to 'IMPORTED_FROM_EIS' because we're in import. No more actions/syncronizations required.
                userGroupAssignmentDTO.SyncStatus = SyncStatus.IMPORTED_FROM_EIS;

                // Get the uuid of the user
                string userUuidString = userGroupAssignmentDTO.user.Replace(DalrotiaEISApi.USER_URL_PREFIX, string.Empty);
                // Same trimming as for groups: USER_URL_PREFIX + "u1/" becomes "u1".
                userUuidString = userUuidString.Remove(userUuidString.Length - 1);
                userGroupAssignmentDTO.user = userUuidString;

                // Save then retrieve users to set groups
                _userPersistenceService.Insert(userGroupAssignmentDTO);
                // Assignments for users missing from the local cache are still stored, but no
                // groups string is updated.
                SyncObject localUserSyncObject = _userPersistenceService.FindOneByUuid(userUuidString);
                if (localUserSyncObject == null)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(localUserSyncObject.groups))
                {
                    localUserSyncObject.groups = userGroupAssignmentDTO.userGroupName;
                }
                else
                {
                    // Names accumulate with the configured separator; with ';', a user assigned g1
                    // then g2 ends up with "g1;g2".
                    localUserSyncObject.groups = localUserSyncObject.groups + serviceConfiguration.GetADStringSeparator() + userGroupAssignmentDTO.userGroupName;
                }

                _userPersistenceService.Update(localUserSyncObject);
            }
        }

        /// <summary>
        /// Pages assignments per organization through a relative URL filtered by organization uuid.
        /// Nothing is fetched when no groups were imported, since each assignment needs a group
        /// name from the map.
        /// </summary>
        private void ImportUserGroupAssignmentsFromEis(Dictionary<string, string> userGroups)
        {
            if (userGroups == null || userGroups.Count == 0)
            {
                return;
            }
            foreach (var organization in dalrotiaEisApi.GetOrganizationsUrls())
            {
                try
                {
                    string organizationForGroup = organization.Remove(organization.Length - 1).Replace(DalrotiaEISApi.ORGANIZATION_URL_PREFIX, string.Empty);
                    var userGroupAssignmentsPage = "user_group_assignments/?organization=" + organizationForGroup + "&per_page=" + DalrotiaEISApi.RECORDS_PER_PAGE;
                    do
                    {
                        IList<UserGroupAssignment> userGroupAssignments = dalrotiaEisApi.FindAllPerPage<UserGroupAssignment>(ref userGroupAssignmentsPage);
                        if (userGroupAssignments == null || userGroupAssignments.Count == 0)
                        {
                            break;
                        }
                        SaveUserGroupAssignmentsPerPage(userGroups, userGroupAssignments);
                    }
                    while (!string.IsNullOrEmpty(userGroupAssignmentsPage));
                    // Logged even when the first page was empty and the loop broke at once.
                    logger.Info("Successfully imported user group assignments to local cache.");
                }
                catch (Exception)
                {
                    logger.Error("Error while importing user group assignments to local cache.");
                }
            }
        }

        /// <summary>
        /// Pages through all users, setting active and provisioning status from is_frozen before
        /// inserting each.
        /// </summary>
        private void ImportUsersFromEisInternal()
        {
            string usersPage = "users/?per_page=" + DalrotiaEISApi.RECORDS_PER_PAGE;
            try
            {
                do
                {
                    IList<SyncObject> usersInPage = dalrotiaEisApi.FindAllPerPage<SyncObject>(ref usersPage);
                    if (usersInPage == null || usersInPage.Count == 0)
                    {
                        // An empty page, first or later, returns here and skips the success
                        // message.
                        return;
                    }
                    foreach (SyncObject user in usersInPage)
                    {
                        // active is set from is_frozen so cached users agree with the provisioning
                        // status chosen just below.
                        user.active = !user.is_frozen;
                        user.provisioningStatus = user.is_frozen ?
                            ProvisioningStatus.PROVISIONED_INACTIVE :
                            ProvisioningStatus.PROVISIONED_ACTIVE;
                        user.syncStatus = SyncStatus.IMPORTED_FROM_EIS;
                        _userPersistenceService.Insert(user);
                    }
                }
                while (!string.IsNullOrEmpty(usersPage));
                logger.Info("Successfully imported users from EIS.");
            }
            catch (Exception)
            {
                logger.Error("Error while importing users to local cache.");
            }
        } 
    }
}
