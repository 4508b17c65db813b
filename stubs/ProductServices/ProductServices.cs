// Stand-ins for the product's own services that the Switchboard and the quarantine web interface
// reach over .NET remoting: the Attendant's configuration service (MEC.ConfigurationServices),
// its antispam configuration (SelraNix.ML.MECS) and its remoting helper (MEC.Configuration.Base),
// plus the client-side RemotingActivator. The service host (stubs/ServiceHost) serves them; each
// keeps its settings in a file of the service's Data folder, beside its Bin folder.
namespace MEC.ConfigurationServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public interface IRule
    {
        object GetValue(string name);

        void SetValue(string name, object value);

        void Close();
    }

    /// <summary>
    /// A rule read from the configuration service: a copy of its named values.
    /// </summary>
    [Serializable]
    public class Rule : IRule
    {
        private readonly Dictionary<string, string> values;

        internal Rule(string url, Dictionary<string, string> values)
        {
            Url = url;
            this.values = values;
        }

        public string Url { get; private set; }

        internal Dictionary<string, string> Values
        {
            get { return values; }
        }

        public object GetValue(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, object value)
        {
            values[name] = Convert.ToString(value);
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// The rules in Data/ConfigurationServices.xml: &lt;Rule Url="Rule://..."&gt; elements holding
    /// &lt;Value Name="..."&gt; elements.
    /// </summary>
    public class ConfigurationService : MarshalByRefObject
    {
        private static readonly object FileLock = new object();

        public IRule Read(string url)
        {
            lock (FileLock)
            {
                XElement rule = Rule(Load(), url);
                if (rule == null)
                {
                    throw new ArgumentException("No rule " + url + " in the configuration.");
                }
                return new Rule(url, rule.Elements("Value").ToDictionary(v => (string)v.Attribute("Name"), v => v.Value));
            }
        }

        public void Write(IRule rule, bool notifyServices)
        {
            Rule written = (Rule)rule;
            lock (FileLock)
            {
                XDocument document = Load();
                XElement element = Rule(document, written.Url);
                if (element == null)
                {
                    element = new XElement("Rule", new XAttribute("Url", written.Url));
                    document.Root.Add(element);
                }
                element.RemoveNodes();
                element.Add(written.Values.Select(v => new XElement("Value", new XAttribute("Name", v.Key), v.Value)));
                document.Save(ServiceData.File("ConfigurationServices.xml"));
            }
        }

        /// <summary>
        /// Ends the client's use of the service; the service keeps no state per client.
        /// </summary>
        public void UnInit()
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static XDocument Load()
        {
            return XDocument.Load(ServiceData.File("ConfigurationServices.xml"));
        }

        private static XElement Rule(XDocument document, string url)
        {
            return document.Root.Elements("Rule").FirstOrDefault(r => string.Equals((string)r.Attribute("Url"), url, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The Data folder of the running service: beside the Bin folder that holds its program.
    /// </summary>
    internal static class ServiceData
    {
        public static string File(string name)
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Data", name));
        }
    }
}

namespace SelraNix.ML.MECS
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using MEC.ConfigurationServices;

    public interface IConfiguration
    {
        bool GetIsEdgeServer();

        bool GetIsHubTransportServer();

        bool GetIsClientAccessServer();

        bool GetIsMailboxServer();

        bool GetIsUnifiedMessagingServer();

        string GetQuarantinePath();

        void SetQuarantinePath(string path);

        string GetQuarantineURL();

        int GetQuarSiteId();

        void SetQuarURL(int siteId, string url);

        void GetMoveToExchangeUsernamePassword(out string username, out string password);

        void WriteRefresh();
    }

    /// <summary>
    /// The antispam configuration in Data/Antispam.xml: the Exchange server roles, the quarantine
    /// path, the quarantine sites and their public URLs, and the Move to Exchange account. Changes
    /// are held until WriteRefresh saves them.
    /// </summary>
    public class Configuration : MarshalByRefObject, IConfiguration
    {
        private static readonly object FileLock = new object();
        private XDocument pending;

        public static IConfiguration CreateInstance()
        {
            return new Configuration();
        }

        public bool GetIsEdgeServer()
        {
            return Role("Edge");
        }

        public bool GetIsHubTransportServer()
        {
            return Role("HubTransport");
        }

        public bool GetIsClientAccessServer()
        {
            return Role("ClientAccess");
        }

        public bool GetIsMailboxServer()
        {
            return Role("Mailbox");
        }

        public bool GetIsUnifiedMessagingServer()
        {
            return Role("UnifiedMessaging");
        }

        public string GetQuarantinePath()
        {
            return (string)Settings().Root.Element("QuarantinePath");
        }

        public void SetQuarantinePath(string path)
        {
            Change().Root.SetElementValue("QuarantinePath", path);
        }

        public string GetQuarantineURL()
        {
            XElement site = Site(Settings(), GetQuarSiteId());
            return site == null ? string.Empty : (string)site.Attribute("Url");
        }

        public int GetQuarSiteId()
        {
            return (int)Settings().Root.Element("QuarSiteId");
        }

        public void SetQuarURL(int siteId, string url)
        {
            XElement site = Site(Change(), siteId);
            if (site == null)
            {
                throw new ArgumentException("No quarantine site " + siteId);
            }
            site.SetAttributeValue("Url", url);
        }

        public void GetMoveToExchangeUsernamePassword(out string username, out string password)
        {
            XElement account = Settings().Root.Element("MoveToExchange");
            username = account == null ? string.Empty : (string)account.Attribute("Username");
            password = account == null ? string.Empty : (string)account.Attribute("Password");
        }

        /// <summary>
        /// Saves the changes made since the last save, and reads the file again.
        /// </summary>
        public void WriteRefresh()
        {
            lock (FileLock)
            {
                if (pending != null)
                {
                    pending.Save(ServiceData.File("Antispam.xml"));
                    pending = null;
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private bool Role(string name)
        {
            return Settings().Root.Element("Roles").Elements("Role").Any(r => r.Value == name);
        }

        private static XElement Site(XDocument settings, int siteId)
        {
            return settings.Root.Element("Sites").Elements("Site").FirstOrDefault(s => (int)s.Attribute("Id") == siteId);
        }

        private XDocument Settings()
        {
            lock (FileLock)
            {
                return pending ?? XDocument.Load(ServiceData.File("Antispam.xml"));
            }
        }

        private XDocument Change()
        {
            lock (FileLock)
            {
                return pending ?? (pending = XDocument.Load(ServiceData.File("Antispam.xml")));
            }
        }
    }
}

namespace MEC.Configuration.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using MEC.ConfigurationServices;

    [Serializable]
    public class SidInfo
    {
        public string Sid { get; set; }

        public string DisplayName { get; set; }

        public bool IsGroup { get; set; }

        public string Email { get; set; }

        public string Alias { get; set; }

        public string Username { get; set; }
    }

    [Serializable]
    public class UserManagement
    {
        public bool UsingActiveDirectory { get; set; }
    }

    public interface IRemotingHelper
    {
        List<SidInfo> SearchByName(string name);

        UserManagement GetUserManagementObject();
    }

    /// <summary>
    /// The users and groups the Attendant keeps, in Data/Users.xml.
    /// </summary>
    public class RemotingHelper : MarshalByRefObject, IRemotingHelper
    {
        /// <summary>
        /// The users and groups whose name, account, e-mail or alias holds the text, ignoring
        /// case; no text finds nothing.
        /// </summary>
        public List<SidInfo> SearchByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return new List<SidInfo>();
            }
            return Users().Root.Elements()
                .Select(e => new SidInfo
                {
                    Sid = (string)e.Attribute("Sid"),
                    DisplayName = (string)e.Attribute("DisplayName"),
                    IsGroup = e.Name == "Group",
                    Email = (string)e.Attribute("Email"),
                    Alias = (string)e.Attribute("Alias"),
                    Username = (string)e.Attribute("Username"),
                })
                .Where(s => new[] { s.DisplayName, s.Username, s.Email, s.Alias }.Any(v => v != null && v.IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
        }

        public UserManagement GetUserManagementObject()
        {
            return new UserManagement { UsingActiveDirectory = (bool)Users().Root.Attribute("UsingActiveDirectory") };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static XDocument Users()
        {
            return XDocument.Load(ServiceData.File("Users.xml"));
        }
    }
}

namespace MEC.RemotingActivator
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Xml.Linq;

    /// <summary>
    /// Finds a remote object's URL in the program's RemotingClientSettings.xml
    /// (RemotingClientSettings/Component elements with Type and URL) and connects to it.
    /// </summary>
    public class RemotingActivator
    {
        private const string Namespace = "urn:mec:remoting-client-settings";
        private static readonly object registering = new object();

        public object GetObject(Type type)
        {
            XNamespace ns = Namespace;
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemotingClientSettings.xml");
            string url = XDocument.Load(file).Root.Elements(ns + "Component")
                .Where(c => (string)c.Element(ns + "Type") == type.FullName)
                .Select(c => (string)c.Element(ns + "URL"))
                .FirstOrDefault();
            if (url == null)
            {
                throw new InvalidOperationException(string.Format("{0} names no URL for {1}.", file, type.FullName));
            }
            // FilterHandler's folder counts ask from two threads at once.
            lock (registering)
            {
                if (ChannelServices.GetChannel("tcp") == null)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                }
            }
            return Activator.GetObject(type, url);
        }
    }
}
