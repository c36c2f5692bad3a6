using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace jalroTix
{
    /// <summary>
    /// Active Directory resource iterator.
    /// Use this object to retrieve resource users from AD groups.
    /// </summary>
    public class ADGroupUserIterator : BaseUserIterator
    {
        /// <summary>
        /// NLog logger
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the server or domain name to the PrincipalContext in TryGroupBind.
        /// </summary>
        private string _name;
        private string _path;
        /// <summary>
        /// Resolved by name to a DN; each direct or nested member that is a user is then read.
        /// </summary>
        private string _groupName;

        /// <summary>
        /// Construct an Active Directory resource iterator
        ///
        /// When iterating on a ADGroupResourceIterator, this is what happens:
        /// _groupname group name is retrieved from AD => returns a group
        /// foreach (ADResource resource in ADResourceIterator(_groupResource)
        /// this triggers the ADResourceIterator's GetResourcesEnum to make SearchResultCollection of user resources
        /// </summary>
        /// <param name="resourceFactory"></param>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="groupName"></param>
        public ADGroupUserIterator(SyncObjectFactory resourceFactory, string name, string path, string groupName) : base(resourceFactory)
        {
            _name = name;
            _path = path;
            _groupName = groupName;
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
        /// Test's group accessibility.
        /// </summary>
        /// <returns></returns>
        public override bool IsDirectoryEntryAccessible()
        {
            try
            {
                // Same resolution order as GetDirectoryUsersEnum, so a throw here predicts that
                // enumeration would fail.
                string domainName = GetDomainName(_path);
                string domainDN = GetDomainDistinguishedName(domainName);
                string distinguishedName = GetDistinguishedName(_path, domainDN);

                // Built only to test construction, then disposed.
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
        /// Get all users from the AD container.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<jalroTix.Model.SyncObject> GetDirectoryUsersEnum()
        {
            // Runs only once enumeration starts, because this method is an iterator.
            string domainName = GetDomainName(_path);
            string domainDN = GetDomainDistinguishedName(domainName);
            string distinguishedName = GetDistinguishedName(_path, domainDN);

            DirectoryEntry SearchRoot = GetSearchRoot(distinguishedName, domainName);
            PrincipalContext context = GetPrincipalContext(distinguishedName, domainName);

            // Null when the group is not found; the sequence is then empty.
            string groupDN = GetGroupDistinguishedName(_groupName, domainName, domainDN);
            if (!string.IsNullOrEmpty(groupDN))
            {
                using (SearchRoot)
                using (context)
                {
                    using (DirectorySearcher Searcher = new DirectorySearcher(SearchRoot))
                    {
                        Searcher.PropertiesToLoad.Add("objectguid"); // Only load necessary properties for performance.
                        // Uses the transitive memberof matching rule, so members of nested groups
                        // are included too.
                        Searcher.Filter = GetGroupMemberFilter(groupDN);
                        // Paging lets more users come back than the server's per-query limit.
                        Searcher.PageSize = 500;
                        Searcher.SizeLimit = 0; // Return all results

                        using (SearchResultCollection results = Searcher.FindAll())
                        {
                            foreach (SearchResult adsiResult in results)
                            {
                                // A hit without objectguid throws and stops the enumeration.
                                byte[] objectGuid = (byte[])adsiResult.Properties["objectguid"][0];
                                string guidString = new Guid(objectGuid).ToString();

                                var person = ezUser.FindByIdentity(context, IdentityType.Guid, guidString);
                                // A null Enabled value is treated as disabled.
                                if (person != null && person.Enabled != null && (bool)person.Enabled)
                                {
                                    var newResource = CreateSyncObject(person);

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
                                    // Covers disabled accounts as well as users not found.
                                    logger.Warn(string.Format("Did not find user by GUID! AdGUID: [{0}]", guidString));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SearchRoot.Dispose();
                context.Dispose();
            }
        }

        /// <summary>
        /// Return a string version of this object.
        /// </summary>
        /// <returns>String version of GROUP_FILTER object.</returns>
        public override string ToString()
        {
            return String.Format("ADGroupUserIterator: name: [{0}], path: [{1}], groupName: [{2}]", _name, _path, _groupName);
        }

        protected override bool TryWithSslBind()
        {
            // With SecureSocketLayer the context connects over LDAPS; if that cannot be set up,
            // the constructor or the lookup throws.
            return TryGroupBind(ContextOptions.Negotiate | ContextOptions.SecureSocketLayer);
        }

        protected override bool TryWithoutSslBind()
        {
            return TryGroupBind(ContextOptions.Negotiate);
        }

        private bool TryGroupBind(ContextOptions options)
        {
            using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, _name, _path, options))
            {
                // Returns true only when the group resolves, so a wrong group name reads as an
                // unreachable server.
                return GroupPrincipal.FindByIdentity(pc, _groupName) != null;
            }
        }
    }
}
