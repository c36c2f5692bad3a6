using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace jalroTix
{
    /// <summary>
    /// Reads every user matched by an LDAP filter under a configured path, falling back to all
    /// person users when the filter is empty, and yields only enabled accounts that pass
    /// IsDalrotiaValid.
    /// </summary>
    public class ADFilterUserIterator : BaseUserIterator
    {
        /// <summary>
        /// Logger class.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to ToString for logging only; paths and contexts are built from _path.
        /// </summary>
        private string _domainName;
        private string _path;
        /// <summary>
        /// May be null or empty; GetDirectoryUsersEnum then uses GetAllUsersFilter, but TryLdapBind
        /// uses it as it stands.
        /// </summary>
        private string _qry;

        /// <summary>
        /// Construct an active directory user reader for an entire domain. This object will iterate through all resources.
        /// </summary>
        /// <param name="resourceFactory"></param>
        /// <param name="domainName"></param>
        /// <param name="path"></param>
        /// <param name="qry"></param>
        public ADFilterUserIterator(SyncObjectFactory syncobjectFactory, string domainName, string path, string qry) : base(syncobjectFactory)
        {
            _domainName = domainName;
            _path = path;
            _qry = qry;
        }

        /// <summary>
        /// Test's domain accessibility.
        /// </summary>
        /// <returns></returns>
        public override bool IsADServerReachable()
        {
            return AttemptUserIteratorBind();
        }

        /// <summary>
        /// Test's filter access.
        /// </summary>
        /// <returns></returns>
        public override bool IsDirectoryEntryAccessible()
        {
            try
            {
                // The domain name, its DN and the container DN are resolved in the same order as
                // in GetDirectoryUsersEnum, so a failure here predicts a failure there.
                string domainName = GetDomainName(_path);
                string domainDN = GetDomainDistinguishedName(domainName);
                string distinguishedName = GetDistinguishedName(_path, domainDN);

                // Both objects are built only to see whether construction throws, then disposed.
                GetSearchRoot(distinguishedName, domainName).Dispose();
                GetPrincipalContext(distinguishedName, domainName).Dispose();
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Error accessing directory entry: {0}, hence skipping it. Error Message: {1}", _path, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieve all users from the specified container.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<jalroTix.Model.SyncObject> GetDirectoryUsersEnum()
        {
            // This is an iterator, so none of this body runs until the caller starts enumerating,
            // and lookup errors surface then rather than at the call.
            logger.Trace("Starting GetDirectoryUsersEnum.");

            // Retrieve defaults.
            string domainName = GetDomainName(_path);
            string domainDN = GetDomainDistinguishedName(domainName);
            string distinguishedName = GetDistinguishedName(_path, domainDN);

            // Build a basic ADSI search using the specified ldap filter.
            DirectoryEntry SearchRoot = GetSearchRoot(distinguishedName, domainName);
            PrincipalContext context = GetPrincipalContext(distinguishedName, domainName);

            // Disposal happens when enumeration ends or the caller disposes the enumerator,
            // because of the yield inside.
            using (SearchRoot)
            using (context)
            {
                using (DirectorySearcher Searcher = new DirectorySearcher(SearchRoot))
                {
                    // Only the GUID is read from the search; everything else comes from the
                    // FindByIdentity lookup on each hit.
                    Searcher.PropertiesToLoad.Add("objectguid"); // Only load necessary properties for performance.
                    Searcher.Filter = string.IsNullOrEmpty(_qry) ? GetAllUsersFilter() : _qry;
                    // Paging at 500 lets the server return more than its per-query size limit;
                    // without PageSize the results would be capped.
                    Searcher.PageSize = 500;
                    Searcher.SizeLimit = 0; // Return all results

                    using (SearchResultCollection results = Searcher.FindAll())
                    {
                        foreach (SearchResult adsiResult in results)
                        {
                            // Assumes every hit carries objectguid; a hit without it throws here
                            // and ends the whole enumeration.
                            byte[] objectGuid = (byte[])adsiResult.Properties["objectguid"][0];
                            string guidString = new Guid(objectGuid).ToString();

                            // One lookup per result, so a result set of 10,000 entries costs
                            // 10,000 extra directory round trips.
                            var person = ezUser.FindByIdentity(context, IdentityType.Guid, guidString);
                            // Enabled is nullable; a null value is treated as disabled and is
                            // logged as not found.
                            if (person != null && person.Enabled != null && (bool)person.Enabled)
                            {
                                var newResource = CreateSyncObject(person);

                                // A null from the factory falls to the else branch below.
                                if (newResource != null && newResource.IsDalrotiaValid())
                                {
                                    yield return newResource;
                                }
                                else
                                {
                                    logger.Warn(string.Format("Not a valid dalrotia resource; will not sync. AdGUID: [{0}], email: [{1}]", guidString, person.EmailAddress));
                                }
                            }
                            else
                            {
                                // Logged both when the GUID lookup finds no user and when the
                                // account is disabled.
                                logger.Warn(string.Format("Did not find user by GUID! AdGUID: [{0}]", guidString));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return a string version of this object.
        /// </summary>
        /// <returns>String version of LDAP_FILTER object.</returns>
        public override string ToString()
        {
            return string.Format("LdapFilterUserIterator: name: [{0}], container: [{1}], ldapQuery: [{2}]", _domainName, _path, _qry);
        }

        /// <summary>
        /// Attempt to perform an SSL bind against the configured path.
        /// </summary>
        /// <returns>A boolean indicating a successful bind.</returns>
        protected override bool TryWithSslBind()
        {
            // Secure plus Encryption asks ADSI for an SSL-protected bind as the current process
            // identity.
            return TryLdapBind(AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
        }

        /// <summary>
        /// Attempt to perform a standard bind against the configured path.
        /// </summary>
        /// <returns>A boolean indicating a successful bind.</returns>
        protected override bool TryWithoutSslBind()
        {
            return TryLdapBind(AuthenticationTypes.Secure);
        }

        /// <summary>
        /// Success requires the filter to match at least one entry, so a reachable server with no
        /// matches counts as a failed bind.
        /// </summary>
        private bool TryLdapBind(AuthenticationTypes options)
        {
            try
            {
                using (DirectoryEntry de = new DirectoryEntry(string.Format(@"LDAP://{0}", _path), null, null, options))
                {
                    using (DirectorySearcher ds = new DirectorySearcher(de))
                    {
                        ds.Filter = _qry;
                        // Five results are enough to prove the bind and the filter work, and they
                        // keep the probe cheap.
                        ds.SizeLimit = 5;
                        using (SearchResultCollection results = ds.FindAll())
                        {
                            return results.Count > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to establish connection to directory.");
            }

            return false;
        }
    }
}
