// Stand-in for System.DirectoryServices (the LDAP provider of ADSI), over the Novell LDAP client
// that ships with Mono. Mono's own DirectorySearcher hands every attribute back as text, so a
// binary attribute such as objectSid cannot be read as bytes there; this one returns the octet
// string attributes of Active Directory as byte arrays and all others as strings. It also does
// what ADSI and Active Directory do for the calls the project makes: a path without a DN binds
// to the server's default naming context, a user name that is not a DN is looked up (user
// principal name, sAMAccountName or cn) before the bind, a filter wrapped in redundant
// parentheses is accepted, and objectSid values in a filter may be written as SID strings.
// Beside it, two other providers as far as the project calls them: WinNT://machine, whose children
// are the machine's local accounts from the file that the AccountManagement stand-in reads, and
// IIS://localhost/SmtpSvc/1/EventManager/EventTypes/{event}/bindings/{binding}, an event binding
// of the SMTP service that the IIS stand-in keeps (<smtpsvc><binding eventType id sink/>).
namespace System.DirectoryServices
{
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using IISVirtualDirectory;
    using Novell.Directory.Ldap;

    [Flags]
    public enum AuthenticationTypes
    {
        None = 0,
        Secure = 1,
        Encryption = 2,
    }

    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2,
    }

    public class DirectoryServicesCOMException : COMException
    {
        internal DirectoryServicesCOMException(string message, int errorCode)
            : base(message, errorCode)
        {
        }
    }

    public class DirectoryEntry : IDisposable
    {
        public DirectoryEntry()
        {
            AuthenticationType = AuthenticationTypes.Secure;
        }

        public DirectoryEntry(string path)
            : this()
        {
            Path = path;
        }

        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            Path = path;
            Username = username;
            Password = password;
            AuthenticationType = authenticationType;
        }

        public string Path { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public AuthenticationTypes AuthenticationType { get; set; }

        /// <summary>
        /// The relative name of the entry, such as "CN=Users"; for a WinNT:// or IIS:// entry the
        /// last part of its path.
        /// </summary>
        public string Name
        {
            get
            {
                if (IisPath.Handles(Path))
                {
                    return IisPath.Binding(Path);
                }
                if (WinNTPath.Handles(Path))
                {
                    return WinNTPath.Parse(Path).Name;
                }
                string dn = Dn(null);
                return dn.Length == 0 ? string.Empty : dn.Split(',')[0];
            }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (WinNTPath.Handles(Path))
                {
                    return new PropertyCollection("objectSid", Ldap.Binary(new SecurityIdentifier(WinNTPath.Parse(Path).Account.Sid)));
                }
                LdapEntry entry = Search(LdapConnection.SCOPE_BASE, "(objectClass=*)", new[] { "*", "+" }, 1).FirstOrDefault();
                return new PropertyCollection(entry);
            }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        /// <summary>
        /// Searches from the entry's DN, found on the same connection.
        /// </summary>
        internal List<LdapEntry> Search(int scope, string filter, string[] attributes, int limit)
        {
            return OnConnection(connection => Ldap.Search(connection, Dn(connection), scope, filter, attributes, limit));
        }

        /// <summary>
        /// Runs the work on a connection of its own, bound as the entry's user and ended before
        /// the work returns, so that no connection outlives the call, disposed entry or not.
        /// </summary>
        private T OnConnection<T>(Func<LdapConnection, T> work)
        {
            LdapPath path = LdapPath.Parse(Path);
            LdapConnection connection = Ldap.Open(path.Host, path.Port, Username, Password);
            try
            {
                return work(connection);
            }
            finally
            {
                Ldap.Close(connection);
            }
        }

        /// <summary>
        /// The DN of the path; a path that names no DN means the default naming context, read on
        /// the connection given, or on one of its own when none is.
        /// </summary>
        private string Dn(LdapConnection connection)
        {
            LdapPath path = LdapPath.Parse(Path);
            if (path.IsRootDse)
            {
                return string.Empty;
            }
            if (path.Dn.Length > 0)
            {
                return path.Dn;
            }
            if (connection == null)
            {
                return OnConnection(Dn);
            }
            LdapEntry rootDse = Ldap.Search(connection, string.Empty, LdapConnection.SCOPE_BASE, "(objectClass=*)", new[] { "defaultNamingContext" }, 1).FirstOrDefault();
            LdapAttribute context = rootDse == null ? null : rootDse.getAttribute("defaultNamingContext");
            return context == null ? string.Empty : context.StringValue;
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        public IEnumerator GetEnumerator()
        {
            if (WinNTPath.Handles(parent.Path))
            {
                foreach (LocalAccount account in WinNTPath.Parse(parent.Path).Account == null ? LocalAccount.All() : new LocalAccount[0])
                {
                    yield return new DirectoryEntry(parent.Path.TrimEnd('/') + "/" + account.Name);
                }
                yield break;
            }
            LdapPath path = LdapPath.Parse(parent.Path);
            foreach (LdapEntry child in parent.Search(LdapConnection.SCOPE_ONE, "(objectClass=*)", new[] { "1.1" }, 0))
            {
                yield return new DirectoryEntry(path.WithDn(child.DN), parent.Username, parent.Password, parent.AuthenticationType);
            }
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal PropertyCollection(LdapEntry entry)
        {
            if (entry != null)
            {
                foreach (LdapAttribute attribute in entry.getAttributeSet())
                {
                    values[attribute.Name] = new PropertyValueCollection(Ldap.Values(attribute));
                }
            }
        }

        internal PropertyCollection(string propertyName, object value)
        {
            values[propertyName] = new PropertyValueCollection(new[] { value });
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection collection;
                return values.TryGetValue(propertyName, out collection) ? collection : new PropertyValueCollection(new object[0]);
            }
        }
    }

    public class PropertyValueCollection : ReadOnlyCollectionBase
    {
        internal PropertyValueCollection(IEnumerable<object> values)
        {
            InnerList.AddRange(values.ToArray());
        }

        /// <summary>
        /// Null without values, the value itself for one, and an array for several.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Count)
                {
                    case 0:
                        return null;
                    case 1:
                        return InnerList[0];
                    default:
                        return InnerList.ToArray();
                }
            }
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
        }
    }

    public class DirectorySearcher : IDisposable
    {
        private readonly string[] propertiesToLoad;

        public DirectorySearcher(DirectoryEntry searchRoot)
            : this(searchRoot, null, null)
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
            : this(searchRoot, filter, null)
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        {
            SearchRoot = searchRoot;
            Filter = filter;
            SearchScope = SearchScope.Subtree;
            this.propertiesToLoad = propertiesToLoad;
        }

        public DirectoryEntry SearchRoot { get; set; }

        public string Filter { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// The most results to return; 0 means no limit.
        /// </summary>
        public int SizeLimit { get; set; }

        public SearchScope SearchScope { get; set; }

        public SearchResult FindOne()
        {
            return Find(1).FirstOrDefault();
        }

        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(Find(SizeLimit));
        }

        public void Dispose()
        {
        }

        private List<SearchResult> Find(int limit)
        {
            string[] attributes = propertiesToLoad == null || propertiesToLoad.Length == 0 ? new[] { "*" } : propertiesToLoad;
            int scope = SearchScope == SearchScope.Base ? LdapConnection.SCOPE_BASE : SearchScope == SearchScope.OneLevel ? LdapConnection.SCOPE_ONE : LdapConnection.SCOPE_SUB;
            LdapPath path = LdapPath.Parse(SearchRoot.Path);
            return SearchRoot.Search(scope, Ldap.NormalizeFilter(Filter), attributes, limit)
                .Select(entry => new SearchResult(path.WithDn(entry.DN), entry))
                .ToList();
        }
    }

    public class SearchResult
    {
        internal SearchResult(string path, LdapEntry entry)
        {
            Path = path;
            Properties = new ResultPropertyCollection(entry, path);
        }

        public string Path { get; private set; }

        public ResultPropertyCollection Properties { get; private set; }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(IEnumerable<SearchResult> results)
        {
            InnerList.AddRange(results.ToArray());
        }

        public SearchResult this[int index]
        {
            get { return (SearchResult)InnerList[index]; }
        }

        public void Dispose()
        {
        }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, ResultPropertyValueCollection> values = new Dictionary<string, ResultPropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal ResultPropertyCollection(LdapEntry entry, string path)
        {
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                values[attribute.Name] = new ResultPropertyValueCollection(Ldap.Values(attribute));
            }
            values["adspath"] = new ResultPropertyValueCollection(new object[] { path });
        }

        /// <summary>
        /// An attribute the entry does not have gives an empty collection.
        /// </summary>
        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                ResultPropertyValueCollection collection;
                return values.TryGetValue(name, out collection) ? collection : new ResultPropertyValueCollection(new object[0]);
            }
        }

        public bool Contains(string propertyName)
        {
            return values.ContainsKey(propertyName);
        }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(IEnumerable<object> values)
        {
            InnerList.AddRange(values.ToArray());
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
        }
    }

    /// <summary>
    /// An LDAP://host[:port][/DN] path; "LDAP://DN" names no host.
    /// </summary>
    internal class LdapPath
    {
        public string Host;
        public int Port;
        public string Dn;

        public bool IsRootDse
        {
            get { return string.Equals(Dn, "rootDSE", StringComparison.OrdinalIgnoreCase); }
        }

        public static LdapPath Parse(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new COMException("The specified domain either does not exist or could not be contacted.", unchecked((int)0x8007054B));
            }
            if (!path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("Unknown error (0x80005000)", unchecked((int)0x80005000));
            }
            string rest = path.Substring("LDAP://".Length);
            int slash = rest.IndexOf('/');
            string server = slash < 0 ? rest : rest.Substring(0, slash);
            LdapPath result = new LdapPath { Dn = slash < 0 ? string.Empty : rest.Substring(slash + 1), Port = LdapConnection.DEFAULT_PORT };
            if (server.Contains("="))
            {
                throw new COMException("The specified domain either does not exist or could not be contacted.", unchecked((int)0x8007054B));
            }
            int colon = server.LastIndexOf(':');
            result.Host = colon < 0 ? server : server.Substring(0, colon);
            if (colon >= 0)
            {
                result.Port = int.Parse(server.Substring(colon + 1));
            }
            return result;
        }

        public string WithDn(string dn)
        {
            return string.Format("LDAP://{0}:{1}/{2}", Host, Port, dn);
        }
    }

    /// <summary>
    /// A WinNT://machine[/account] path; the machine is this one, whatever its name.
    /// </summary>
    internal class WinNTPath
    {
        public string Machine;
        public LocalAccount Account;

        public string Name
        {
            get { return Account == null ? Machine : Account.Name; }
        }

        public static bool Handles(string path)
        {
            return path != null && path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An account that the machine does not have fails as ADSI does.
        /// </summary>
        public static WinNTPath Parse(string path)
        {
            string[] parts = path.Substring("WinNT://".Length).TrimEnd('/').Split('/');
            WinNTPath result = new WinNTPath { Machine = parts[0] };
            if (parts.Length > 1 && (result.Account = LocalAccount.Find(parts[1])) == null)
            {
                throw new COMException("The user name could not be found.", unchecked((int)0x800708AD));
            }
            return result;
        }
    }

    /// <summary>
    /// An IIS://localhost/SmtpSvc/1/EventManager/EventTypes/{event}/bindings/{binding} path.
    /// </summary>
    internal static class IisPath
    {
        private static readonly Regex BindingPath = new Regex(@"^IIS://localhost/SmtpSvc/1/EventManager/EventTypes/([^/]+)/bindings/([^/]+)$", RegexOptions.IgnoreCase);

        public static bool Handles(string path)
        {
            return path != null && path.StartsWith("IIS://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The id of the binding that the path names; a binding the SMTP service does not hold
        /// fails as ADSI does.
        /// </summary>
        public static string Binding(string path)
        {
            Match match = BindingPath.Match(path);
            XElement smtp = match.Success ? XDocument.Load(IISVirDir.ConfigFile).Root.Element("smtpsvc") : null;
            XElement binding = smtp == null ? null : smtp.Elements("binding").FirstOrDefault(b =>
                string.Equals((string)b.Attribute("eventType"), match.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)b.Attribute("id"), match.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (binding == null)
            {
                throw new COMException("The system cannot find the path specified.", unchecked((int)0x80070003));
            }
            return (string)binding.Attribute("id");
        }
    }

    /// <summary>
    /// The LDAP work shared by the directory stand-ins.
    /// </summary>
    internal static class Ldap
    {
        /// <summary>
        /// Active Directory attributes of octet string syntax, handed back as byte arrays.
        /// </summary>
        private static readonly HashSet<string> BinaryAttributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "objectSid", "msExchMasterAccountSid", "objectGUID", "sIDHistory",
        };

        public static LdapConnection Open(string host, int port, string username, string password)
        {
            LdapConnection connection = new LdapConnection();
            try
            {
                connection.Connect(host, port);
                if (!string.IsNullOrEmpty(username))
                {
                    string dn = username.Contains("=") ? username : FindAccount(connection, username);
                    if (dn == null)
                    {
                        throw new LdapException("Invalid credentials", LdapException.INVALID_CREDENTIALS, null);
                    }
                    connection.Bind(LdapConnection.Ldap_V3, dn, password ?? string.Empty);
                }
                return connection;
            }
            catch (LdapException ex)
            {
                Close(connection);
                throw Translate(ex);
            }
        }

        /// <summary>
        /// Ends a connection so that the client's reader thread ends on its own: the unbind makes
        /// the server close the connection, the reader meets the end of the stream and shuts the
        /// connection down, and only then does Disconnect run. Disconnect alone aborts the reader
        /// and closes its socket from this thread, which the reader can meet with an exception
        /// that ends the process.
        /// </summary>
        public static void Close(LdapConnection connection)
        {
            if (connection.Connected)
            {
                try
                {
                    connection.SendRequest(new LdapUnbindRequest(null), null);
                }
                catch (LdapException)
                {
                }
                SpinWait.SpinUntil(() => !connection.Connected, TimeSpan.FromSeconds(10));
            }
            connection.Disconnect();
        }

        /// <summary>
        /// Checks a password by binding as the entry on a connection of its own.
        /// </summary>
        public static bool Authenticate(string host, int port, string dn, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            try
            {
                Close(Open(host, port, dn, password));
                return true;
            }
            catch (DirectoryServicesCOMException ex) when (ex.ErrorCode == unchecked((int)0x8007052E))
            {
                return false;
            }
        }

        /// <summary>
        /// The DN of the account that a Windows-style name (DOMAIN\user, user@domain or user)
        /// names, searched in every naming context of the server.
        /// </summary>
        public static string FindAccount(LdapConnection connection, string name)
        {
            string user = name.Contains("\\") ? name.Substring(name.IndexOf('\\') + 1) : name.Split('@')[0];
            string filter = string.Format("(|(userPrincipalName={0})(sAMAccountName={1})(cn={1}))", Escape(name), Escape(user));
            LdapEntry rootDse = Search(connection, string.Empty, LdapConnection.SCOPE_BASE, "(objectClass=*)", new[] { "namingContexts" }, 1).FirstOrDefault();
            LdapAttribute contexts = rootDse == null ? null : rootDse.getAttribute("namingContexts");
            foreach (string context in contexts == null ? new string[0] : contexts.StringValueArray)
            {
                LdapEntry account = Search(connection, context, LdapConnection.SCOPE_SUB, filter, new[] { "1.1" }, 1).FirstOrDefault();
                if (account != null)
                {
                    return account.DN;
                }
            }
            return null;
        }

        public static List<LdapEntry> Search(LdapConnection connection, string baseDn, int scope, string filter, string[] attributes, int limit)
        {
            List<LdapEntry> entries = new List<LdapEntry>();
            LdapSearchConstraints constraints = new LdapSearchConstraints();
            constraints.MaxResults = limit > 0 ? limit : 0;
            try
            {
                LdapSearchResults results = connection.Search(baseDn, scope, filter, attributes, false, constraints);
                while (results.hasMore())
                {
                    try
                    {
                        entries.Add(results.next());
                    }
                    catch (LdapReferralException)
                    {
                    }
                    catch (LdapException ex) when (ex.ResultCode == LdapException.SIZE_LIMIT_EXCEEDED)
                    {
                        break;
                    }
                }
                return entries;
            }
            catch (LdapException ex)
            {
                throw Translate(ex);
            }
        }

        public static IEnumerable<object> Values(LdapAttribute attribute)
        {
            if (BinaryAttributes.Contains(attribute.Name))
            {
                foreach (sbyte[] value in attribute.ByteValueArray)
                {
                    byte[] bytes = new byte[value.Length];
                    Buffer.BlockCopy(value, 0, bytes, 0, value.Length);
                    yield return bytes;
                }
            }
            else
            {
                foreach (string value in attribute.StringValueArray)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Removes parentheses that wrap a filter twice, such as "((cn=x))" alone or inside "(&...)",
        /// and writes an objectSid value given as a SID string as the escaped bytes of that SID.
        /// </summary>
        public static string NormalizeFilter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return "(objectClass=*)";
            }
            filter = filter.Trim();
            for (int open = filter.IndexOf("(("); open >= 0; open = filter.IndexOf("((", open + 1))
            {
                int close = Closing(filter, open);
                if (close > 0 && Closing(filter, open + 1) == close - 1)
                {
                    filter = filter.Remove(close, 1).Remove(open, 1);
                    open = -1;
                }
            }
            return Regex.Replace(filter, @"\((objectSid|msExchMasterAccountSid)=(S-1-[0-9-]+)\)", match =>
            {
                byte[] bytes = Binary(new SecurityIdentifier(match.Groups[2].Value));
                return string.Format("({0}={1})", match.Groups[1].Value, string.Concat(bytes.Select(b => "\\" + b.ToString("X2"))));
            }, RegexOptions.IgnoreCase);
        }

        public static byte[] Binary(SecurityIdentifier sid)
        {
            byte[] bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Escapes a value for an LDAP filter (RFC 4515).
        /// </summary>
        public static string Escape(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                {
                    escaped.AppendFormat("\\{0:x2}", (int)c);
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        private static int Closing(string filter, int open)
        {
            int depth = 0;
            for (int i = open; i < filter.Length; i++)
            {
                if (filter[i] == '(')
                {
                    depth++;
                }
                else if (filter[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The ADSI error that matches an LDAP result.
        /// </summary>
        private static Exception Translate(LdapException ex)
        {
            switch (ex.ResultCode)
            {
                case LdapException.INVALID_CREDENTIALS:
                    return new DirectoryServicesCOMException("The user name or password is incorrect.", unchecked((int)0x8007052E));
                case LdapException.NO_SUCH_OBJECT:
                    return new DirectoryServicesCOMException("There is no such object on the server.", unchecked((int)0x80072030));
                case LdapException.CONNECT_ERROR:
                case LdapException.SERVER_DOWN:
                    return new COMException("The server is not operational.", unchecked((int)0x8007203A));
                default:
                    return new DirectoryServicesCOMException(ex.LdapErrorMessage ?? ex.Message, unchecked((int)0x80072000) + ex.ResultCode);
            }
        }
    }
}
