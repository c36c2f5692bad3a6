// Stand-in for System.DirectoryServices (Active Directory over LDAP) on non-Windows builds:
// DirectoryEntry, DirectorySearcher and their collections, served from the LDIF directory
// (LdifDirectory.cs). Binding is lazy like ADSI's: a server other than the domain's or a DN the
// directory does not hold throws COMException on first property access or search.
// Credentials and authentication types are accepted, not checked.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.DirectoryServices
{
    /// <summary>
    /// Answers binds and searches from the in-memory LDIF directory in LdifDirectory.Current
    /// instead of a domain controller, so Bind and FindAll read only that data and send nothing
    /// over the network.
    /// </summary>
    [Flags]
    public enum AuthenticationTypes
    {
        None = 0,
        Secure = 1,
        Encryption = 2,
        SecureSocketsLayer = 2,
        ReadonlyServer = 4,
        Anonymous = 16,
        ServerBind = 512,
    }

    /// <summary>An ADSI path: "LDAP://RootDSE", "LDAP://[server/]DN", "server/DN" or a bare DN.</summary>
    public class DirectoryEntry : IDisposable
    {
        private readonly string path;
        private PropertyCollection properties;
        private bool disposed;

        public DirectoryEntry(string path)
            : this(path, null, null, AuthenticationTypes.Secure)
        {
        }

        /// <summary>
        /// The username, password and authenticationType are dropped here, whereas the real
        /// DirectoryEntry keeps them in its Username, Password and AuthenticationType properties
        /// and binds with them.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            this.path = path;
        }

        /// <summary>The entry's attributes, read when first asked for.</summary>
        public PropertyCollection Properties => properties ?? (properties = new PropertyCollection(Bind()));

        internal string Server
        {
            get
            {
                LdifDirectory.ParsePath(path, out string server, out string dn);
                return server;
            }
        }

        internal LdifEntry Bind()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            LdifDirectory.ParsePath(path, out string server, out string dn);
            LdifDirectory dir = LdifDirectory.Current;
            if (!dir.IsKnownServer(server))
            {
                throw LdifDirectory.ServerDown("no domain controller answers at '" + server + "'");
            }
            if (!"RootDSE".Equals(dn, StringComparison.OrdinalIgnoreCase))
            {
                return dir.Find(dn ?? dir.RootDn) ?? throw LdifDirectory.NoSuchObject(dn);
            }
            // This RootDSE carries only defaultNamingContext, serverName, dnsHostName and
            // namingContexts, while a real domain controller's RootDSE also publishes attributes
            // such as configurationNamingContext and schemaNamingContext.
            LdifEntry rootDse = new LdifEntry(dir, string.Empty);
            string configuration = "CN=Configuration," + dir.RootDn;
            rootDse.Add("defaultNamingContext", dir.RootDn);
            rootDse.Add("serverName", "CN=" + dir.HostName.Split('.')[0].ToUpperInvariant()
                + ",CN=Servers,CN=Default-First-Site-Name,CN=Sites," + configuration);
            rootDse.Add("dnsHostName", dir.HostName);
            foreach (string context in new[] { dir.RootDn, configuration, "CN=Schema," + configuration })
            {
                rootDse.Add("namingContexts", context);
            }
            return rootDse;
        }

        public void Dispose() => disposed = true;
    }

    public class PropertyCollection
    {
        private readonly LdifEntry entry;

        internal PropertyCollection(LdifEntry entry) => this.entry = entry;

        /// <summary>The values of one attribute (name case-insensitive); empty if the entry lacks it.</summary>
        public PropertyValueCollection this[string propertyName] => new PropertyValueCollection(entry.Get(propertyName));

        public ICollection PropertyNames => entry.Attributes.Keys.ToList();
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly object[] values;

        internal PropertyValueCollection(IEnumerable<object> values) => this.values = values.Select(LdifEntry.Copy).ToArray();

        public object this[int index] => values[index];

        /// <summary>null with no value, the value itself with one, an object[] with several.</summary>
        public object Value => values.Length == 0 ? null : values.Length == 1 ? values[0] : values.Clone();

        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }

    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry searchRoot;
        private string filter;

        public DirectorySearcher(DirectoryEntry searchRoot) => this.searchRoot = searchRoot;

        /// <summary>Attributes to return; empty means all.</summary>
        public StringCollection PropertiesToLoad { get; } = new StringCollection();

        /// <summary>An RFC 4515 filter; null or empty means (objectClass=*).</summary>
        public string Filter
        {
            get => string.IsNullOrEmpty(filter) ? "(objectClass=*)" : filter;
            set => filter = value;
        }

        /// <summary>Accepted and ignored: all results come in one page.</summary>
        public int PageSize { get; set; }

        /// <summary>Most results to return; 0 means all.</summary>
        public int SizeLimit { get; set; }

        public SearchResultCollection FindAll()
        {
            LdapFilter parsed = LdapFilter.Parse(Filter);
            DirectoryEntry root = searchRoot ?? new DirectoryEntry(null);
            LdifEntry baseEntry = root.Bind();
            if (baseEntry.Dn.Length == 0)
            {
                throw new NotSupportedException("The directory stand-in cannot search below RootDSE.");
            }
            string[] wanted = PropertiesToLoad.Cast<string>().ToArray();
            string prefix = "LDAP://" + (string.IsNullOrEmpty(root.Server) ? string.Empty : root.Server + "/");
            List<SearchResult> results = new List<SearchResult>();
            foreach (LdifEntry hit in baseEntry.Owner.Search(baseEntry.Dn, parsed, SizeLimit))
            {
                Dictionary<string, object[]> properties = hit.Attributes
                    .Where(a => wanted.Length == 0 || wanted.Contains(a.Key, StringComparer.OrdinalIgnoreCase))
                    .ToDictionary(a => a.Key.ToLowerInvariant(), a => a.Value.Select(LdifEntry.Copy).ToArray(), StringComparer.OrdinalIgnoreCase);
                properties["adspath"] = new object[] { prefix + hit.Dn };
                results.Add(new SearchResult(new ResultPropertyCollection(properties)));
            }
            return new SearchResultCollection(results);
        }

        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> results;

        internal SearchResultCollection(List<SearchResult> results) => this.results = results;

        public int Count => results.Count;

        public IEnumerator GetEnumerator() => results.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        internal SearchResult(ResultPropertyCollection properties) => Properties = properties;

        /// <summary>Loaded attributes by lower-cased name (lookup case-insensitive), plus "adspath".</summary>
        public ResultPropertyCollection Properties { get; }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, object[]> properties;

        internal ResultPropertyCollection(Dictionary<string, object[]> properties) => this.properties = properties;

        public ResultPropertyValueCollection this[string name] =>
            new ResultPropertyValueCollection(properties.TryGetValue(name, out object[] values) ? values : new object[0]);
    }

    public class ResultPropertyValueCollection : IEnumerable
    {
        private readonly object[] values;

        internal ResultPropertyValueCollection(object[] values) => this.values = values;

        public object this[int index] => values[index];

        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }
}
