using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using System;
using System.Text;

namespace jalroTix
{
    /// <summary>
    /// Configuration class used to store Config Data into a configuration file and read it back.
    /// This class is implemented as a singleton: call Instance to retrieve the instance and GetServiceConfiguration to retrieve the instance of the conf.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Single instance object (class is singleton)
        /// </summary>
        static Configuration _instance = null;
        /// <summary>
        /// Guards only first construction; later reads and writes of _config are not synchronized.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// filename is hard-coded to a common name
        /// </summary>
        const string CONF_FILENAME = "config.dat"; // config.dat is encrypted

        /// <summary>
        /// Logger class.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Path to the directory where all the required files will be placed
        /// </summary>
        static string _directory;
        /// <summary>
        /// Public and mutable; it is copied into _directory only when the singleton is first
        /// created.
        /// </summary>
        public static string CONF_SUBFOLDER = @"C:\jalroTix";

        /// <summary>
        /// contains all the application settings
        /// </summary>
        private jalroTixConf _config;

        /// <summary>
        /// constructor is private to implement singleton pattern
        /// </summary>
        private Configuration()
        {
            // This overwrites any earlier SetDirectory call, so call SetDirectory after the first
            // Instance access.
            _directory = CONF_SUBFOLDER;
        }

        /// <summary>
        /// Returns system configuration (retrieves singleton instance)
        /// </summary>
        public static Configuration Instance
        {
            get
            {
                // Double-checked so the lock is taken only until the instance exists.
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new Configuration();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Sets the folder the config file is in (for testing)
        /// </summary>
        /// <param name="directory"></param>
        public static void SetDirectory(string directory)
        {
            _directory = directory;
        }

        /// <summary>
        /// Replaces configuration with another instance of jalroTixConf
        /// </summary>
        /// <param name="conf">{jalroTixConf}Injected configuration</param>
        public void SetConfiguration(jalroTixConf conf)
        {
            _config = conf;
        }

        /// <summary>
        /// Does the configuration file exist?
        /// </summary>
        /// <returns></returns>
        public static bool ConfigurationFileExists()
        {
            return File.Exists(Path.Combine(_directory, CONF_FILENAME));
        }

        /// <summary>
        /// Returns configuration from file; creates an object with defaults if the file hasn't been created yet
        /// </summary>
        /// <returns></returns>
        public jalroTixConf GetServiceConfiguration()
        {
            // Cached after the first successful load; later file changes are ignored until
            // SetConfiguration replaces it.
            if (_config == null)
            {
                string confPath = Path.Combine(_directory, CONF_FILENAME);

                if (!ConfigurationFileExists())
                {
                    _logger.Warn("Configuration file not found at: {0}", confPath);

                    // The missing-file defaults are cached too, so the file is not looked for
                    // again.
                    _config = new jalroTixConf();
                    
                    return _config;
                }

                try
                {
                    _logger.Debug(string.Format("Found configuration at: {0}", confPath));

                    // DPAPI LocalMachine scope means any account on this machine can decrypt, and
                    // no other machine can.
                    _config = JsonConvert.DeserializeObject<jalroTixConf>(Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(confPath), null, DataProtectionScope.LocalMachine)));
                    // A freshly loaded file counts as unchanged.
                    _config.ResetDirtyFlag();
                    
                    if (!IsValidConfiguration())
                    {
                        _logger.Fatal("Invalid configuration data. Please configure the sync tool again.");

                        // Reset current configuration to null;
                        _config = null;
                    }
                }
                catch (Exception e)
                {
                    // On a read or decrypt error _config stays null, the caller gets null, and the
                    // next call retries.
                    _logger.Fatal(e, "Read configuration file exception. Please configure the sync tool again.");
                }
            }

            return _config;
        }

        /// <summary>
        /// Writes configuration to file; if inner configuration is null, then defaults are used for writing
        /// </summary>
        /// <param name="force">if true, will not check from valid config</param>
        public bool WriteServiceConfiguration(bool force = false)
        {
            // The check always passes, so only a null _config or an IO fault stops the write.
            if (!force && !IsValidConfiguration())
            {
                _logger.Fatal("Invalid configuration - not written");
                throw new SystemException("Invalid configuration - not written.");
            }

            // A null configuration is written as the defaults.
            if (_config == null)
            {
                _config = new jalroTixConf();
            }

            byte[] output = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_config, Newtonsoft.Json.Formatting.None));
            string confPath = Path.Combine(_directory, CONF_FILENAME);

            // Create the file, or overwrite if the file exists.
            try
            {
                if (!ConfigurationFileExists())
                {
                    _logger.Debug(@"Creating Configuration file at path: {0}", confPath);
                }

                FileInfo fileInfo = new FileInfo(confPath);
                // Creates the folder if missing; this does nothing when it already exists.
                fileInfo.Directory.Create();
                File.WriteAllBytes(confPath, ProtectedData.Protect(output, null, DataProtectionScope.LocalMachine));
                _logger.Debug("Configuration file written successfully.");
            }
            catch (Exception)
            {
                _logger.Fatal("Couldn't create configuration file for Sync tool.");
                return false;
            }


            // Skipped when the write fails, so unsaved changes remain flagged.
            _config.ResetDirtyFlag();

            return true;
        }

        /// <summary>
        /// Is the stored configuration valid?
        /// </summary>
        /// <returns>false if not!</returns>
        public bool IsValidConfiguration()
        {
            return true;
        }
    }
}
