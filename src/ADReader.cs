using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using jalroTix.Model;

namespace jalroTix
{
    /// <summary>
    /// Enumeration of the supported filter types.
    /// <para><see cref="LDAP_QUERY"/></para>
    /// <para><see cref="GROUP_NAME"/></para>
    /// </summary>
    public enum FilterType {
        /// <summary>All Users retrieved in one LDAP search query</summary>
        LDAP_QUERY,
        /// <summary>All Users that are direct or indirect members of a group</summary>
        GROUP_NAME
    }

    

    /// <summary>
    /// Reads users from one directory source; SyncUsers uses its ToString as the key for that
    /// source's counts.
    /// </summary>
    public partial interface IADReader
    {

        string GetDomainName(string ldapPath);

        string GetGroupDistinguishedName(string groupName, string domainName, string domainDN);

        string GetDistinguishedName(string ldapPath, string domainDN);

        DirectoryEntry GetSearchRoot(string distinguishedName, string domainName);

        PrincipalContext GetPrincipalContext(string distinguishedName, string domainName);

        string GetGroupMemberFilter(string groupDistinguishedName);
    }
}
