// Stand-in for the product's installer: the product folder with the files the three parts read
// and write, its three services (the service host under each service's program name, with the
// Mono runtime beside it under the service's process name), IIS and Exchange as the stand-ins in
// stubs/ read them, the registry keys in Mono's registry, and quarantine contents dated around
// the time of the install. Used by stubs/product/install and start, and by the tests.
namespace Stubs
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.Win32;

    public static class ProductSetup
    {
        public const string DefaultFolder = "/opt/LANDETRO/MailSecurity";
        public const int BackendPort = 9090;
        public const int AttendantPort = 9091;
        public const int AVUpdaterPort = 9092;

        private const string Suite = @"SOFTWARE\LANDETRO\MailSecurity";
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private static readonly string[] Services = { "Backend", "Attendant", "AVUpdater" };

        /// <param name="product">The product folder; IIS and Exchange go into inetsrv and ExchangeServer two levels above it.</param>
        /// <param name="exchange">2013, 2010, 2007, 2003, 2000, or none for IIS alone.</param>
        /// <param name="gfiDirectory">Whether the directory settings name the GFI Directory stand-in.</param>
        /// <param name="switchboard">The Switchboard's build folder, whose files go into the product's SwitchBoard folder.</param>
        public static void Install(string product, string exchange, bool gfiDirectory, string switchboard = null)
        {
            string[] versions = { "none", "2000", "2003", "2007", "2010", "2013" };
            int modexch = Array.IndexOf(versions, exchange);
            if (modexch < 0)
            {
                throw new ArgumentException("Unknown Exchange version " + exchange);
            }
            string hosts = Path.GetDirectoryName(Path.GetDirectoryName(product.TrimEnd('/')));
            string iis = Path.Combine(hosts, "inetsrv");
            string exchangeServer = Path.Combine(hosts, "ExchangeServer");

            StopServices(product);
            foreach (string folder in new[] { product, iis, exchangeServer, Path.Combine(Path.GetTempPath(), "service-states") })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            foreach (string folder in new[] { "Data", "Logs", "Backend/Logs", "Attendant/Logs", "ActionServices/Logs", "Antispam/Logs", "Antispam/Quarantine",
                "Antispam/SourceArchives", "EmailSecurity/Logs", "EmailSecurity/QuarStoreFB", "EmailSecurity/SourceArchives", "EmailSecurity/WwwRss",
                "WwwConf/Logs", "wwwservices", "AVUpdater/Data" })
            {
                Directory.CreateDirectory(Path.Combine(product, folder));
                if (folder.EndsWith("Logs"))
                {
                    File.WriteAllText(Path.Combine(product, folder, "debug.log"), DateTime.Now.ToString("s") + " stand-in product installed\n");
                }
            }

            InstallServices(product);
            ProductFiles(product, modexch);
            Quarantine(product);
            Hosts(product, iis, exchangeServer);
            Registry(product, exchange, iis, exchangeServer);
            DirectorySettings(product, gfiDirectory);
            // The product's tools: the SMTP event sink tool of each product and the Exchange wizard.
            string here = Path.GetDirectoryName(typeof(ProductSetup).Assembly.Location);
            File.Copy(Path.Combine(here, "sinkadmin.exe"), Path.Combine(product, "Antispam", "sinkadmin.exe"));
            File.Copy(Path.Combine(here, "sinkadmin.exe"), Path.Combine(product, "EmailSecurity", "sinkadmin.exe"));
            // Before Exchange 2007 e-mail processing is left on: each product's sink bound to the
            // SMTP service by its own sinkadmin.
            if (exchange == "2003" || exchange == "2000")
            {
                BindSink(Path.Combine(product, "Antispam"), "sinkadmin.exe.jdb");
                BindSink(Path.Combine(product, "EmailSecurity"), "sinkadmin.ini");
            }
            if (switchboard != null)
            {
                Directory.CreateDirectory(Path.Combine(product, "SwitchBoard"));
                foreach (string file in Directory.GetFiles(switchboard))
                {
                    File.Copy(file, Path.Combine(product, "SwitchBoard", Path.GetFileName(file)));
                }
                File.Copy(Path.Combine(here, "e2k7wiz.exe"), Path.Combine(product, "SwitchBoard", "e2k7wiz.exe"));
            }
        }

        /// <summary>
        /// Starts the product's services and waits until they run.
        /// </summary>
        public static void StartServices()
        {
            foreach (string service in Services)
            {
                using (ServiceController controller = new ServiceController("MEC." + service))
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
        }

        /// <summary>
        /// Ends the services of an install in that folder, whatever the registry says.
        /// </summary>
        private static void StopServices(string product)
        {
            foreach (string service in Services)
            {
                string pid = string.Format("{0}/{1}/Bin/MailEssentials.{1}.Service.exe.pid", product, service);
                try
                {
                    using (Process process = Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs the sinkadmin of a product folder, which writes the bindings file there.
        /// </summary>
        private static void BindSink(string folder, string bindingsFile)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(folder, "sinkadmin.exe"), "/install " + bindingsFile)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process sinkadmin = Process.Start(start))
            {
                sinkadmin.StandardOutput.ReadToEnd();
                string error = sinkadmin.StandardError.ReadToEnd();
                sinkadmin.WaitForExit();
                if (sinkadmin.ExitCode != 0)
                {
                    throw new InvalidOperationException("sinkadmin failed in " + folder + ": " + error);
                }
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int link(string existingPath, string newPath);

        private static void InstallServices(string product)
        {
            string here = Path.GetDirectoryName(typeof(ProductSetup).Assembly.Location);
            string runtime = Path.GetFullPath("/proc/self/exe");
            runtime = new FileInfo(runtime).Exists ? ResolveLink(runtime) : "/usr/bin/mono";
            foreach (string service in Services)
            {
                string bin = Path.Combine(product, service, "Bin");
                string program = Path.Combine(bin, "MailEssentials." + service + ".Service");
                Directory.CreateDirectory(bin);
                File.Copy(Path.Combine(here, "ServiceHost.exe"), program + ".exe");
                File.Copy(Path.Combine(here, "Stubs.dll"), Path.Combine(bin, "Stubs.dll"));
                // A Windows service's process bears its program's name; here the Mono runtime that
                // runs the program does.
                if (link(runtime, program) != 0)
                {
                    File.Copy(runtime, program);
                }
                Directory.CreateDirectory(Path.Combine(product, service, "Data"));
                int port = service == "Backend" ? BackendPort : service == "Attendant" ? AttendantPort : AVUpdaterPort;
                string[] objects = service == "Backend"
                    ? new[] { "SelraNix.ML.Quar.Quar|Quar", "SelraNix.ML.QSS.QuarantineStore|QuarantineStore" }
                    : service == "Attendant"
                    ? new[] { "MEC.ConfigurationServices.ConfigurationService|ConfigurationService", "SelraNix.ML.MECS.Configuration|AntispamConfiguration", "MEC.Configuration.Base.RemotingHelper|RemotingHelper" }
                    : new string[0];
                new XDocument(new XElement("configuration",
                    new XElement("appSettings", new XAttribute("file", "../Data/product.config")),
                    new XElement("system.diagnostics", new XElement("trace", new XAttribute("autoflush", "true"), new XElement("listeners",
                        new XComment(new XElement("add", new XAttribute("name", "debug"), new XAttribute("type", "System.Diagnostics.TextWriterTraceListener"),
                            new XAttribute("initializeData", Path.Combine(product, service == "AVUpdater" ? "Logs" : service + "/Logs", service + ".log"))).ToString())))),
                    new XElement("system.runtime.remoting", new XElement("application",
                        new XElement("service", objects.Select(o => new XElement("wellknown", new XAttribute("mode", "Singleton"),
                            new XAttribute("type", o.Split('|')[0] + ", Stubs"), new XAttribute("objectUri", o.Split('|')[1])))),
                        new XElement("channels", new XElement("channel", new XAttribute("ref", "tcp"), new XAttribute("port", port), new XAttribute("bindTo", "127.0.0.1"),
                            new XElement("serverProviders", new XElement("formatter", new XAttribute("ref", "binary"), new XAttribute("typeFilterLevel", "Full")))))))))
                    .Save(program + ".exe.config");
            }
        }

        private static string ResolveLink(string path)
        {
            byte[] target = new byte[4096];
            int length = readlink(path, target, target.Length);
            return length > 0 ? Encoding.UTF8.GetString(target, 0, length) : path;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static void ProductFiles(string product, int modexch)
        {
            AppSettings(Path.Combine(product, "Data", "product.config"), "SourceArchives", "0");
            foreach (string service in Services)
            {
                AppSettings(Path.Combine(product, service, "Data", "product.config"), "QuarStorePath", Path.Combine(product, "EmailSecurity", "QuarStoreFB"));
            }

            string attendant = Path.Combine(product, "Attendant", "Data");
            new XElement("PlugIns",
                PlugIn(false, "bin\\MEC.Cassini.Host.dll"),
                PlugIn(false, "bin\\MEC.FailedMailsNotify.dll"),
                new XElement("PlugIn", new XAttribute("Enabled", "true"), new XElement("Name", "Actions"), new XElement("Path", "bin\\MEC.ActionServices.dll"))
            ).Save(Path.Combine(attendant, "ASettings.xml"));
            // Windows finds Data\ASettings.xml and Data\asettings.xml alike; here one links to the other.
            symlink("ASettings.xml", Path.Combine(attendant, "asettings.xml"));

            new XElement("Rules",
                Rule("Rule://exchenv/exchenv", "MODEXCH", modexch),
                Rule("Rule://general/<General>", "UIMODE", 0)
            ).Save(Path.Combine(attendant, "ConfigurationServices.xml"));

            new XElement("Antispam",
                new XElement("Roles", new XElement("Role", "HubTransport"), new XElement("Role", "Mailbox")),
                new XElement("QuarantinePath", Path.Combine(product, "Antispam", "Quarantine")),
                new XElement("QuarSiteId", 1),
                new XElement("Sites", new XElement("Site", new XAttribute("Id", 1), new XAttribute("Url", "http://mail.corp.local/MailSecurity/Quarantine"))),
                new XElement("MoveToExchange", new XAttribute("Username", @"CORP\mailmover"), new XAttribute("Password", "Mover#Pass1"))
            ).Save(Path.Combine(attendant, "Antispam.xml"));

            const string domain = "S-1-5-21-1004336348-1177238915-682003330-";
            new XElement("Users", new XAttribute("UsingActiveDirectory", true),
                User("User", domain + "500", "Administrator", @"CORP\Administrator", "administrator@corp.local", null),
                User("User", domain + "1105", "Alice Smith", @"CORP\alice", "Alice.Smith@corp.local", "alice"),
                User("User", domain + "1106", "Bob Jones", @"CORP\bob", "bob@corp.local", "bob"),
                User("User", domain + "1107", "Carol White", @"CORP\carol", "carol@corp.local", "carol"),
                User("User", null, "Alan Contact", null, "alan@partner.example", null),
                User("Group", domain + "1201", "Sales Team", @"CORP\Sales", null, null),
                User("Group", domain + "1203", "All Staff", @"CORP\Staff", "staff@corp.local", "staff")
            ).Save(Path.Combine(attendant, "Users.xml"));

            string wwwConf = Path.Combine(product, "WwwConf");
            File.WriteAllText(Path.Combine(wwwConf, "web.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <!-- The web interface hosted by IIS. -->\n  <system.web>\n    <authentication mode=\"Windows\" />\n  </system.web>\n</configuration>\n");
            File.WriteAllText(Path.Combine(wwwConf, "web.config.cassini"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <!-- The web interface hosted by the product's local web server. -->\n  <system.web>\n" +
                "    <authentication mode=\"Forms\">\n      <forms name=\".ME\" loginUrl=\"pages/Login.aspx\" path=\"/\" timeout=\"30\" />\n    </authentication>\n  </system.web>\n</configuration>\n");
            XNamespace client = "urn:mec:remoting-client-settings";
            new XElement(client + "RemotingClientSettings",
                Component(client, "SelraNix.ML.QSS.IQuarantineStore", BackendPort, "QuarantineStore"),
                Component(client, "SelraNix.ML.Quar.IQuar", BackendPort, "Quar")
            ).Save(Path.Combine(wwwConf, "RemotingClientSettings.xml"));
            File.WriteAllText(Path.Combine(product, "MEC.ConfigurationShortcut.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ShortcutSettings xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n  <HostId>0</HostId>\n</ShortcutSettings>\n");
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        private static void AppSettings(string file, string key, string value)
        {
            new XElement("appSettings", new XElement("add", new XAttribute("key", key), new XAttribute("value", value))).Save(file);
        }

        private static XElement PlugIn(bool enabled, string path)
        {
            return new XElement("PlugIn", new XAttribute("Enabled", enabled.ToString().ToLower()), new XElement("Path", path));
        }

        private static XElement Rule(string url, string name, int value)
        {
            return new XElement("Rule", new XAttribute("Url", url), new XElement("Value", new XAttribute("Name", name), value));
        }

        private static XElement User(string kind, string sid, string displayName, string username, string email, string alias)
        {
            return new XElement(kind, new[] { Attribute("Sid", sid), Attribute("DisplayName", displayName), Attribute("Username", username), Attribute("Email", email), Attribute("Alias", alias) }.Where(a => a != null));
        }

        private static XAttribute Attribute(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        private static XElement Component(XNamespace ns, string type, int port, string objectUri)
        {
            return new XElement(ns + "Component", new XElement(ns + "Type", type), new XElement(ns + "URL", string.Format("tcp://localhost:{0}/{1}", port, objectUri)));
        }

        /// <summary>
        /// An item of a quarantine store file.
        /// </summary>
        public static XElement Item(string id, int shortId, string user, string recipients, DateTime received, string server, string module, string subject, string sender)
        {
            return new XElement("Item", new XAttribute("Id", id), new XAttribute("ShortId", shortId), new XAttribute("User", user),
                new XAttribute("Recipients", recipients), new XAttribute("Received", received.ToString("s")), new XAttribute("Server", server),
                new XAttribute("Module", module), new XAttribute("Subject", subject), new XAttribute("Sender", sender));
        }

        /// <summary>
        /// Spam in the antispam quarantine, malware in the e-mail security store, and two saved
        /// search folders of the Backend.
        /// </summary>
        private static void Quarantine(string product)
        {
            DateTime now = DateTime.Now;
            DateTime today = now.AddMinutes(-5) < DateTime.Today ? DateTime.Today : now.AddMinutes(-5);
            new XElement("Quarantine",
                new XElement("User", new XAttribute("Id", "U1"), new XAttribute("Address", "alice@corp.local")),
                new XElement("User", new XAttribute("Id", "U2"), new XAttribute("Address", "bob@corp.local")),
                Item("{5C1F0E2A-0001-4D5B-9A10-3E6B1F2A0001}", 1, "U1", "alice@corp.local", today, "EXCH01", "2", "Cheap watches", "promo@deals.example"),
                Item("{5C1F0E2A-0002-4D5B-9A10-3E6B1F2A0002}", 2, "U2", "bob@corp.local", now.Date.AddDays(-1).AddHours(10), "EXCH01", "3", "Invoice 443", "billing@vendor.example"),
                Item("{5C1F0E2A-0003-4D5B-9A10-3E6B1F2A0003}", 3, "U1", "alice@corp.local;bob@corp.local", now.Date.AddDays(-3).AddHours(9), "", "2", "Lottery win", "lucky@lotto.example"),
                Item("{5C1F0E2A-0004-4D5B-9A10-3E6B1F2A0004}", 4, "U2", "bob@corp.local", now.Date.AddDays(-10).AddHours(14), "EXCH02", "5", "Invoice overdue", "billing@vendor.example"),
                Item("{5C1F0E2A-0005-4D5B-9A10-3E6B1F2A0005}", 5, "U1", "alice@corp.local", now.Date.AddDays(-40).AddHours(8), "EXCH01", "2", "Old newsletter", "news@letter.example")
            ).Save(Path.Combine(product, "Antispam", "Quarantine", "quarantine.xml"));
            new XElement("Quarantine",
                Item("{7D2A1B3C-0001-4E6F-8B20-4F7C2A3B0001}", 1, "", "alice@corp.local", today, "EXCH01", "1", "Invoice.zip", "promo@deals.example"),
                Item("{7D2A1B3C-0002-4E6F-8B20-4F7C2A3B0002}", 2, "", "bob@corp.local", now.Date.AddDays(-1).AddHours(11), "EXCH01", "1", "Document.exe", "billing@vendor.example"),
                Item("{7D2A1B3C-0003-4E6F-8B20-4F7C2A3B0003}", 3, "", "carol@corp.local", now.Date.AddDays(-12).AddHours(16), "EXCH02", "4", "Photos.scr", "friend@mail.example")
            ).Save(Path.Combine(product, "EmailSecurity", "QuarStoreFB", "quarantine.xml"));

            string promoMalware = new SelraNix.ML.QSS.QuarSimpleFilter("ItemSender", SelraNix.ML.QSS.FILTEROPERATORS.EQUAL, "promo@deals.example")
                .ToXml().ToString(SaveOptions.DisableFormatting);
            new XElement("SearchFolders",
                Folder("{A1B2C3D4-0001-4000-8000-000000000001}", "Alice", true, 7, promoMalware,
                    "<FilterDefinitionXML><Recipients><string>alice@corp.local</string></Recipients><CustomDateRange>All</CustomDateRange></FilterDefinitionXML>"),
                Folder("{A1B2C3D4-0002-4000-8000-000000000002}", "Invoices", false, 0, string.Empty,
                    "<FilterDefinitionXML><CustomDateRange>All</CustomDateRange><Subject>Invoice</Subject></FilterDefinitionXML>")
            ).Save(Path.Combine(product, "Backend", "Data", "SearchFolders.xml"));
        }

        /// <summary>
        /// A saved search folder of the Backend.
        /// </summary>
        public static XElement Folder(string id, string name, bool autoPurge, int interval, string filterDefString, string spamFilterDefString)
        {
            return new XElement("Folder", new XAttribute("Id", id), new XAttribute("Name", name), new XAttribute("AutoPurge", autoPurge),
                new XAttribute("AutoPurgeInterval", interval), new XElement("FilterDefString", filterDefString), new XElement("SpamFilterDefString", spamFilterDefString));
        }

        /// <summary>
        /// IIS with two web sites, the product's virtual directories on the first; Exchange's
        /// transport agents, all enabled.
        /// </summary>
        private static void Hosts(string product, string iis, string exchangeServer)
        {
            Directory.CreateDirectory(Path.Combine(iis, "config"));
            new XElement("sites",
                new XElement("site", new XAttribute("id", 1), new XAttribute("name", "Default Web Site"), new XAttribute("address", "http://mail.corp.local"),
                    VirtualDirectory("MailSecurity", Path.Combine(product, "WwwConf")),
                    VirtualDirectory("MailSecurity_Services", Path.Combine(product, "wwwservices")),
                    VirtualDirectory("MailSecurityRss", Path.Combine(product, "EmailSecurity", "WwwRss"))),
                new XElement("site", new XAttribute("id", 2), new XAttribute("name", "Intranet"), new XAttribute("address", "http://intranet.corp.local:8080"))
            ).Save(Path.Combine(iis, "config", "applicationHost.config"));

            Directory.CreateDirectory(Path.Combine(exchangeServer, "bin"));
            Directory.CreateDirectory(Path.Combine(exchangeServer, "TransportRoles", "Shared"));
            string[][] agents =
            {
                new[] { "GfiAsRtRoutedAgent", "SelraNix.ExchangeAgents.GfiAsRtRoutedAgentFactory" },
                new[] { "GfiAsRtSubmittedAgent", "SelraNix.ExchangeAgents.GfiAsRtSubmittedAgentFactory" },
                new[] { "GfiAsSmtp2Agent", "SelraNix.ExchangeAgents.GfiAsSmtp2AgentFactory" },
                new[] { "GfiAsSmtpAgent", "SelraNix.ExchangeAgents.GfiAsSmtpAgentFactory" },
                new[] { "GfiAvRoutingAgent", "MEC.ExchangeAgents.GfiAvRoutingAgentFactory" },
                new[] { "GfiAvSmtpAgent", "MEC.ExchangeAgents.GfiAvSmtpAgentFactory" },
                new[] { "Transport Rule Agent", "Microsoft.Exchange.MessagingPolicies.TransportRuleAgent.TransportRuleAgentFactory" },
            };
            new XElement("configuration", new XElement("mexRuntime", new XElement("agentList", agents.Select(a =>
                new XElement("agent", new XAttribute("name", a[0]), new XAttribute("classFactory", a[1]), new XAttribute("enabled", "true"))))))
                .Save(Path.Combine(exchangeServer, "TransportRoles", "Shared", "agents.config"));
        }

        private static XElement VirtualDirectory(string name, string physicalPath)
        {
            return new XElement("virtualDirectory", new XAttribute("name", name), new XAttribute("physicalPath", physicalPath));
        }

        private static void Values(string key, params object[] nameValues)
        {
            using (RegistryKey created = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(key))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    created.SetValue((string)nameValues[i], nameValues[i + 1]);
                }
            }
        }

        private static void Registry(string product, string exchange, string iis, string exchangeServer)
        {
            RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            foreach (string key in new[] { Suite, @"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns", ServicesKey + "MEC.Backend", ServicesKey + "MEC.Attendant",
                ServicesKey + "MEC.AVUpdater", ServicesKey + "MSExchangeIS" })
            {
                machine.DeleteSubKeyTree(key, false);
            }

            Values(@"SOFTWARE\GFI\MailEssentials", "Path", product);
            Values(Suite, "Path", product + "/");
            Values(Suite + @"\Config", "LogDir", product + "/Logs", "Debug", 0, "SourceArchives", 0);
            Values(Suite + @"\Setup", "ConfigVirtualDir", "MailSecurity", "IISWebSiteId", "1", "IISWebSiteUrl", "http://mail.corp.local/", "RssVirtualDir", "MailSecurityRss");
            foreach (string part in new[] { "WwwConf", "Backend", "Attendant", "ActionServices" })
            {
                Values(Suite + @"\" + part + @"\Config", "LogDir", product + "/" + part + "/Logs", "Debug", 0);
            }
            Values(Suite + @"\Antispam", "Path", product + "/Antispam/");
            Values(Suite + @"\Antispam\Config", "LogDir", product + "/Antispam/Logs", "Debug", 0, "usermode", "internal",
                "pftrainingurl", "tcp://localhost:9091/PFTraining", "pftrainurlews", "http://localhost:9091/PFTrainingEws",
                "tickmanurl", "tcp://localhost:9091/TickMan", "notifhlpurl", "tcp://localhost:9090/NotificationHelper");
            Values(Suite + @"\EmailSecurity", "Path", product + "/EmailSecurity/", "VirtualDir", "MailSecurity", "RssVirtualDir", "MailSecurityRss",
                "WebAddress", "http://mail.corp.local/MailSecurity", "RssWebAddress", "http://mail.corp.local/MailSecurityRss", "WebSiteNum", 1);
            Values(Suite + @"\EmailSecurity\Config", "LogDir", product + "/EmailSecurity/Logs", "Debug", 0);

            Values(@"SOFTWARE\Microsoft\InetStp", "InstallPath", iis);
            if (exchange == "2007" || exchange == "2010" || exchange == "2013")
            {
                string snapIn = exchange == "2007" ? "Microsoft.Exchange.Management.PowerShell.Admin" : "Microsoft.Exchange.Management.PowerShell.E2010";
                Values(@"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\" + snapIn, "ApplicationBase", exchangeServer + "/bin");
            }
            else if (exchange != "none")
            {
                Values(ServicesKey + "MSExchangeIS", "DisplayName", "Microsoft Exchange Information Store");
            }

            foreach (string service in Services)
            {
                Values(ServicesKey + "MEC." + service, "DisplayName", "MEC " + (service == "AVUpdater" ? "AV Updater" : service) + " Service",
                    "ImagePath", string.Format("{0}/{1}/Bin/MailEssentials.{1}.Service.exe", product, service));
            }
            Values(ServicesKey + "SMTPSVC", "DisplayName", "Simple Mail Transfer Protocol (SMTP)");
            Values(ServicesKey + "MSExchangeTransport", "DisplayName", "Microsoft Exchange Transport");
            Values(ServicesKey + "MSExchangeTransportLogSearch", "DisplayName", "Microsoft Exchange Transport Log Search", "DependOnService", new[] { "MSExchangeTransport" });
        }

        private static void DirectorySettings(string product, bool gfi)
        {
            File.WriteAllText(Path.Combine(product, "Data", "ADSettings.xml"), gfi
                ? DirectorySettingsXml("localhost", 50389, "gfisvc", "Gfi#Service1", true, true)
                : DirectorySettingsXml("localhost", 389, @"CORP\Administrator", "Admin#Pass1", false, true));
        }

        /// <summary>
        /// The text of Data/ADSettings.xml for a remote directory, its password written as the
        /// GFICrypto stand-in reads it.
        /// </summary>
        public static string DirectorySettingsXml(string server, int port, string username, string password, bool gfiDirectory, bool directDC)
        {
            return new XElement("ADSettings",
                new XElement("IsLocalAD", false),
                new XElement("RemoteAD",
                    new XElement("Server", server),
                    new XElement("Username", username),
                    new XElement("Password", Encrypt(password)),
                    new XElement("Port", port),
                    new XElement("IsSSL", false),
                    new XElement("DirectDC", directDC),
                    new XElement("IsGFIDirectory", gfiDirectory))
            ).ToString();
        }

        /// <summary>
        /// The settings password as the product writes it, for the GFICrypto stand-in to read.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("<settings-decryption-key>"));
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
            }
        }
    }
}
