namespace jalroTix
{
    /// <summary>
    /// One directory container to read users from, with its filter: a group name or an LDAP query,
    /// as filterType says. The configuration window lists roots by path.
    /// </summary>
    public class DSSearchRoot
    {
        public string serverName { get; set; }
        public string path { get; set; }
        public string groupName { get; set; }
        public string ldapQuery { get; set; }
        public FilterType filterType { get; set; }
    }
}
