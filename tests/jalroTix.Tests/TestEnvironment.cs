using System;
using System.IO;
using EisStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalroTix.Tests
{
    /// <summary>
    /// The program's singletons are shared by all tests: one settings folder, one cache file, one
    /// EIS stand-in on the port that App.config names, and the directory in Data/directory.ldif.
    /// </summary>
    internal static class TestEnvironment
    {
        public const string STAFF_PATH = "example.test/OU=Staff,DC=example,DC=test";
        public static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        static readonly string ConfFolder = NewFolder();
        static EisServer _eis;
        static jalroTixConf _conf;

        static TestEnvironment()
        {
            Configuration.CONF_SUBFOLDER = ConfFolder;
            // Made now, as its constructor resets the folder that SetDirectory sets.
            Configuration unused = Configuration.Instance;
            Environment.SetEnvironmentVariable("AD_STANDIN_LDIF", Path.Combine(DataFolder, "directory.ldif"));
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "jalroTix.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// EIS afresh from Data/eis-seed.json, settings logged on as its admin with one search root
        /// (all users of OU=Staff) and the groups Sales and Engineering, and an empty cache.
        /// </summary>
        public static jalroTixConf Reset()
        {
            _eis?.Dispose();
            _eis = new EisServer(new Uri(jalroTixConf.EisUrl).Port, Path.Combine(DataFolder, "eis-seed.json")) { Log = null };
            _eis.Start();

            _conf = new jalroTixConf();
            Assert.True(_conf.GetEISToken("admin@example.test", "admin-pass"));
            _conf.GetSearchRoots().Add(new DSSearchRoot() { path = STAFF_PATH, filterType = FilterType.LDAP_QUERY });
            _conf.SetDalrotiaGroupsToSync("Sales; Engineering");
            RestoreConfiguration();
            Cache.DeleteAll();
            return _conf;
        }

        public static void RestoreConfiguration()
        {
            Configuration.SetDirectory(ConfFolder);
            Configuration.Instance.SetConfiguration(_conf);
        }

        public static LocalUserPersistenceService Cache
        {
            get { return LocalUserPersistenceService.GetInstance(new jalroTixConf().GetDbConnectionString(), new jalroTixConf().GetDbInitializer()); }
        }
    }
}
