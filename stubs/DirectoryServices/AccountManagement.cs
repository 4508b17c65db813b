// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have. A domain
// context works over LDAP against the directory server it names ("host:port"), with the
// container and credentials given; a machine context reads the local accounts of this machine
// from the file "local-accounts" beside this assembly (name:password:SID:group SIDs per line),
// the same accounts the LogonUser stand-in checks.
namespace System.DirectoryServices.AccountManagement
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;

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
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
    }

    public class PrincipalContext : IDisposable
    {
        private readonly LdapPath server;

        public PrincipalContext(ContextType contextType)
            : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
            : this(contextType, name, null, ContextOptions.Negotiate, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            ContextType = contextType;
            UserName = userName;
            Password = password;
            if (contextType != ContextType.Machine)
            {
                if (string.IsNullOrEmpty(name))
                {
                    // Unlike the library, which falls back to this machine's own domain when no
                    // name is given, the stub fails at once, with InvalidOperationException rather
                    // than the library's server-down exception.
                    throw new InvalidOperationException("The server could not be contacted: this machine belongs to no domain.");
                }
                server = LdapPath.Parse("LDAP://" + name);
                Container = container;
            }
        }

        public ContextType ContextType { get; private set; }

        public string Container { get; private set; }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }

        /// <summary>
        /// True when the account exists and the password is its own.
        /// </summary>
        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            if (ContextType == ContextType.Machine)
            {
                LocalAccount account = LocalAccount.Find(userName);
                return account != null && account.Password == password;
            }
            // The options argument is ignored here, and the password is checked by binding as the
            // found user's DN on the server the context names.
            Principal user = Find(FilterFor(IdentityType.SamAccountName, userName), false);
            return user != null && Ldap.Authenticate(server.Host, server.Port, user.DistinguishedName, password);
        }

        /// <summary>
        /// Empty in this stub, whereas the library's Dispose releases the context's connection to
        /// its store.
        /// </summary>
        public void Dispose()
        {
        }

        internal static string FilterFor(IdentityType identityType, string identity)
        {
            switch (identityType)
            {
                case IdentityType.Sid:
                    return string.Format("(objectSid={0})", identity);
                case IdentityType.DistinguishedName:
                    return string.Format("(distinguishedName={0})", Ldap.Escape(identity));
                case IdentityType.UserPrincipalName:
                    return string.Format("(userPrincipalName={0})", Ldap.Escape(identity));
                default:
                    // A name given as DOMAIN\user or user@domain is matched by its user part too.
                    string user = identity.Contains("\\") ? identity.Substring(identity.IndexOf('\\') + 1) : identity.Split('@')[0];
                    return string.Format("(|(sAMAccountName={0})(cn={0})(userPrincipalName={1}))", Ldap.Escape(user), Ldap.Escape(identity));
            }
        }

        /// <summary>
        /// The first user (or group) in the container that the filter finds.
        /// </summary>
        internal Principal Find(string filter, bool group)
        {
            if (ContextType == ContextType.Machine)
            {
                return null;
            }
            using (DirectoryEntry root = Entry(Container))
            using (DirectorySearcher search = new DirectorySearcher(root, string.Format("(&(objectClass={0}){1})", group ? "group" : "user", Ldap.NormalizeFilter(filter)), new[] { "objectSid", "displayName", "distinguishedName", "memberOf" }))
            {
                SearchResult result = search.FindOne();
                if (result == null)
                {
                    return null;
                }
                Principal principal = group ? (Principal)new GroupPrincipal() : new UserPrincipal();
                principal.Context = this;
                principal.Sid = new SecurityIdentifier((byte[])result.Properties["objectSid"][0], 0);
                principal.DisplayName = result.Properties["displayName"].Count > 0 ? result.Properties["displayName"][0].ToString() : null;
                principal.DistinguishedName = result.Properties["distinguishedName"][0].ToString();
                principal.MemberOf = result.Properties["memberOf"].Cast<object>().Select(v => v.ToString()).ToList();
                return principal;
            }
        }

        private DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry(string.IsNullOrEmpty(dn) ? server.WithDn(string.Empty) : server.WithDn(dn), UserName, Password, AuthenticationTypes.Secure);
        }
    }

    public abstract class Principal : IDisposable
    {
        public SecurityIdentifier Sid { get; internal set; }

        public string DisplayName { get; internal set; }

        public string DistinguishedName { get; internal set; }

        internal PrincipalContext Context { get; set; }

        internal List<string> MemberOf { get; set; }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            if (context.ContextType == ContextType.Machine)
            {
                LocalAccount account = LocalAccount.Find(identityValue);
                return account == null ? null : new UserPrincipal { Context = context, Sid = new SecurityIdentifier(account.Sid), DisplayName = account.Name, MemberOf = account.Groups };
            }
            // The library tries every identity type; this overload matches only a SID string, or
            // else a SAM account name, common name or user principal name, so a DN or GUID finds
            // nothing.
            string filter = identityValue.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase)
                ? PrincipalContext.FilterFor(IdentityType.Sid, identityValue)
                : PrincipalContext.FilterFor(IdentityType.SamAccountName, identityValue);
            return (UserPrincipal)context.Find(filter, false);
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            // With a machine context this returns null for any identity, since Find reads no local
            // accounts, whereas the library searches the machine's accounts.
            return (UserPrincipal)context.Find(PrincipalContext.FilterFor(identityType, identityValue), false);
        }

        /// <summary>
        /// The groups the user is a direct member of.
        /// </summary>
        public PrincipalSearchResult<Principal> GetGroups()
        {
            if (Context.ContextType == ContextType.Machine)
            {
                return new PrincipalSearchResult<Principal>(MemberOf.Select(sid => (Principal)new GroupPrincipal { Context = Context, Sid = new SecurityIdentifier(sid) }).ToList());
            }
            // Only groups listed in memberOf come back, so the primary group that the library
            // includes is missing, and a group the search cannot find is dropped.
            return new PrincipalSearchResult<Principal>(MemberOf
                .Select(dn => Context.Find(PrincipalContext.FilterFor(IdentityType.DistinguishedName, dn), true))
                .Where(group => group != null)
                .ToList());
        }
    }

    public class GroupPrincipal : Principal
    {
        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return (GroupPrincipal)context.Find(PrincipalContext.FilterFor(identityType, identityValue), true);
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> results;

        internal PrincipalSearchResult(List<T> results)
        {
            this.results = results;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One line of the local accounts file: name:password:SID:group SIDs.
    /// </summary>
    internal class LocalAccount
    {
        public string Name;
        public string Password;
        public string Sid;
        public List<string> Groups;

        public static LocalAccount Find(string name)
        {
            string user = name.Contains("\\") ? name.Substring(name.IndexOf('\\') + 1) : name;
            return All().FirstOrDefault(account => string.Equals(account.Name, user, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Every account of the file; none without it.
        /// </summary>
        public static IEnumerable<LocalAccount> All()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(LocalAccount).Assembly.Location), "local-accounts");
            if (!File.Exists(file))
            {
                return new LocalAccount[0];
            }
            return File.ReadAllLines(file)
                .Where(line => !line.StartsWith("#") && line.Split(':').Length >= 3)
                .Select(line => line.Split(':'))
                .Select(fields => new LocalAccount
                {
                    Name = fields[0],
                    Password = fields[1],
                    Sid = fields[2],
                    Groups = fields.Length > 3 ? fields[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>(),
                });
        }
    }
}
