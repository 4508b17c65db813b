// Stand-in for System.DirectoryServices.ActiveDirectory: the forest of a directory server, read
// over LDAP from its configuration partition (the crossRef objects of the domains) and from the
// trustedDomain objects of the forest root domain. A forest is reached through a directory
// server on the standard LDAP port; this machine belongs to no domain, so it has no current
// forest.
namespace System.DirectoryServices.ActiveDirectory
{
    using System.Collections;
    using System.Linq;

    public enum DirectoryContextType
    {
        Domain = 0,
        Forest = 1,
        DirectoryServer = 2,
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            ContextType = contextType;
            Name = name;
            Username = username;
            Password = password;
        }

        public DirectoryContextType ContextType { get; private set; }

        public string Name { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }
    }

    public class ActiveDirectoryOperationException : Exception
    {
        public ActiveDirectoryOperationException(string message)
            : base(message)
        {
        }
    }

    public class Domain
    {
        internal Domain(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class DomainCollection : ReadOnlyCollectionBase
    {
        internal DomainCollection(Domain[] domains)
        {
            InnerList.AddRange(domains);
        }
    }

    public class TrustRelationshipInformation
    {
        internal TrustRelationshipInformation(string sourceName, string targetName)
        {
            SourceName = sourceName;
            TargetName = targetName;
        }

        public string SourceName { get; private set; }

        public string TargetName { get; private set; }
    }

    public class TrustRelationshipInformationCollection : ReadOnlyCollectionBase
    {
        internal TrustRelationshipInformationCollection(TrustRelationshipInformation[] trusts)
        {
            InnerList.AddRange(trusts);
        }
    }

    public class GlobalCatalog
    {
        internal GlobalCatalog(string name, Domain domain)
        {
            Name = name;
            Domain = domain;
        }

        public string Name { get; private set; }

        public Domain Domain { get; private set; }
    }

    public class Forest : IDisposable
    {
        private readonly DirectoryContext context;
        private readonly string rootDomainNamingContext;

        private Forest(DirectoryContext context, string configurationNamingContext, string rootDomainNamingContext)
        {
            this.context = context;
            this.rootDomainNamingContext = rootDomainNamingContext;
            using (DirectoryEntry partitions = Entry("CN=Partitions," + configurationNamingContext))
            using (DirectorySearcher search = new DirectorySearcher(partitions, "(&(objectCategory=crossRef)(nETBIOSName=*))", new[] { "dnsRoot", "nCName" }))
            {
                search.SearchScope = SearchScope.OneLevel;
                SearchResultCollection crossRefs = search.FindAll();
                Domains = new DomainCollection(crossRefs.Cast<SearchResult>().Select(r => new Domain(r.Properties["dnsRoot"][0].ToString())).ToArray());
                Name = crossRefs.Cast<SearchResult>()
                    .Where(r => string.Equals(r.Properties["nCName"][0].ToString(), rootDomainNamingContext, StringComparison.OrdinalIgnoreCase))
                    .Select(r => r.Properties["dnsRoot"][0].ToString())
                    .FirstOrDefault();
            }
        }

        public string Name { get; private set; }

        public DomainCollection Domains { get; private set; }

        public static Forest GetCurrentForest()
        {
            // Always throws here, on any machine, where the library returns the forest of the
            // domain the machine or user belongs to.
            throw new ActiveDirectoryOperationException("Current security context is not associated with an Active Directory domain or forest.");
        }

        public static Forest GetForest(DirectoryContext context)
        {
            using (DirectoryEntry rootDse = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", context.Name), context.Username, context.Password, AuthenticationTypes.Secure))
            {
                PropertyCollection properties = rootDse.Properties;
                if (properties["configurationNamingContext"].Value == null)
                {
                    throw new ActiveDirectoryOperationException(string.Format("The directory server {0} holds no forest.", context.Name));
                }
                return new Forest(context, properties["configurationNamingContext"].Value.ToString(), properties["rootDomainNamingContext"].Value.ToString());
            }
        }

        /// <summary>
        /// The trusts of the forest root domain with other domains.
        /// </summary>
        public TrustRelationshipInformationCollection GetAllTrustRelationships()
        {
            using (DirectoryEntry system = Entry("CN=System," + rootDomainNamingContext))
            using (DirectorySearcher search = new DirectorySearcher(system, "(objectClass=trustedDomain)", new[] { "trustPartner" }))
            {
                search.SearchScope = SearchScope.OneLevel;
                return new TrustRelationshipInformationCollection(search.FindAll().Cast<SearchResult>()
                    .Select(r => new TrustRelationshipInformation(Name, r.Properties["trustPartner"][0].ToString())).ToArray());
            }
        }

        public GlobalCatalog FindGlobalCatalog()
        {
            // Names the context's server as the global catalog without checking that it is one,
            // where the library locates a global catalog in the forest; First throws if no domain
            // carries the forest's name.
            return new GlobalCatalog(context.Name, Domains.Cast<Domain>().First(d => d.Name == Name));
        }

        /// <summary>
        /// Empty in this stub, whereas the library's Dispose releases the forest's directory
        /// connections.
        /// </summary>
        public void Dispose()
        {
        }

        private DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry(string.Format("LDAP://{0}/{1}", context.Name, dn), context.Username, context.Password, AuthenticationTypes.Secure);
        }
    }
}
