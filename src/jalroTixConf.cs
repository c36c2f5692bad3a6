using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace jalroTix
{
    /// <summary>
    /// Settings shared by the service and the configuration window. Configuration serializes them
    /// into the encrypted config.dat; the setters mark them changed until ResetDirtyFlag.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class jalroTixConf
    {
        /// <summary>
        /// EIS addresses and its OAuth client, read from App.config's appSettings.
        /// </summary>
        public static string EisUrl = ConfigurationManager.AppSettings["EisUrl"];
        public static string EisPortalUrl = ConfigurationManager.AppSettings["EisPortalUrl"];
        static string EisClientId = ConfigurationManager.AppSettings["EisClientId"];
        static string EisClientSecret = ConfigurationManager.AppSettings["EisClientSecret"];

        /// <summary>
        /// Joins group names in one string, as the configuration window tells the user.
        /// </summary>
        const string AD_STRING_SEPARATOR = "; ";
        public const int DEFAULT_SYNC_INTERVAL_IN_MINUTES = 60;
        const string DEFAULT_CLAIM_EMAIL_LANGUAGE = "en";
        const string DB_FILENAME = "jalroTix.sqlite";

        [JsonProperty] string _adminEmail;
        [JsonProperty] string _refreshToken;
        [JsonProperty] List<DSSearchRoot> _searchRoots = new List<DSSearchRoot>();
        [JsonProperty] string _dalrotiaGroupsToSync = string.Empty;
        [JsonProperty] int _syncIntervalInMinutes = DEFAULT_SYNC_INTERVAL_IN_MINUTES;
        [JsonProperty] string _logFolderPath = string.Empty;
        [JsonProperty] bool _isDryRunMode;
        [JsonProperty] string _claimEmailLanguage = DEFAULT_CLAIM_EMAIL_LANGUAGE;

        /// <summary>
        /// The admin's organization URLs; the import job refills them from EIS.
        /// </summary>
        [JsonProperty]
        public List<string> OrganizationsOfAdmin { get; private set; } = new List<string>();

        /// <summary>
        /// Empty means the machine's own forest, read as the process identity.
        /// </summary>
        [JsonProperty]
        public string ADServer { get; set; } = string.Empty;
        [JsonProperty]
        public string ADUser { get; set; } = string.Empty;
        [JsonProperty]
        public string ADPassword { get; set; } = string.Empty;

        bool _isDirty;

        /// <summary>
        /// Kept so that an access token is refreshed only when due, not fetched per request.
        /// </summary>
        EISToken _eisToken;

        /// <summary>
        /// Logs on to EIS as an admin; on success the admin email and the refresh token are kept.
        /// </summary>
        public bool GetEISToken(string email, string password)
        {
            EISToken eisToken = new EISToken(EisUrl, EisClientId, EisClientSecret);
            if (!eisToken.Logon(email, password))
            {
                return false;
            }

            _eisToken = eisToken;
            _adminEmail = email;
            _refreshToken = eisToken.refresh_Token;
            _isDirty = true;
            return true;
        }

        public string GetAccessToken()
        {
            if (_eisToken == null)
            {
                _eisToken = new EISToken(EisUrl, EisClientId, EisClientSecret, _refreshToken);
            }
            return _eisToken.access_Token;
        }

        public string GetAdminEmail()
        {
            return _adminEmail;
        }

        public void ResetDirtyFlag()
        {
            _isDirty = false;
        }

        public List<DSSearchRoot> GetSearchRoots()
        {
            return _searchRoots;
        }

        public void ClearSearchRoots()
        {
            _searchRoots.Clear();
            _isDirty = true;
        }

        public string GetADStringSeparator()
        {
            return AD_STRING_SEPARATOR;
        }

        public string GetDalrotiaGroupsToSync()
        {
            return _dalrotiaGroupsToSync;
        }

        public void SetDalrotiaGroupsToSync(string dalrotiaGroupsToSync)
        {
            _dalrotiaGroupsToSync = dalrotiaGroupsToSync;
            _isDirty = true;
        }

        public void ClearDalrotiaGroupsToSync()
        {
            SetDalrotiaGroupsToSync(string.Empty);
        }

        public int GetSyncIntervalInMinutes()
        {
            return _syncIntervalInMinutes;
        }

        public void SetSyncIntervalInMinutes(int syncIntervalInMinutes)
        {
            _syncIntervalInMinutes = syncIntervalInMinutes;
            _isDirty = true;
        }

        public void ClearSyncIntervalInMinutes()
        {
            SetSyncIntervalInMinutes(DEFAULT_SYNC_INTERVAL_IN_MINUTES);
        }

        public TimeSpan GetRunInterval()
        {
            return TimeSpan.FromMinutes(_syncIntervalInMinutes);
        }

        public string GetLogFolderPath()
        {
            return _logFolderPath;
        }

        public void SetLogFolderPath(string logFolderPath)
        {
            _logFolderPath = logFolderPath;
            _isDirty = true;
        }

        public void ClearLogFolderPath()
        {
            SetLogFolderPath(string.Empty);
        }

        public bool GetIsDryRunMode()
        {
            return _isDryRunMode;
        }

        public string GetClaimEmailLanguage()
        {
            return _claimEmailLanguage;
        }

        /// <summary>
        /// The local cache is an SQLite file in the configuration folder.
        /// </summary>
        public string GetDbConnectionString()
        {
            return string.Format("Data Source={0};Version=3;", Path.Combine(Configuration.CONF_SUBFOLDER, DB_FILENAME));
        }

        public static string GetMaskedDbConnectionString(string connectionString)
        {
            return Regex.Replace(connectionString, @"(password|pwd)\s*=[^;]*", "$1=*****", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// None, so SyncDBContext.OnModelCreating uses the SQLite create-if-missing initializer.
        /// </summary>
        public IDatabaseInitializer<SyncDBContext> GetDbInitializer()
        {
            return null;
        }
    }
}
