// Stand-in for System.DirectoryServices.AccountManagement (principal lookup) on non-Windows
// builds, where Mono has no such assembly: users and groups are found in the LDIF directory
// (LdifDirectory.cs) below the context's container. Credentials are accepted, not checked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2,
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        SimpleBind = 2,
        SecureSocketLayer = 4,
        Signing = 8,
        Sealing = 16,
        ServerBind = 32,
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
        Guid = 5,
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string containerDn;
        private bool disposed;

        /// <summary>
        /// The options argument is never read in this stub; the library binds with it (Negotiate,
        /// SSL, signing, sealing).
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options)
            : this(contextType, name, container, options, null, null)
        {
        }

        /// <summary>name: empty (current domain), its DNS name or DC host; container: "[server/]DN", null for the root.</summary>
        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            // The library can open the local machine's account store with ContextType.Machine;
            // this stub throws instead.
            if (contextType == ContextType.Machine)
            {
                throw new NotSupportedException("The directory stand-in has no local machine account store.");
            }
            LdifDirectory.ParsePath(container, out string server, out containerDn);
            LdifDirectory dir = Open();
            string unknown = new[] { name, server }.FirstOrDefault(h => !dir.IsKnownServer(h));
            if (unknown != null)
            {
                throw new PrincipalServerDownException("The server could not be contacted: " + unknown);
            }
        }

        internal LdifDirectory Open()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            try
            {
                return LdifDirectory.Current;
            }
            catch (COMException e)
            {
                throw new PrincipalServerDownException("The server could not be contacted.", e);
            }
        }

        /// <summary>Entries at or below the container; PrincipalOperationException if it is not there.</summary>
        internal List<LdifEntry> Scope()
        {
            LdifDirectory dir = Open();
            string baseDn = containerDn ?? dir.RootDn;
            return dir.Find(baseDn) != null ? dir.Search(baseDn, null, 0)
                : throw new PrincipalOperationException("There is no such object on the server: " + baseDn);
        }

        public void Dispose() => disposed = true;
    }

    public abstract class Principal : IDisposable
    {
        internal Principal(PrincipalContext context) => Context = context ?? throw new ArgumentNullException(nameof(context));

        public void Dispose()
        {
        }

        internal PrincipalContext Context { get; }

        /// <summary>The directory object behind this principal; null for a new one.</summary>
        internal LdifEntry Entry { get; set; }

        /// <summary>Set for a group named by a memberOf value the directory does not hold.</summary>
        internal string UnresolvedDn { get; set; }

        public string Name => Read("name") ?? Read("cn");

        public string DistinguishedName => Read("distinguishedName");

        public Guid? Guid => Resolved()?.Guid;

        internal string Read(string attribute) => Resolved()?.First(attribute);

        private LdifEntry Resolved() =>
            UnresolvedDn == null ? Entry : throw new NoMatchingPrincipalException("No principal matches " + UnresolvedDn + ".");

        protected object[] ExtensionGet(string attribute) =>
            Resolved()?.Get(attribute).Select(LdifEntry.Copy).ToArray() ?? new object[0];

        /// <summary>
        /// Finds the one object of principalType's DirectoryObjectClass below the context's container
        /// and builds principalType through its (PrincipalContext) constructor; null if none matches.
        /// </summary>
        protected static Principal FindByIdentityWithType(PrincipalContext context, Type principalType, IdentityType identityType, string identityValue) =>
            Find(context, principalType, identityType, identityValue);

        /// <summary>identityType null matches the value as any identity type.</summary>
        internal static Principal Find(PrincipalContext context, Type principalType, IdentityType? identityType, string identityValue)
        {
            bool isGuid = System.Guid.TryParse(identityValue, out Guid guid);
            if (identityType == IdentityType.Guid && !isGuid)
            {
                throw new ArgumentException("'" + identityValue + "' is not a GUID.", nameof(identityValue));
            }
            string objectClass = null;
            for (Type t = principalType; t != null && objectClass == null; t = t.BaseType)
            {
                objectClass = t.GetCustomAttribute<DirectoryObjectClassAttribute>(false)?.ObjectClass;
            }
            ConstructorInfo constructor = typeof(Principal).IsAssignableFrom(principalType) && objectClass != null
                ? principalType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(PrincipalContext) }, null)
                : null;
            if (constructor == null)
            {
                throw new ArgumentException(principalType + " needs a DirectoryObjectClass and a (PrincipalContext) constructor.");
            }
            List<LdifEntry> hits = context.Scope()
                .Where(e => e.HasClass(objectClass) && !(objectClass == "user" && e.HasClass("computer"))
                    && Matches(e, identityType, identityValue, isGuid ? guid : (Guid?)null))
                .ToList();
            if (hits.Count > 1)
            {
                throw new MultipleMatchesException("Multiple principals match '" + identityValue + "'.");
            }
            if (hits.Count == 0)
            {
                return null;
            }
            Principal principal = (Principal)constructor.Invoke(new object[] { context });
            principal.Entry = hits[0];
            return principal;
        }

        private static bool Matches(LdifEntry entry, IdentityType? type, string value, Guid? guid)
        {
            Func<string, string, bool> same = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            switch (type)
            {
                case IdentityType.SamAccountName:
                    return same(entry.First("sAMAccountName"), value.Substring(value.IndexOf('\\') + 1));
                case IdentityType.Name:
                    return same(entry.First("name") ?? entry.First("cn"), value);
                case IdentityType.UserPrincipalName:
                    return same(entry.First("userPrincipalName"), value);
                case IdentityType.DistinguishedName:
                    return entry.Key == LdifDirectory.NormalizeDn(value);
                case IdentityType.Sid:
                    return same(entry.First("objectSid"), value);
                case IdentityType.Guid:
                    return entry.Guid == guid;
                default:
                    return (guid != null && entry.Guid == guid) || new[] { IdentityType.SamAccountName, IdentityType.Name,
                        IdentityType.UserPrincipalName, IdentityType.DistinguishedName, IdentityType.Sid }.Any(t => Matches(entry, t, value, null));
            }
        }
    }

    [DirectoryObjectClass("user")]
    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        public string EmailAddress => Read("mail");

        public string GivenName => Read("givenName");

        public string Surname => Read("sn");

        /// <summary>False when userAccountControl has ACCOUNTDISABLE (2); true when it is absent; null for a new principal.</summary>
        public bool? Enabled => Entry == null ? (bool?)null
            : !int.TryParse(Read("userAccountControl"), out int flags) || (flags & 2) == 0;

        /// <summary>
        /// Only the IdentityType overload exists for users here, while the library's UserPrincipal
        /// also has FindByIdentity(context, identityValue); this stub gives that form only on
        /// GroupPrincipal.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) =>
            (UserPrincipal)Find(context, typeof(UserPrincipal), identityType, identityValue);

        /// <summary>The user's groups anywhere in the domain, nested ones included (transitive memberOf).</summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            LdifEntry entry = Entry ?? throw new InvalidOperationException("The principal has not been saved to the directory.");
            List<Principal> groups = new List<Principal>();
            HashSet<string> seen = new HashSet<string>();
            Queue<string> queue = new Queue<string>(entry.Get("memberOf").OfType<string>());
            while (queue.Count > 0)
            {
                string dn = queue.Dequeue();
                if (!seen.Add(LdifDirectory.NormalizeDn(dn)))
                {
                    continue;
                }
                LdifEntry group = entry.Owner.Find(dn);
                if (group == null)
                {
                    groups.Add(new GroupPrincipal(Context) { UnresolvedDn = dn });
                }
                else if (group.HasClass("group"))
                {
                    groups.Add(new GroupPrincipal(Context) { Entry = group });
                    group.Get("memberOf").OfType<string>().ToList().ForEach(queue.Enqueue);
                }
            }
            return new PrincipalSearchResult<Principal>(groups);
        }
    }

    [DirectoryObjectClass("group")]
    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) =>
            (GroupPrincipal)Find(context, typeof(GroupPrincipal), identityType, identityValue);

        /// <summary>Matches the value as any identity type: sAMAccountName, name, UPN, SID, GUID or DN.</summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) =>
            (GroupPrincipal)Find(context, typeof(GroupPrincipal), null, identityValue);
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items) => this.items = items;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DirectoryRdnPrefixAttribute : Attribute
    {
        public DirectoryRdnPrefixAttribute(string rdnPrefix) => RdnPrefix = rdnPrefix;

        internal string RdnPrefix { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DirectoryObjectClassAttribute : Attribute
    {
        public DirectoryObjectClassAttribute(string objectClass) => ObjectClass = objectClass;

        internal string ObjectClass { get; }
    }

    public class PrincipalException : SystemException
    {
        public PrincipalException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    public class NoMatchingPrincipalException : PrincipalException
    {
        public NoMatchingPrincipalException(string message)
            : base(message)
        {
        }
    }

    public class MultipleMatchesException : PrincipalException
    {
        public MultipleMatchesException(string message)
            : base(message)
        {
        }
    }

    public class PrincipalServerDownException : PrincipalException
    {
        public PrincipalServerDownException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    public class PrincipalOperationException : PrincipalException
    {
        public PrincipalOperationException(string message)
            : base(message)
        {
        }
    }
}
