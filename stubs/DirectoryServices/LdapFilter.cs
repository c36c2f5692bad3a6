// Stand-in for the search-filter evaluation of an Active Directory domain controller, used by
// the System.DirectoryServices stand-in on non-Windows builds: parses RFC 4515 filters and
// tests them against LDIF entries, with AD's in-chain (1.2.840.113556.1.4.1941) and bitwise
// AND / OR (.803 / .804) matching rules. Matching is case-insensitive; DN values by DN.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    internal sealed class LdapFilter
    {
        private static readonly HashSet<string> DnAttributes = new HashSet<string>(
            new[] { "distinguishedName", "member", "memberOf", "objectCategory", "manager" }, StringComparer.OrdinalIgnoreCase);

        // '&', '|', '!'; '=' equality (also '~'); '>' / '<' ordering; '*' presence; 's' substring; 'x' extensible.
        private char op;
        private readonly List<LdapFilter> children = new List<LdapFilter>();
        private string attribute;
        private string value;
        private byte[] valueBytes;
        private string rule;
        private Regex pattern;

        /// <summary>Parses a filter (outer parentheses optional); throws ArgumentException if it is invalid.</summary>
        internal static LdapFilter Parse(string text)
        {
            text = string.IsNullOrWhiteSpace(text) ? "(objectClass=*)" : text.Trim();
            string whole = text[0] == '(' ? text : "(" + text + ")";
            try
            {
                int pos = 0;
                LdapFilter filter = ParseFilter(whole, ref pos);
                return pos == whole.Length ? filter : throw new FormatException();
            }
            catch (FormatException)
            {
                throw new ArgumentException("The " + text + " search filter is invalid.");
            }
        }

        private static LdapFilter ParseFilter(string s, ref int pos)
        {
            Expect(s, ref pos, '(');
            LdapFilter filter = new LdapFilter { op = Skip(s, ref pos) ? s[pos] : ')' };
            if ("&|!".IndexOf(filter.op) >= 0)
            {
                for (pos++; Skip(s, ref pos) && s[pos] == '(';)
                {
                    filter.children.Add(ParseFilter(s, ref pos));
                }
                if (filter.op == '!' && filter.children.Count != 1)
                {
                    throw new FormatException();
                }
            }
            else
            {
                int end = s.IndexOf(')', pos);
                filter.ParseItem(end < 0 ? throw new FormatException() : s.Substring(pos, end - pos));
                pos = end;
            }
            Expect(s, ref pos, ')');
            return filter;
        }

        private static bool Skip(string s, ref int pos)
        {
            while (pos < s.Length && s[pos] == ' ')
            {
                pos++;
            }
            return pos < s.Length;
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (!Skip(s, ref pos) || s[pos++] != c)
            {
                throw new FormatException();
            }
        }

        private void ParseItem(string item)
        {
            int eq = item.IndexOf('=');
            string left = eq > 0 ? item.Substring(0, eq) : throw new FormatException();
            string raw = item.Substring(eq + 1);
            op = "~><:".IndexOf(left[left.Length - 1]) >= 0 ? left[left.Length - 1] : '=';
            if (op != '=')
            {
                left = left.Substring(0, left.Length - 1);
            }
            if (op == ':')
            {
                string[] parts = left.Split(':');
                left = parts[0];
                // The dn flag of an extensible match is dropped, so "(ou:dn:=Sales)" tests only
                // the entry's own ou values, whereas RFC 4515 also lets it match the attribute
                // values inside the entry's DN.
                rule = parts.Skip(1).LastOrDefault(p => !p.Equals("dn", StringComparison.OrdinalIgnoreCase));
                op = 'x';
            }
            attribute = left.Trim().Length > 0 ? left.Trim() : throw new FormatException();
            if (op == '=' && raw == "*")
            {
                op = '*';
            }
            else if (op == '=' && raw.Contains("*"))
            {
                op = 's';
                string regex = string.Join(".*", raw.Split('*').Select(p => Regex.Escape(Encoding.UTF8.GetString(Unescape(p)))));
                pattern = new Regex("^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            }
            else
            {
                valueBytes = Unescape(raw);
                value = Encoding.UTF8.GetString(valueBytes);
            }
        }

        private static byte[] Unescape(string raw)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < raw.Length; i++)
            {
                if (raw[i] != '\\')
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(raw[i].ToString()));
                }
                else if (i + 2 < raw.Length && byte.TryParse(raw.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
                {
                    bytes.Add(b);
                    i += 2;
                }
                else
                {
                    throw new FormatException();
                }
            }
            return bytes.ToArray();
        }

        internal bool Matches(LdifEntry entry)
        {
            IList<object> values = attribute == null ? null : entry.Get(attribute);
            switch (op)
            {
                case '&':
                    return children.All(c => c.Matches(entry));
                case '|':
                    return children.Any(c => c.Matches(entry));
                case '!':
                    return !children[0].Matches(entry);
                case '*':
                    return values.Count > 0 || attribute.Equals("objectClass", StringComparison.OrdinalIgnoreCase);
                case 's':
                    return values.Any(v => !(v is byte[]) && pattern.IsMatch(Text(v)));
                case '>':
                case '<':
                    return values.Any(v => Compare(Text(v)) * (op == '>' ? 1 : -1) >= 0);
                case 'x':
                    return rule == "1.2.840.113556.1.4.1941" ? InChain(entry)
                        : rule == "1.2.840.113556.1.4.803" || rule == "1.2.840.113556.1.4.804" ? values.Any(Bits)
                        : rule == null && values.Any(Equal);
                default:
                    return values.Any(Equal);
            }
        }

        private static string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

        private static long? Number(string s) =>
            long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) ? n : (long?)null;

        private bool Equal(object v)
        {
            if (v is byte[] bytes)
            {
                return bytes.SequenceEqual(valueBytes) || (Guid.TryParse(value, out Guid g) && g.ToByteArray().SequenceEqual(bytes));
            }
            string s = Text(v);
            if (attribute.Equals("objectCategory", StringComparison.OrdinalIgnoreCase) && !value.Contains("="))
            {
                // A class name stands for its category: "person" (and "user") match CN=Person,CN=Schema,...
                string first = LdifDirectory.SplitDn(s).FirstOrDefault() ?? string.Empty;
                string wanted = value.Equals("user", StringComparison.OrdinalIgnoreCase) ? "person" : value;
                return string.Equals(first.Substring(first.IndexOf('=') + 1).Trim(), wanted, StringComparison.OrdinalIgnoreCase);
            }
            return DnAttributes.Contains(attribute)
                ? LdifDirectory.NormalizeDn(s) == LdifDirectory.NormalizeDn(value)
                : string.Equals(s, value, StringComparison.OrdinalIgnoreCase);
        }

        private int Compare(string s) => Number(s) is long a && Number(value) is long b
            ? a.CompareTo(b) : string.Compare(s, value, StringComparison.OrdinalIgnoreCase);

        private bool Bits(object v)
        {
            long? n = Number(Text(v)), mask = Number(value);
            return n != null && mask != null && (rule.EndsWith("803") ? (n & mask) == mask : (n & mask) != 0);
        }

        /// <summary>LDAP_MATCHING_RULE_IN_CHAIN: follows the DN-valued attribute through the directory.</summary>
        private bool InChain(LdifEntry entry)
        {
            string target = LdifDirectory.NormalizeDn(value);
            HashSet<string> seen = new HashSet<string>();
            Queue<string> queue = new Queue<string>(entry.Get(attribute).OfType<string>());
            while (queue.Count > 0)
            {
                string dn = queue.Dequeue();
                string key = LdifDirectory.NormalizeDn(dn);
                if (key == target)
                {
                    return true;
                }
                LdifEntry next = seen.Add(key) ? entry.Owner.Find(dn) : null;
                foreach (string further in next?.Get(attribute).OfType<string>() ?? Enumerable.Empty<string>())
                {
                    queue.Enqueue(further);
                }
            }
            return false;
        }
    }
}
