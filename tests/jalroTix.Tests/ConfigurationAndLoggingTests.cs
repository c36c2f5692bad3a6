/*
 * Checks that Configuration saves settings to an encrypted config.dat in a folder chosen with
 * SetDirectory and reads them back, and that LoggingHelper.ReconfigureLogLevel rewrites NLog
 * rules. Each settings test points Configuration at a new folder and ends with
 * TestEnvironment.RestoreConfiguration. Calling SetConfiguration(null) drops the settings held in
 * memory, so the next GetServiceConfiguration reads the file again.
 */
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace jalroTix.Tests
{
    public class ConfigurationAndLoggingTests
    {
        [Fact]
        public void SettingsRoundTripThroughTheEncryptedFile()
        {
            string directory = TestEnvironment.NewFolder();
            Configuration.SetDirectory(directory);
            jalroTixConf saved = new jalroTixConf();
            saved.GetSearchRoots().Add(new DSSearchRoot() { serverName = "", path = "example.test/OU=Staff,DC=example,DC=test", groupName = "Sales", ldapQuery = "(cn=*)", filterType = FilterType.GROUP_NAME });
            saved.SetDalrotiaGroupsToSync("Sales; Engineering");
            saved.SetSyncIntervalInMinutes(15);
            saved.SetLogFolderPath("logs");
            // The organization URL is in the list compared at the end, so lists round trip as well
            // as single values.
            saved.OrganizationsOfAdmin.Add("http://127.0.0.1:8766/api/organizations/org-1/");
            Configuration.Instance.SetConfiguration(saved);
            Assert.True(Configuration.Instance.WriteServiceConfiguration());

            // Without this, the read below could return the object held in memory, and NotSame
            // would fail.
            Configuration.Instance.SetConfiguration(null);
            jalroTixConf read = Configuration.Instance.GetServiceConfiguration();

            Assert.NotSame(saved, read);
            DSSearchRoot root = Assert.Single(read.GetSearchRoots());
            Assert.Equal("example.test/OU=Staff,DC=example,DC=test", root.path);
            Assert.Equal(FilterType.GROUP_NAME, root.filterType);
            Assert.Equal("Sales", root.groupName);
            Assert.Equal("Sales; Engineering", read.GetDalrotiaGroupsToSync());
            Assert.Equal(15, read.GetSyncIntervalInMinutes());
            Assert.Equal("logs", read.GetLogFolderPath());
            Assert.Equal(saved.OrganizationsOfAdmin, read.OrganizationsOfAdmin);
            TestEnvironment.RestoreConfiguration();
        }

        [Fact]
        public void MissingFileGivesDefaultsAndUnreadableFileGivesNull()
        {
            string directory = TestEnvironment.NewFolder();
            Configuration.SetDirectory(directory);
            Configuration.Instance.SetConfiguration(null);
            // With no config.dat there is nothing to decrypt, so the defaults come back: no search
            // roots, a 60-minute interval and dry run off.
            jalroTixConf defaults = Configuration.Instance.GetServiceConfiguration();
            Assert.Empty(defaults.GetSearchRoots());
            Assert.Equal(60, defaults.GetSyncIntervalInMinutes());
            Assert.False(defaults.GetIsDryRunMode());

            // Plain text cannot be decrypted, so the read gives null rather than defaults.
            File.WriteAllText(Path.Combine(directory, "config.dat"), "not encrypted");
            Configuration.Instance.SetConfiguration(null);
            Assert.Null(Configuration.Instance.GetServiceConfiguration());

            // Written after the failed read, the file holds the defaults.
            Assert.True(Configuration.Instance.WriteServiceConfiguration());
            Configuration.Instance.SetConfiguration(null);
            // A 60 here shows the defaults were written, not the unreadable text.
            Assert.Equal(60, Configuration.Instance.GetServiceConfiguration().GetSyncIntervalInMinutes());
            TestEnvironment.RestoreConfiguration();
        }

        [Fact]
        public void ReconfigureLogLevelChangesEveryRule()
        {
            LoggingConfiguration previous = LogManager.Configuration;
            LoggingConfiguration config = new LoggingConfiguration();
            MemoryTarget memory = new MemoryTarget("memory") { Layout = "${message}" };
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, memory);
            // This second rule covers only the logger named auditlog and starts at Error, so the
            // loop below shows that a level is lowered as well as raised, for named rules too.
            config.AddRule(LogLevel.Error, LogLevel.Fatal, memory, "auditlog");
            LogManager.Configuration = config;
            try
            {
                LoggingHelper.ReconfigureLogLevel(LogLevel.Warn);

                foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
                {
                    // Each rule ends with exactly Warn, Error and Fatal, in ascending order.
                    Assert.Equal(new[] { LogLevel.Warn, LogLevel.Error, LogLevel.Fatal }, rule.Levels);
                }
                Logger logger = LogManager.GetLogger("any");
                logger.Info("dropped");
                logger.Warn("kept");
                // The logger named any matches only the first rule, so memory holds one entry, and
                // the ${message} layout makes it the bare text.
                Assert.Equal(new[] { "kept" }, memory.Logs);
            }
            finally
            {
                // The previous configuration is put back in finally so that later tests keep their
                // own logging even if an assertion fails.
                LogManager.Configuration = previous;
            }
        }
    }
}
