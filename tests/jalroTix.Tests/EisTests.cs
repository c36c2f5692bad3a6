/*
 * Runs against the EIS server that TestEnvironment.Reset starts afresh from its seed file. The
 * import job is checked for how it fills the local cache and the admin's organization list. The
 * API is checked for refused creates, deletes of records already gone, lookups of missing users
 * and paging. Logon is checked to need the right password and an admin account, and the saved
 * refresh token to yield a new access token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalroTix.Model;
using Newtonsoft.Json;
using Xunit;

namespace jalroTix.Tests
{
    public class EisTests
    {
        [Fact]
        public async Task ImportFillsTheCacheAndTheAdminsOrganizationsPageByPage()
        {
            jalroTixConf conf = TestEnvironment.Reset();
            int recordsPerPage = DalrotiaEISApi.RECORDS_PER_PAGE;
            // RECORDS_PER_PAGE is static and shared, so setting it to 1 makes every list arrive
            // one record per page to exercise paging. The finally block restores it even if the
            // job throws.
            DalrotiaEISApi.RECORDS_PER_PAGE = 1;
            try
            {
                // The job is run with a null context.
                await new ImportFromEisJob().Execute(null);
            }
            finally
            {
                DalrotiaEISApi.RECORDS_PER_PAGE = recordsPerPage;
            }

            // Organizations are stored as URLs, prefix plus id plus "/", while
            // DefaultOrganizationForGroups holds the bare id.
            string organization = DalrotiaEISApi.ORGANIZATION_URL_PREFIX + "org-1/";
            Assert.Equal(new[] { organization }, conf.OrganizationsOfAdmin);
            Assert.Equal("org-1", DalrotiaEISApi.GetInstance().DefaultOrganizationForGroups);

            LocalUserPersistenceService cache = TestEnvironment.Cache;
            foreach (string email in new[] { "admin@example.test", "viewer@example.test", "carol.chen@example.test" })
            {
                Assert.Equal(ProvisioningStatus.PROVISIONED_ACTIVE, cache.FindOneByEmail(email).provisioningStatus);
            }
            // A user known only to EIS is cached with its EIS group names and marked
            // IMPORTED_FROM_EIS.
            SyncObject oldUser = cache.FindOneByEmail("old.user@example.test");
            Assert.Equal("Former", oldUser.groups);
            Assert.Equal(SyncStatus.IMPORTED_FROM_EIS, oldUser.syncStatus);

            // Groups are cached with their parent organization id. An assignment is found by the
            // user's uuid and the group's name and points at the group's uuid.
            UserGroup former = cache.FindUserGroupByName("Former");
            Assert.Equal("org-1", former.parent_lookup_organization);
            Assert.NotNull(cache.FindUserGroupByName("Sales"));
            UserGroupAssignment assignment = cache.FindUserGroupAssignment(oldUser.uuid, "Former");
            Assert.Equal(former.uuid, assignment.user_group);
        }

        [Fact]
        public void ApiRefusalsAndMissingRecords()
        {
            TestEnvironment.Reset();
            DalrotiaEISApi api = DalrotiaEISApi.GetInstance();

            // A refused create gives null; a delete of what is gone already counts as done.
            Assert.Null(api.Create(new SyncObject() { email = "viewer@example.test" }));
            // Deleting a user or assignment that no longer exists reports true; an empty
            // assignment id reports false.
            Assert.True(api.Delete(new SyncObject() { uuid = "a0000000-0000-4000-8000-0000000000ff" }));
            Assert.True(api.DeleteUserGroupAssignment("c0000000-0000-4000-8000-0000000000ff"));
            Assert.False(api.DeleteUserGroupAssignment(""));

            SyncObject created = api.Create(new SyncObject() { email = "new@example.test", first_name = "New", active = true });
            Assert.Equal(ProvisioningStatus.PROVISIONED_ACTIVE, created.provisioningStatus);
            Assert.Equal("New", api.FindOne("new@example.test").first_name);
            Assert.True(api.Delete(created));
            // A missing user comes back as an object with a null email, not as null.
            Assert.Null(api.FindOne("new@example.test").email);

            string page = "users/?per_page=3";
            List<SyncObject> all = new List<SyncObject>();
            // page is passed by ref and moved on by each call; the loop ends when a call returns
            // null. With 3 per page, 4 distinct uuids prove that a second page was read.
            for (IList<SyncObject> users; (users = api.FindAllPerPage<SyncObject>(ref page)) != null; )
            {
                all.AddRange(users);
            }
            Assert.Equal(4, all.Select(u => u.uuid).Distinct().Count());
        }

        [Fact]
        public void LogonNeedsTheRightPasswordAndAnAdminAndTheTokenRefreshes()
        {
            TestEnvironment.Reset();
            jalroTixConf conf = new jalroTixConf();
            Assert.False(conf.GetEISToken("admin@example.test", "wrong"));
            // Correct credentials of a non-admin user are refused too, and no admin email is
            // stored.
            Assert.False(conf.GetEISToken("viewer@example.test", "viewer-pass"));
            Assert.Null(conf.GetAdminEmail());
            Assert.True(conf.GetEISToken("admin@example.test", "admin-pass"));
            Assert.Equal("admin@example.test", conf.GetAdminEmail());

            // The service reads the refresh token from the saved settings and refreshes with it.
            jalroTixConf saved = JsonConvert.DeserializeObject<jalroTixConf>(JsonConvert.SerializeObject(conf));
            Assert.NotEmpty(saved.GetAccessToken());
            // A refresh token EIS does not know gives an empty access token rather than an
            // exception.
            Assert.Equal("", JsonConvert.DeserializeObject<jalroTixConf>("{\"_refreshToken\": \"unknown\"}").GetAccessToken());
        }
    }
}
