using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Text;

namespace jalroTix
{
    /// <summary>
    /// Common contract for readers that check reachability and then stream users to sync.
    /// </summary>
    public partial interface IADReader
    {
        /// <summary>
        /// Determines whether a Active Directory server is reachable
        /// </summary>
        /// <returns>true if in domain</returns>
        bool IsADServerReachable();

        /// <summary>
        /// Determines whether the filter configuration is accessible
        /// </summary>
        /// <returns>true if accessible</returns>
        bool IsDirectoryEntryAccessible();

        /// <summary>
        /// Retrieves IEnumerable which contains ezUsers that are filtered by the parameters provided to its Container
        /// </summary>
        /// <returns>IEnumerable - list of ezUser and empty if there's no ezUser</returns>
        IEnumerable<jalroTix.Model.SyncObject> GetDirectoryUsersEnum();
    }

    /// <summary>
    /// Holds shared path parsing, context construction and filter building, and a bind check that
    /// tries SSL first and then plain.
    /// </summary>
    public abstract class BaseUserIterator : IADReader
    {
        /// <summary>
        /// Logger class.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captured once per process, so SetConfiguration later swaps the settings this reads but
        /// not the instance.
        /// </summary>
        private static readonly Configuration conf = Configuration.Instance;

        private SyncObjectFactory _syncobjectFactory;

        /// <summary>
        /// Iterator's ADServer availability accessor.
        /// </summary>
        /// <returns>True if it's available.</returns>
        public abstract bool IsADServerReachable();
        /// <summary>
        /// Iterator's ADEntry availability accessor.
        /// </summary>
        /// <returns>True if it's available.</returns>
        public abstract bool IsDirectoryEntryAccessible();
        /// <summary>
        /// Iterator's GetusersEnum
        /// </summary>
        /// <returns>List of ezUser and empty if there's no ezUser</returns>
        public abstract IEnumerable<jalroTix.Model.SyncObject> GetDirectoryUsersEnum();
        /// <summary>
        /// Attempt an SSL bind.
        /// </summary>
        /// <returns>True if the bind succeeded.</returns>
        protected abstract bool TryWithSslBind();
        /// <summary>
        /// Attempt a standard bind.
        /// </summary>
        /// <returns>True if the bind succeeded.</returns>
        protected abstract bool TryWithoutSslBind();

        public BaseUserIterator(SyncObjectFactory syncobjectFactory)
        {
            _syncobjectFactory = syncobjectFactory;
        }

        /// <summary>
        /// Is pc connected to domain
        /// </summary>
        /// <returns>boolean</returns>
        public static bool IsDomainAccessible()
        {
            Forest forest;
            try
            {
                // An empty ADServer means the machine's own forest is used with the process
                // identity.
                if (string.IsNullOrEmpty(conf.GetServiceConfiguration().ADServer))
                {
                    forest = Forest.GetCurrentForest();
                }
                else
                {
                    // Connects to the named server with the configured account; a bad credential
                    // throws and returns false.
                    forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.DirectoryServer, conf.GetServiceConfiguration().ADServer, conf.GetServiceConfiguration().ADUser, conf.GetServiceConfiguration().ADPassword));
                }

                // Enumerating the forest's domains is the check, so any failure shows up here.
                using (forest)
                {
                    foreach (Domain domain in forest.Domains)
                    {
                        domain.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Unable to access Domains. Please check accessibility of the Domains.\n" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieves domain name from LDAP path
        /// </summary>
        /// <param name="ldapPath">Path to LDAP server</param>
        /// <returns>Domain name</returns>
        public string GetDomainName(string ldapPath)
        {
            logger.Trace("Starting GetDomainName.");

            // Removing LDAP://
            string domaininfo = ldapPath;
            if (domaininfo.ToUpper().StartsWith("LDAP://"))
            {
                domaininfo = domaininfo.Remove(0, 7);
            }

            // With no slash the whole remainder is returned, e.g. DC=DOMAIN,DC=ORG comes back as
            // it stands.
            int j = domaininfo.IndexOf('/');
            if (j < 0)
            {
                j = domaininfo.Length;
            }

            return domaininfo.Substring(0, j);
        }

        /// <summary>
        /// Retrieve active directory LDAP path.
        /// </summary>
        /// <returns>string</returns>
        public string GetCurrentDomainPath()
        {
            // It binds to whatever domain the current process belongs to.
            using (DirectoryEntry objRootDSE = new DirectoryEntry("LDAP://RootDSE"))
            {
                return "LDAP://" + objRootDSE.Properties["defaultNamingContext"][0].ToString();
            }
        }

        /// <summary>
        /// Retrieve domain's distinguished name.
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns>string</returns>
        public string GetDomainDistinguishedName(string domainName)
        {
            logger.Trace("Starting GetDomainDistinguishedName.");

            // Uses the process identity and ignores the configured ADUser.
            DirectoryContext domainContext = new DirectoryContext(DirectoryContextType.Domain, domainName);

            using (Domain domain = Domain.GetDomain(domainContext))
            using (DirectoryEntry x = domain.GetDirectoryEntry())
            {
                // The property is read twice; a missing value throws NullReferenceException.
                logger.Debug(string.Format("domainDistinguishedName: {0}", x.Properties["DistinguishedName"].Value.ToString()));

                logger.Trace("Finishing GetDomainDistinguishedName.");
                return x.Properties["DistinguishedName"].Value.ToString();
            }
        }

        /// <summary>
        /// Return group's distinguished name from AD domain.
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <param name="domainName">Domain</param>
        /// <returns></returns>
        public string GetGroupDistinguishedName(string groupName, string domainName, string domainDN)
        {
            logger.Trace("Starting GetGroupDistinguishedName.");

            // The domain DN is used as the container, so the group is searched across the whole
            // domain.
            using (PrincipalContext pc = GetPrincipalContext(domainDN, domainName))
            {
                // Matches on the name attribute; a duplicate name makes FindByIdentity throw
                // MultipleMatchesException.
                using (GroupPrincipal group = GroupPrincipal.FindByIdentity(pc, System.DirectoryServices.AccountManagement.IdentityType.Name, groupName))
                {
                    if (group == null)
                    {
                        logger.Error("Invalid group name: " + groupName);
                        return null;
                    }

                    return group.DistinguishedName;
                }
            }
        }

        /// <summary>
        /// Extracts DistinguishedName, given an LDAP path.
        /// </summary>
        /// <param name="ldapPath"></param>
        /// <returns></returns>
        public string GetDistinguishedName(string ldapPath, string domainDN)
        {
            logger.Trace("Starting GetDistinguishedName.");

            // Removing LDAP://
            string domaininfo = ldapPath;
            if (domaininfo.ToUpper().StartsWith("LDAP://"))
            {
                domaininfo = domaininfo.Remove(0, 7);
            }

            int j = domaininfo.IndexOf('/');
            if (j < 0)
            {
                // Reached, when LDAP Path is defined as DC=DOMAIN,DC=ORG. In this case, we just return the domainDN.
                return domainDN;
            }

            // Everything after the first slash is kept, including any further slashes.
            return domaininfo.Substring(j + 1);
        }

        /// <summary>
        /// Return root directory entry used to build a search.
        /// </summary>
        /// <param name="distinguishedName"></param>
        /// <param name="domainName"></param>
        /// <returns>DirectoryEntry</returns>
        public DirectoryEntry GetSearchRoot(string distinguishedName, string domainName)
        {
            logger.Trace("Starting GetSearchRoot.");

            DirectoryEntry de;
            // Server-less path, so ADSI finds the server from the DN.
            string adsPath = string.Format("LDAP://{0}", distinguishedName);

            // Return result: if AD username is not configured, then just specify AD path, otherwise we need to create AD system account.
            if (string.IsNullOrEmpty(Configuration.Instance.GetServiceConfiguration().ADUser))
            {
                de = new DirectoryEntry(adsPath);
            }
            else
            {
                // ReadonlyServer allows a read-only DC. The path names no server, so ServerBind is
                // not set.
                de = new DirectoryEntry(adsPath, Configuration.Instance.GetServiceConfiguration().ADUser, Configuration.Instance.GetServiceConfiguration().ADPassword, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
            }

            logger.Debug(string.Format("adsPath {0}.", adsPath));

            return de;
        }

        /// <summary>
        /// Builds a domain context rooted at distinguishedName; the caller owns and must dispose
        /// it.
        /// </summary>
        public PrincipalContext GetPrincipalContext(string distinguishedName, string domainName)
        {
            logger.Trace("Starting GetPrincipalContext.");
            logger.Debug(string.Format("distinguishedName {0}.", distinguishedName));
            logger.Debug(string.Format("domainName {0}.", domainName));
            // Logs the configured user name at Debug level.
            logger.Debug(string.Format("Configuration.Instance.GetServiceConfiguration().ADUser {0}.", Configuration.Instance.GetServiceConfiguration().ADUser));

            PrincipalContext pc;
            
            if (string.IsNullOrEmpty(Configuration.Instance.GetServiceConfiguration().ADUser))
            {
                // Without a configured user the server is located automatically and the process
                // identity is used.
                pc = new PrincipalContext(ContextType.Domain, null, distinguishedName, ContextOptions.Negotiate);                
            }
            else
            {
                // Signing and Sealing protect the Negotiate session; the domain name is given here
                // because explicit credentials need a target.
                pc = new PrincipalContext(ContextType.Domain, domainName, distinguishedName, 
                    ContextOptions.Negotiate | ContextOptions.Signing | ContextOptions.Sealing | ContextOptions.ServerBind,
                    Configuration.Instance.GetServiceConfiguration().ADUser, Configuration.Instance.GetServiceConfiguration().ADPassword);
            }

            logger.Trace("Finishing GetPrincipalContext.");

            return pc;
        }

        /// <summary>
        /// Builds ldap filter which only includes users part of a defined groups.
        /// </summary>
        /// <param name="groupDistinguishedName">Distinguished name of group.</param>
        /// <returns>string</returns>
        public string GetGroupMemberFilter(string groupDistinguishedName)
        {
            // Only return user objects. The DN is escaped as a filter value (RFC 4515), so that
            // parentheses, asterisks and backslashes in it match as themselves.
            string value = groupDistinguishedName.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
            return "(&(objectCategory=person)(objectClass=user)(memberof:1.2.840.113556.1.4.1941:=" + value + "))";
        }

        /// <summary>
        /// Return all users.
        /// </summary>
        /// <returns></returns>
        public string GetAllUsersFilter()
        {
            // Only return user objects.
            return "(&(objectCategory=person)(objectClass=user))";
        }

        /// <summary>
        /// The factory decides the record shape and may return null.
        /// </summary>
        protected jalroTix.Model.SyncObject CreateSyncObject(ezUser person)
        {
            return _syncobjectFactory.CreateSyncObject(person);
        }

        /// <summary>
        /// Tries an SSL bind first and then a plain one; only SSL success returns true.
        /// </summary>
        protected bool AttemptUserIteratorBind()
        {
            try
            {
                if (TryWithSslBind())
                {
                    logger.Info("SSL Bind succeeded.");
                    return true;
                }

                logger.Error("Error: SSL Bind");
            }
            catch (Exception e1)
            {
                logger.Error(e1, "Error: SSL Bind");
            }

            try
            {
                if (TryWithoutSslBind())
                {
                    logger.Info("Standard Bind succeeded");
                    // A plain-bind success still returns false, so an unencrypted-only server
                    // reports as unreachable.
                    return false;
                }

                logger.Error("Error: Bind - probably AD server not reachable");
            }
            catch (Exception e2)
            {
                logger.Error(e2, "Error: Bind - probably AD server not reachable");
            }

            // Runs only when both binds fail, to log what the local DC advertises.
            LogDomainControllerDiagnostics();

            return false;
        }

        private void LogDomainControllerDiagnostics()
        {
            logger.Debug("Binding anonymously to the root directory tree.");

            try
            {
                // Anonymous RootDSE reads usually work even without credentials, so this shows
                // domain membership.
                using (DirectoryEntry rootDSE = new DirectoryEntry(@"LDAP://RootDSE", "", "", AuthenticationTypes.Anonymous))
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append(String.Format("Default naming context: {0}. ", rootDSE.Properties["defaultNamingContext"].Value));
                    sb.Append(String.Format("Server name: {0}. ", rootDSE.Properties["serverName"].Value));
                    sb.Append(String.Format("DNS host name: {0}. ", rootDSE.Properties["dnsHostName"].Value));

                    sb.Append(String.Format("Naming contexts: "));
                    foreach (string s in rootDSE.Properties["namingContexts"])
                    {
                        sb.Append(String.Format("{0}, ", s));
                    }

                    sb.Append(String.Format("Additional properties: "));
                    foreach (string s in rootDSE.Properties.PropertyNames)
                    {
                        sb.Append(String.Format("{0}, ", s));
                    }

                    logger.Debug(sb);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Binding anonymously to the RootDSE failed. This machine is not joined to a domain or the domain controller cannot be reached.");
            }
        }
    }
}
