// Stand-in for the Active Directory domain controller behind System.DirectoryServices* on
// non-Windows builds: an in-memory directory read from an LDIF file, shared by the three
// stand-in namespaces. The file is AD_STANDIN_LDIF, else directory.ldif in the program's base
// directory; it is read again when the path or the file's last-write time or size changes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    /// <summary>One directory object: its DN and its attributes (names case-insensitive).</summary>
    internal sealed class LdifEntry
    {
        private static readonly object[] None = new object[0];

        internal LdifEntry(LdifDirectory owner, string dn)
        {
            Owner = owner;
            Dn = dn;
            Key = LdifDirectory.NormalizeDn(dn);
        }

        internal LdifDirectory Owner { get; }
        internal string Dn { get; }
        internal string Key { get; }
        internal Dictionary<string, List<object>> Attributes { get; } =
            new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        internal IList<object> Get(string name) =>
            Attributes.TryGetValue(name, out List<object> values) ? (IList<object>)values : None;

        internal string First(string name) => Get(name).Select(v => Convert.ToString(v)).FirstOrDefault();

        internal bool HasClass(string name) =>
            Get("objectClass").Any(v => string.Equals(v as string, name, StringComparison.OrdinalIgnoreCase));

        internal Guid? Guid => Get("objectGUID").FirstOrDefault() is byte[] b && b.Length == 16 ? new Guid(b) : (Guid?)null;

        internal void Add(string name, object value)
        {
            if (!Attributes.TryGetValue(name, out List<object> values))
            {
                Attributes[name] = values = new List<object>();
            }
            values.Add(value);
        }

        internal static object Copy(object value) => value is byte[] b ? b.Clone() : value;
    }

    internal sealed class LdifDirectory
    {
        private static readonly object Gate = new object();
        private static LdifDirectory cached;
        private static string cachedStamp;
        private readonly Dictionary<string, LdifEntry> byKey = new Dictionary<string, LdifEntry>();

        internal List<LdifEntry> Entries { get; } = new List<LdifEntry>();
        internal string RootDn { get; private set; }
        internal string DnsName { get; private set; }
        /// <summary>
        /// The domain controller's host name is always dc1 under the domain's DNS name here. A real
        /// domain reports the actual machine name of the controller that answers.
        /// </summary>
        internal string HostName => "dc1." + DnsName;

        /// <summary>The directory as the file now reads; COMException (server not operational) without a file.</summary>
        internal static LdifDirectory Current
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("AD_STANDIN_LDIF");
                path = Path.GetFullPath(string.IsNullOrEmpty(path)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directory.ldif") : path);
                FileInfo info = new FileInfo(path);
                if (!info.Exists)
                {
                    throw ServerDown("no directory data (LDIF file " + path + " not found)");
                }
                string stamp = path + "|" + info.LastWriteTimeUtc.Ticks + "|" + info.Length;
                lock (Gate)
                {
                    if (cachedStamp != stamp)
                    {
                        cached = Load(path);
                        cachedStamp = stamp;
                    }
                    return cached;
                }
            }
        }

        internal static COMException ServerDown(string detail) =>
            new COMException("The server is not operational: " + detail, unchecked((int)0x8007203A));

        internal static COMException NoSuchObject(string dn) =>
            new COMException("There is no such object on the server: " + dn, unchecked((int)0x80072030));

        internal LdifEntry Find(string dn) => dn != null && byKey.TryGetValue(NormalizeDn(dn), out LdifEntry e) ? e : null;

        /// <summary>Null/empty, or a name this domain answers to: its DNS name, its DC's host name, the local host.</summary>
        internal bool IsKnownServer(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                return true;
            }
            return new[] { DnsName, HostName, "localhost", "127.0.0.1" }.Contains(server, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Entries at or below baseDn, in file order, that pass the filter (all if null).</summary>
        internal List<LdifEntry> Search(string baseDn, LdapFilter filter, int sizeLimit)
        {
            string baseKey = NormalizeDn(baseDn);
            IEnumerable<LdifEntry> hits = Entries.Where(e =>
                (e.Key == baseKey || e.Key.EndsWith("," + baseKey, StringComparison.Ordinal)) && (filter == null || filter.Matches(e)));
            return (sizeLimit > 0 ? hits.Take(sizeLimit) : hits).ToList();
        }

        /// <summary>Splits "[LDAP://][server/]DN", "LDAP://server" or "LDAP://RootDSE" into server and DN (null: none / root).</summary>
        internal static void ParsePath(string path, out string server, out string dn)
        {
            string rest = (path ?? string.Empty).Trim();
            server = null;
            if (rest.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                rest = rest.Substring(7);
            }
            int slash = rest.IndexOf('/');
            if (slash >= 0 && rest.IndexOf('=', 0, slash) < 0)
            {
                server = rest.Substring(0, slash);
                rest = rest.Substring(slash + 1);
            }
            else if (rest.Length > 0 && rest.IndexOf('=') < 0 && !rest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                server = rest;
                rest = string.Empty;
            }
            dn = rest.Length == 0 ? null : rest;
        }

        /// <summary>Comparison key of a DN: RDNs trimmed around ',' and '=', upper-cased.</summary>
        internal static string NormalizeDn(string dn) => string.Join(",", SplitDn(dn).Select(rdn =>
        {
            int eq = rdn.IndexOf('=');
            return eq < 0 ? rdn : rdn.Substring(0, eq).Trim() + "=" + rdn.Substring(eq + 1).Trim();
        })).ToUpperInvariant();

        internal static List<string> SplitDn(string dn)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            dn = dn ?? string.Empty;
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == ',')
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(dn[i]);
                if (dn[i] == '\\' && i + 1 < dn.Length)
                {
                    current.Append(dn[++i]);
                }
            }
            if (dn.Length > 0)
            {
                parts.Add(current.ToString().Trim());
            }
            return parts;
        }

        private static LdifDirectory Load(string path)
        {
            LdifDirectory dir = new LdifDirectory();
            LdifEntry entry = null;
            // Unfold continuation lines (a newline and one space), then drop comment lines.
            string unfolded = Regex.Replace(File.ReadAllText(path).Replace("\r\n", "\n"), "\n ", string.Empty);
            foreach (string line in unfolded.Split('\n').Where(l => !l.StartsWith("#")))
            {
                Func<string, FormatException> error = m => new FormatException(path + ": " + m + ": " + line);
                if (line.Trim().Length == 0)
                {
                    entry = null;
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw error("expected 'attribute: value'");
                }
                string name = line.Substring(0, colon).Split(';')[0].Trim();
                string raw = line.Substring(colon + 1);
                byte[] bytes = raw.StartsWith(":") ? Convert.FromBase64String(raw.Substring(1).Trim()) : null;
                string text = bytes != null ? Encoding.UTF8.GetString(bytes) : raw.TrimStart(' ');
                if (entry == null && name.Equals("version", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (entry == null)
                {
                    if (!name.Equals("dn", StringComparison.OrdinalIgnoreCase))
                    {
                        throw error("an entry must start with 'dn:'");
                    }
                    entry = new LdifEntry(dir, text.Trim());
                    if (dir.byKey.ContainsKey(entry.Key))
                    {
                        throw error("duplicate entry " + entry.Dn);
                    }
                    dir.byKey[entry.Key] = entry;
                    dir.Entries.Add(entry);
                    entry.Add("distinguishedName", entry.Dn);
                }
                else if (name.Equals("objectGUID", StringComparison.OrdinalIgnoreCase))
                {
                    if (bytes == null && !System.Guid.TryParse(text, out Guid guid))
                    {
                        throw error("bad objectGUID '" + text + "'");
                    }
                    entry.Add(name, bytes ?? System.Guid.Parse(text).ToByteArray());
                }
                else if (name.Equals("userAccountControl", StringComparison.OrdinalIgnoreCase) && int.TryParse(text, out int flags))
                {
                    entry.Add(name, flags);
                }
                else if (!name.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
                {
                    // Every other attribute is stored as a string, and a base64 value is decoded
                    // to UTF-8 text. Active Directory itself returns binary attributes such as
                    // objectSid as byte arrays and integer-syntax attributes as numbers.
                    entry.Add(name, text);
                }
            }
            dir.Finish(path);
            return dir;
        }

        /// <summary>Finds the domain root (the shortest all-DC= DN) and makes member / memberOf agree.</summary>
        private void Finish(string path)
        {
            Func<string, bool> isDc = r => r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase);
            List<string> root = Entries.Select(e => SplitDn(e.Dn)).Where(r => r.Count > 0 && r.All(isDc))
                .OrderBy(r => r.Count).FirstOrDefault()
                ?? Entries.Select(e => SplitDn(e.Dn)).Select(r => r.Skip(r.FindLastIndex(x => !isDc(x)) + 1).ToList()).FirstOrDefault();
            if (root == null || root.Count == 0)
            {
                throw new FormatException(path + ": no DC= domain root found");
            }
            RootDn = string.Join(",", root);
            DnsName = string.Join(".", root.Select(r => r.Substring(3).Trim())).ToLowerInvariant();
            foreach (LdifEntry entry in Entries)
            {
                foreach (string member in entry.Get("member").Cast<string>().ToList())
                {
                    Link(Find(member), "memberOf", entry.Dn);
                }
                // A memberOf line in the file also adds the entry to that group's member list. In
                // Active Directory, memberOf is a back-link computed from member and cannot be
                // written directly.
                foreach (string group in entry.Get("memberOf").Cast<string>().ToList())
                {
                    Link(Find(group), "member", entry.Dn);
                }
            }
        }

        private static void Link(LdifEntry target, string attribute, string dn)
        {
            if (target != null && !target.Get(attribute).Any(v => NormalizeDn((string)v) == NormalizeDn(dn)))
            {
                target.Add(attribute, dn);
            }
        }
    }
}
