/*
 * Checks the directory readers against the test directory. It covers how ADFilterUserIterator
 * splits LDAP paths into a domain name and distinguished names and finds a group's DN. It also
 * checks which users a filter search yields and with which groups, and that ADGroupUserIterator
 * yields both direct and nested members. Each test starts from TestEnvironment.Reset, since xUnit
 * builds a new instance of the class for every test method.
 */
using System.Linq;
using jalroTix.Model;
using Xunit;

namespace jalroTix.Tests
{
    public class DirectoryTests
    {
        /// <summary>
        /// Runs before each test, because xUnit creates one instance per test method.
        /// </summary>
        public DirectoryTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void PathsAndFiltersAreTakenApart()
        {
            // Only the path helpers are called, so no filter is needed and null is passed.
            ADFilterUserIterator iterator = new ADFilterUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, null);

            Assert.Equal("example.test", iterator.GetDomainName("LDAP://example.test/OU=Staff,DC=example,DC=test"));
            Assert.Equal("DC=example,DC=test", iterator.GetDomainName("DC=example,DC=test"));
            Assert.Equal("OU=Staff,DC=example,DC=test", iterator.GetDistinguishedName("LDAP://example.test/OU=Staff,DC=example,DC=test", "DC=example,DC=test"));
            Assert.Equal("DC=example,DC=test", iterator.GetDistinguishedName("LDAP://DC=example,DC=test", "DC=example,DC=test"));
            // Each dot-separated part of the domain becomes a DC component: example.test gives
            // DC=example,DC=test.
            Assert.Equal("DC=example,DC=test", iterator.GetDomainDistinguishedName("example.test"));
            Assert.Equal("CN=Engineering,OU=Staff,DC=example,DC=test", iterator.GetGroupDistinguishedName("Engineering", "example.test", "DC=example,DC=test"));
            // An unknown group yields null rather than an exception.
            Assert.Null(iterator.GetGroupDistinguishedName("Nobody", "example.test", "DC=example,DC=test"));
            Assert.True(BaseUserIterator.IsDomainAccessible());
        }

        [Fact]
        public void FilterSourceYieldsEnabledUsersWithEmailAndTheirAllowlistedGroups()
        {
            // An empty filter searches for all users under the root.
            IADReader allUsers = new ADFilterUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, "");
            Assert.True(allUsers.IsADServerReachable());
            Assert.True(allUsers.IsDirectoryEntryAccessible());

            // Ordering by email makes the comparison independent of the directory's return order.
            SyncObject[] users = allUsers.GetDirectoryUsersEnum().OrderBy(u => u.email).ToArray();

            // Only enabled users with an email are yielded. Each user's groups string keeps only
            // groups on the allowlist that Reset set, "Sales; Engineering".
            Assert.Equal(new[] { "alice.anders@example.test", "bob.brown@example.test", "carol.chen@example.test" }, users.Select(u => u.email));
            Assert.Equal(new[] { "Sales", "Engineering", "Engineering" }, users.Select(u => u.groups));
            Assert.Equal("CN=Alice Anders,OU=Staff,DC=example,DC=test", users[0].distinguishedName);
            Assert.Equal("Alice", users[0].first_name);
            Assert.True(users[0].active);

            // A custom LDAP filter replaces the default; sn=Br* matches surnames starting with Br.
            IADReader oneUser = new ADFilterUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, "(&(objectClass=user)(sn=Br*))");
            Assert.Equal("bob.brown@example.test", Assert.Single(oneUser.GetDirectoryUsersEnum()).email);

            // A user in no group at all is yielded with no groups.
            IADReader contractors = new ADFilterUserIterator(new SyncObjectFactory(), "", "example.test/OU=Contractors,DC=example,DC=test", "");
            Assert.Equal("", Assert.Single(contractors.GetDirectoryUsersEnum()).groups);
        }

        [Fact]
        public void GroupSourceYieldsNestedMembersToo()
        {
            // Backend joins the allowlist so that a membership through a nested group shows up in
            // the groups string.
            Configuration.Instance.GetServiceConfiguration().SetDalrotiaGroupsToSync("Engineering; Backend");
            IADReader engineering = new ADGroupUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, "Engineering");
            Assert.True(engineering.IsADServerReachable());

            SyncObject[] users = engineering.GetDirectoryUsersEnum().OrderBy(u => u.email).ToArray();

            Assert.Equal(new[] { "bob.brown@example.test", "carol.chen@example.test" }, users.Select(u => u.email));
            Assert.Equal("Engineering", users[0].groups);
            // Groups are joined with "; " in no fixed order, so they are split and sorted before
            // comparing.
            Assert.Equal(new[] { "Backend", "Engineering" }, users[1].groups.Split(new[] { "; " }, System.StringSplitOptions.None).OrderBy(g => g));
            // A group that can't be found makes the reader report the server as unreachable.
            Assert.False(new ADGroupUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, "Nobody").IsADServerReachable());

            // Parentheses in the group's name are matched as themselves.
            IADReader salesEu = new ADGroupUserIterator(new SyncObjectFactory(), "", TestEnvironment.STAFF_PATH, "Sales (EU)");
            Assert.Equal("alice.anders@example.test", Assert.Single(salesEu.GetDirectoryUsersEnum()).email);
        }
    }
}
