/*
 * Exercises DirectorySynchronizer and SyncJob against EIS and the cache once the import job has
 * run. ListReader supplies a fixed list of directory users; otherwise the job reads the real
 * directory through the search root Reset configured. Helpers read state back from EIS. IsMember
 * builds the user URL from the uuid EIS holds and the group URL from the uuid the cache holds,
 * then matches them against EIS assignments. The tests cover the full job, the per-user outcomes
 * and their counts, membership changes, EIS refusals, dry-run mode, and the stop of deletions when
 * a source can't be read.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading.Tasks;
using jalroTix.Model;
using Newtonsoft.Json;
using Xunit;

namespace jalroTix.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Read once for the class; every helper and test reaches EIS through this one instance.
        /// </summary>
        static readonly DalrotiaEISApi Eis = DalrotiaEISApi.GetInstance();

        /// <summary>
        /// EIS, settings and cache as the service has them once its import job has run.
        /// </summary>
        static jalroTixConf Imported()
        {
            jalroTixConf conf = TestEnvironment.Reset();
            // Blocks on the task because the helper is synchronous.
            new ImportFromEisJob().Execute(null).Wait();
            return conf;
        }

        static IList<UserGroupAssignment> EisAssignments()
        {
            // FindAllPerPage is called once, so this returns the first page of org-1's
            // assignments.
            string page = "user_group_assignments/?organization=org-1";
            return Eis.FindAllPerPage<UserGroupAssignment>(ref page);
        }

        static bool IsMember(string email, string groupName)
        {
            // Both URLs end with "/", matching the form the assignments hold. For a group uuid g,
            // the group URL is the organization prefix plus "org-1/user_groups/g/".
            string userUrl = DalrotiaEISApi.USER_URL_PREFIX + Eis.FindOne(email).uuid + "/";
            string groupUrl = DalrotiaEISApi.ORGANIZATION_URL_PREFIX + "org-1/user_groups/" + TestEnvironment.Cache.FindUserGroupByName(groupName).uuid + "/";
            return EisAssignments().Any(a => a.user == userUrl && a.user_group == groupUrl);
        }

        static SyncObject DirectoryUser(string email, string groups, string firstName = "First")
        {
            // The adGuid is derived from the email, so it differs per user and stays the same
            // across syncs unless a test changes it.
            return new SyncObject() { email = email, first_name = firstName, last_name = "Last", adGuid = "guid-" + email, active = true, groups = groups };
        }

        static SyncResultCounts Sync(jalroTixConf conf, params SyncObject[] users)
        {
            // A fresh synchronizer per call, seeing only the users given, so each call's counts
            // cover just those users.
            return new DirectorySynchronizer(conf, TestEnvironment.Cache, new ListReader(users), Eis).SyncUsers();
        }

        [Fact]
        public async Task SyncJobBringsEisInStepWithTheDirectory()
        {
            jalroTixConf conf = Imported();
            // An empty entry in the group list is skipped.
            conf.SetDalrotiaGroupsToSync("Sales; ; Engineering");

            // The job reads the directory through the configured search root, all users of
            // OU=Staff.
            await new SyncJob().Execute(null);

            // Allowlisted groups exist, the others are gone from EIS and the cache.
            Assert.NotNull(TestEnvironment.Cache.FindUserGroupByName("Engineering"));
            Assert.Null(TestEnvironment.Cache.FindUserGroupByName("Former"));
            // Enabled users with an email are created, or updated when EIS had them already.
            Assert.Equal("Anders", Eis.FindOne("alice.anders@example.test").last_name);
            Assert.Equal("Chen", Eis.FindOne("carol.chen@example.test").last_name);
            // A null email means EIS has no such user.
            Assert.Null(Eis.FindOne("dave.dunn@example.test").email);
            Assert.True(IsMember("alice.anders@example.test", "Sales"));
            Assert.True(IsMember("bob.brown@example.test", "Engineering"));
            Assert.True(IsMember("carol.chen@example.test", "Engineering"));
            // One assignment for each synced user, and the imported Former assignment is gone.
            Assert.Equal(3, EisAssignments().Count);
            // Users in no source are deleted, never the admin.
            Assert.Null(Eis.FindOne("old.user@example.test").email);
            // viewer is in EIS but in no directory source, so it is deleted.
            Assert.Null(Eis.FindOne("viewer@example.test").email);
            Assert.NotNull(Eis.FindOne("admin@example.test").email);

            SyncObject carol = TestEnvironment.Cache.FindOneByEmail("carol.chen@example.test");
            Assert.Equal("Engineering", carol.groups);
            Assert.Equal(SyncStatus.SYNC_CURRENT, carol.syncStatus);
            Assert.Equal(Eis.FindOne("carol.chen@example.test").uuid, carol.uuid);
            Assert.Null(TestEnvironment.Cache.FindOneByEmail("old.user@example.test"));
        }

        [Fact]
        public void EachUserIsCreatedUpdatedOrLeftAsIs()
        {
            jalroTixConf conf = Imported();

            // The steps build on the cache left by the previous one: a create, an update when the
            // first name changes, a directory-only change when just adGuid differs, and no change
            // when nothing differs.
            SyncResultCounts created = Sync(conf, DirectoryUser("new@example.test", ""));
            Assert.Equal(1, created.getUsersCreated());
            SyncObject cached = TestEnvironment.Cache.FindOneByEmail("new@example.test");
            Assert.Equal("guid-new@example.test", cached.adGuid);
            Assert.Equal(Eis.FindOne("new@example.test").uuid, cached.uuid);

            Assert.Equal(1, Sync(conf, DirectoryUser("new@example.test", "", "Renamed")).getUsersUpdated());
            Assert.Equal("Renamed", Eis.FindOne("new@example.test").first_name);
            Assert.Equal("Renamed", TestEnvironment.Cache.FindOneByEmail("new@example.test").first_name);

            SyncObject moved = DirectoryUser("new@example.test", "", "Renamed");
            moved.adGuid = "other-guid";
            // Only the adGuid differs, so the cache takes the new value and the user is counted
            // separately from an update.
            Assert.Equal(1, Sync(conf, moved).getUsersOnlyAdDetailChanged());
            Assert.Equal("other-guid", TestEnvironment.Cache.FindOneByEmail("new@example.test").adGuid);

            // The same user again matches the cache exactly and is counted as unchanged.
            Assert.Equal(1, Sync(conf, moved).getUsersUnchanged());

            // A user imported from EIS is found by email and gets its directory guid.
            Assert.Equal(1, Sync(conf, DirectoryUser("viewer@example.test", "", "Vic")).getUsersUpdated());
            Assert.Equal("guid-viewer@example.test", TestEnvironment.Cache.FindOneByEmail("viewer@example.test").adGuid);
        }

        [Fact]
        public void MembershipsFollowTheDirectoryGroups()
        {
            jalroTixConf conf = Imported();

            // Unknown is not an EIS group, so it is counted as not found, while Sales gets an
            // assignment.
            SyncResultCounts added = Sync(conf, DirectoryUser("new@example.test", "Sales; Unknown"));
            Assert.Equal(1, added.getGroupAssignmentsCreated());
            Assert.Equal(1, added.getgroupAssignmentsNotFound());
            Assert.True(IsMember("new@example.test", "Sales"));

            // new moves from Sales to Former, which is one create and one delete. old.user's empty
            // groups remove its Former assignment, the second delete. new's Former assignment is
            // then the only one left.
            SyncResultCounts changed = Sync(conf, DirectoryUser("new@example.test", "Former"), DirectoryUser("old.user@example.test", ""));
            Assert.Equal(1, changed.getGroupAssignmentsCreated());
            Assert.Equal(2, changed.getGroupAssignmentsDeleted());
            Assert.False(IsMember("new@example.test", "Sales"));
            Assert.True(IsMember("new@example.test", "Former"));
            Assert.Single(EisAssignments());
            Assert.Null(TestEnvironment.Cache.FindUserGroupAssignment(TestEnvironment.Cache.FindOneByEmail("old.user@example.test").uuid, "Former"));
            Assert.Equal("Former", TestEnvironment.Cache.FindOneByEmail("new@example.test").groups);

            // A user imported from EIS has no groups in the cache until one is added.
            Assert.Equal(1, Sync(conf, DirectoryUser("viewer@example.test", "Sales")).getGroupAssignmentsCreated());
            Assert.True(IsMember("viewer@example.test", "Sales"));
        }

        [Fact]
        public void EisRefusalIsCountedAndTheLoopGoesOn()
        {
            jalroTixConf conf = Imported();
            // This user exists in EIS but not in the cache, so the sync tries a create, which EIS
            // refuses.
            Assert.NotNull(Eis.Create(new SyncObject() { email = "only.in.eis@example.test" }));
            SyncObject viewer = TestEnvironment.Cache.FindOneByEmail("viewer@example.test");
            // viewer is removed from EIS but stays in the cache, so its update fails.
            Assert.True(Eis.Delete(viewer));

            SyncResultCounts counts = Sync(conf,
                DirectoryUser("only.in.eis@example.test", ""),
                DirectoryUser("viewer@example.test", "", "Changed"),
                DirectoryUser("new@example.test", ""));

            // Both failures are counted, and the third user is still created afterwards.
            Assert.Equal(2, counts.getUsersErrored());
            Assert.Equal(1, counts.getUsersCreated());
            Assert.Null(TestEnvironment.Cache.FindOneByEmail("only.in.eis@example.test"));
            Assert.Equal(SyncStatus.SYNC_ERROR, TestEnvironment.Cache.FindOneByEmail("viewer@example.test").syncStatus);
        }

        [Fact]
        public void DryRunWritesNothing()
        {
            jalroTixConf conf = Imported();
            // Turns on dry-run by populating the serialized field on the existing settings object.
            JsonConvert.PopulateObject("{\"_isDryRunMode\": true}", conf);

            SyncResultCounts counts = Sync(conf, DirectoryUser("new@example.test", "Sales"), DirectoryUser("old.user@example.test", "", "Changed"));
            // Sales exists since the import, so the one group counted as created is Engineering,
            // which the cache still lacks below.
            SyncResultCounts groups = new SyncJob().SyncGroups(conf, TestEnvironment.Cache, Eis);

            Assert.Equal(1, counts.getUsersCreated());
            Assert.Equal(1, counts.getUsersUpdated());
            // new gains Sales and old.user loses Former; only the sum is checked.
            Assert.Equal(2, counts.getGroupAssignmentsCreated() + counts.getGroupAssignmentsDeleted());
            Assert.Equal(1, groups.getgroupsCreated());
            Assert.Null(Eis.FindOne("new@example.test").email);
            Assert.Null(TestEnvironment.Cache.FindOneByEmail("new@example.test"));
            // Olga is still the seeded first name, so the counted update was not sent.
            Assert.Equal("Olga", Eis.FindOne("old.user@example.test").first_name);
            Assert.Null(TestEnvironment.Cache.FindUserGroupByName("Engineering"));
            // The seeded assignment remains; neither the counted create nor the counted delete
            // reached EIS.
            Assert.Single(EisAssignments());
        }

        [Fact]
        public void AnUnreadableSourceStopsTheDeletionOfUsers()
        {
            jalroTixConf conf = Imported();
            // With no users, ListReader reports the server as unreachable, and the synchronizer
            // throws.
            Assert.Throws<SystemException>(() => Sync(conf));

            // Points the search root at an OU the directory lacks.
            conf.GetSearchRoots()[0].path = "example.test/OU=Gone,DC=example,DC=test";
            Dictionary<string, SyncResultCounts> results = new SyncJob().SyncUsers(conf, TestEnvironment.Cache, Eis);

            // No results, and old.user still exists in EIS: users are not deleted when a source
            // can't be read.
            Assert.Empty(results);
            Assert.NotNull(Eis.FindOne("old.user@example.test").email);
        }

        /// <summary>
        /// A directory source that yields the users it is given, or can't be reached when it has
        /// none.
        /// </summary>
        class ListReader : IADReader
        {
            readonly SyncObject[] _users;

            public ListReader(SyncObject[] users)
            {
                _users = users;
            }

            public bool IsADServerReachable() { return _users.Length > 0; }
            public bool IsDirectoryEntryAccessible() { return true; }
            /// <summary>
            /// Returns the same array on every call, so repeated enumeration yields the same
            /// objects.
            /// </summary>
            public IEnumerable<SyncObject> GetDirectoryUsersEnum() { return _users; }
            public string GetDomainName(string ldapPath) { throw new NotImplementedException(); }
            public string GetGroupDistinguishedName(string groupName, string domainName, string domainDN) { throw new NotImplementedException(); }
            public string GetDistinguishedName(string ldapPath, string domainDN) { throw new NotImplementedException(); }
            public DirectoryEntry GetSearchRoot(string distinguishedName, string domainName) { throw new NotImplementedException(); }
            public PrincipalContext GetPrincipalContext(string distinguishedName, string domainName) { throw new NotImplementedException(); }
            public string GetGroupMemberFilter(string groupDistinguishedName) { throw new NotImplementedException(); }
        }
    }
}
