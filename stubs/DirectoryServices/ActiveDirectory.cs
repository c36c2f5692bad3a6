// Stand-in for System.DirectoryServices.ActiveDirectory (forest and domain discovery) on
// non-Windows builds, where Mono's version throws NotImplementedException: the forest is the
// LDIF directory's one domain (LdifDirectory.cs). A context name must be empty, the domain's DNS
// name or its DC's host name, else ActiveDirectoryObjectNotFoundException; credentials are not checked.
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain = 0,
        Forest = 1,
        DirectoryServer = 2,
        ConfigurationSet = 3,
        ApplicationPartition = 4,
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string name)
            : this(contextType, name, null, null)
        {
        }

        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            ContextType = contextType;
            Name = name;
            UserName = username;
            Password = password;
        }

        internal DirectoryContextType ContextType { get; }
        internal string Name { get; }
        internal string UserName { get; }
        internal string Password { get; }

        internal LdifDirectory Resolve(string what, DirectoryContextType allowed)
        {
            if (ContextType != allowed && ContextType != DirectoryContextType.DirectoryServer)
            {
                throw new ArgumentException("The context type must be " + allowed + " or DirectoryServer.");
            }
            LdifDirectory dir;
            try
            {
                dir = LdifDirectory.Current;
            }
            catch (COMException e)
            {
                throw new ActiveDirectoryObjectNotFoundException("The current security context is not associated with an Active Directory domain or forest.", e);
            }
            return dir.IsKnownServer(Name) ? dir
                : throw new ActiveDirectoryObjectNotFoundException(string.Format("The specified {0} '{1}' does not exist or cannot be contacted.", what, Name));
        }
    }

    public class Forest : IDisposable
    {
        private Forest(Domain domain) => Domains = new ReadOnlyCollection<Domain>(new[] { domain });

        public ReadOnlyCollection<Domain> Domains { get; }

        public static Forest GetCurrentForest() => GetForest(new DirectoryContext(DirectoryContextType.Forest, null));

        /// <summary>Context type Forest or DirectoryServer; a null name means the current forest.</summary>
        public static Forest GetForest(DirectoryContext context) =>
            new Forest(new Domain(context.Resolve("forest", DirectoryContextType.Forest), context));

        public void Dispose()
        {
        }
    }

    public class Domain : IDisposable
    {
        private readonly string rootDn;
        private readonly DirectoryContext context;

        internal Domain(LdifDirectory dir, DirectoryContext context)
        {
            Name = dir.DnsName;
            rootDn = dir.RootDn;
            this.context = context;
        }

        public string Name { get; }

        /// <summary>Context type Domain or DirectoryServer; a null or empty name means the current domain.</summary>
        public static Domain GetDomain(DirectoryContext context) =>
            new Domain(context.Resolve("domain", DirectoryContextType.Domain), context);

        /// <summary>The domain root entry, LDAP://dnsname/DC=...</summary>
        public DirectoryEntry GetDirectoryEntry() =>
            new DirectoryEntry("LDAP://" + Name + "/" + rootDn, context.UserName, context.Password, AuthenticationTypes.Secure);

        public void Dispose()
        {
        }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
