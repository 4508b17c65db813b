/*
 * Checks the values that Helpers, UIModeSettings and FailedMailsNotifyOption derive from the
 * installed product's rule file, ini file, config files and attendant service. Rule and StorePaths
 * edit the product's files in place, so each later step in a test sees all the earlier edits.
 * Every test but the plug-in one starts from a fresh Product.Install.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml.Linq;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The rules the settings load rests on.
    /// </summary>
    [Collection("Switchboard")]
    public class LoadRuleTests
    {
        /// <summary>
        /// Rewrites the Value child of every Rule element whose Url attribute matches, and writes
        /// the value through ToString, so 1 is stored as "1". If no rule matches, the file is saved
        /// unchanged. A matching rule with no Value element would throw.
        /// </summary>
        private static void Rule(string url, string name, object value)
        {
            string file = Product.Path("Attendant", "Data", "ConfigurationServices.xml");
            XDocument rules = XDocument.Load(file);
            foreach (XElement rule in rules.Root.Elements("Rule"))
            {
                if ((string)rule.Attribute("Url") == url)
                {
                    rule.Element("Value").Value = value.ToString();
                }
            }
            rules.Save(file);
        }

        [Fact]
        public void ModExchMapsToTheExchangeVersion()
        {
            Product.Install();
            // Pairs by index with versions: 0 IIS, 1 Exchange2000, 2 Exchange2003, 3 Exchange2007,
            // 4 Exchange2010, 5 Exchange2013, 7 Exchange2010, and -3 IIS.
            int[] values = { 0, 1, 2, 3, 4, 5, 7, -3 };
            MSExchangeInstalled[] versions = { MSExchangeInstalled.IIS, MSExchangeInstalled.Exchange2000, MSExchangeInstalled.Exchange2003, MSExchangeInstalled.Exchange2007,
                MSExchangeInstalled.Exchange2010, MSExchangeInstalled.Exchange2013, MSExchangeInstalled.Exchange2010, MSExchangeInstalled.IIS };
            for (int i = 0; i < values.Length; i++)
            {
                Rule("Rule://exchenv/exchenv", "MODEXCH", values[i]);
                // A new Helpers is built on each pass, so every rule value is read afresh.
                Assert.Equal(versions[i], new Helpers().SetExchangeInstalled());
            }
            using (ServiceController attendant = new ServiceController("MEC.Attendant"))
            {
                attendant.Stop();
                attendant.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            // With the attendant stopped, the same call gives Error, so the result depends on the
            // running service and not just on the file.
            Assert.Equal(MSExchangeInstalled.Error, new Helpers().SetExchangeInstalled());
        }

        [Fact]
        public void RegistryKeyIniGivesTheKeysAndFolders()
        {
            Product.Install();
            Helpers given = new Helpers();
            Assert.Equal(@"SOFTWARE\LANDETRO\MailSecurity\Antispam", given.ProductRegKeyAS);
            // Folders come back with a trailing slash, and registry keys without one.
            Assert.Equal(Product.Folder + "/Antispam/", given.ProductFolderAS);
            Assert.Equal("EmailSecurity", given.ProductNameESEC);
            Assert.Equal(Product.Folder + "/Backend/", given.ProductFolderBackend);

            // This ini names only the base key. The section keys then default to that base plus
            // the section name, for example the base plus \EmailSecurity, with matching folders
            // under Product.Folder.
            File.WriteAllText("registrykey.ini", "[registrykey]\nusekey=SOFTWARE\\LANDETRO\\MailSecurity\n");
            Helpers defaults = new Helpers();
            Assert.Equal(@"SOFTWARE\LANDETRO\MailSecurity\Antispam", defaults.ProductRegKeyAS);
            Assert.Equal(Product.Folder + "/Antispam/", defaults.ProductFolderAS);
            Assert.Equal(@"SOFTWARE\LANDETRO\MailSecurity\EmailSecurity", defaults.ProductRegKeyESEC);
            Assert.Equal(Product.Folder + "/EmailSecurity/", defaults.ProductFolderESEC);

            File.Delete("registrykey.ini");
            Helpers none = new Helpers();
            // With no ini file, the folder and key are empty strings, not null.
            Assert.Equal(string.Empty, none.ProductFolder);
            Assert.Equal(string.Empty, none.ProductRegKey);
        }

        /// <summary>
        /// A null msec writes an empty appSettings, so product.config has no QuarStorePath. The
        /// Antispam.xml QuarantinePath is always overwritten.
        /// </summary>
        private static void StorePaths(string msec, string me)
        {
            File.WriteAllText(Product.Path("Backend", "Data", "product.config"),
                msec == null ? "<appSettings />" : string.Format("<appSettings><add key=\"QuarStorePath\" value=\"{0}\" /></appSettings>", msec));
            string antispam = Product.Path("Attendant", "Data", "Antispam.xml");
            XDocument settings = XDocument.Load(antispam);
            settings.Root.Element("QuarantinePath").Value = me;
            settings.Save(antispam);
        }

        [Fact]
        public void QuarantineStoreRootsMatchOrFallBackToTheProduct()
        {
            Product.Install();
            Helpers helpers = new Helpers();
            string msec, me, root;
            bool match;

            Assert.True(helpers.GetQuarantineStorePath(out msec, out me, out root, out match));
            // Default install: msec is EmailSecurity/QuarStoreFB, me is Antispam/Quarantine, and
            // the root is the product folder with a trailing slash.
            Assert.Equal(new[] { Product.Path("EmailSecurity", "QuarStoreFB"), Product.Path("Antispam", "Quarantine"), Product.Folder + "/" }, new[] { msec, me, root });
            Assert.True(match);

            StorePaths("/srv/stores/MailSecurity/QuarStoreFB/", "/srv/stores/MailEssentials/Quarantine");
            Assert.True(helpers.GetQuarantineStorePath(out msec, out me, out root, out match));
            // The trailing slash is trimmed from msec. Both paths sit two levels below
            // /srv/stores, which becomes the root, so they match.
            Assert.Equal(new[] { "/srv/stores/MailSecurity/QuarStoreFB", "/srv/stores" }, new[] { msec, root });
            Assert.True(match);

            StorePaths(null, "/srv/other/Antispam/Quarantine");
            Assert.True(helpers.GetQuarantineStorePath(out msec, out me, out root, out match));
            // With no QuarStorePath, msec falls back to the product's folder and the root to
            // Product.Folder plus "/". The method still returns true, but me lies elsewhere, so
            // match is false.
            Assert.Equal(new[] { Product.Path("EmailSecurity", "QuarStoreFB"), "/srv/other/Antispam/Quarantine", Product.Folder + "/" }, new[] { msec, me, root });
            Assert.False(match);
        }

        [Fact]
        public void UIModeComesFromTheServiceAndTheConfigFiles()
        {
            Product.Install();
            Helpers helpers = new Helpers();
            UIModeSettings ui = new UIModeSettings();
            // The default rules resolve to IIS mode, with the loaded directories, address and site
            // number 1.
            Assert.True(ui.ResolveSettings(helpers));
            Assert.True(ui.IISUIModeLoad && !ui.LocalUIModeLoad);
            Assert.Equal(new object[] { "MailSecurity", "MailSecurityRss", "http://mail.corp.local/MailSecurity", 1 },
                new object[] { ui.VirtualDirLoad, ui.RssVirtualDirLoad, ui.WebAddressLoad, ui.WebSiteNumLoad });

            Rule("Rule://general/<General>", "UIMODE", 1);
            // With UIMODE 1, resolving fails while WwwConf holds web.config.cassini, and succeeds
            // in local mode once that file is named web.config.iis.
            Assert.False(ui.ResolveSettings(helpers));
            File.Move(Product.Path("WwwConf", "web.config.cassini"), Product.Path("WwwConf", "web.config.iis"));
            Assert.True(ui.ResolveSettings(helpers));
            Assert.True(ui.LocalUIModeLoad && !ui.IISUIModeLoad);

            Rule("Rule://general/<General>", "UIMODE", 2);
            // UIMODE 2 is refused. Back at 1, deleting web.config makes resolving fail again.
            Assert.False(ui.ResolveSettings(helpers));
            Rule("Rule://general/<General>", "UIMODE", 1);
            File.Delete(Product.Path("WwwConf", "web.config"));
            Assert.False(ui.ResolveSettings(helpers));
        }

        [Fact]
        public void FailedMailsNotifyIsThePlugInsEnabledFlag()
        {
            string file = Path.GetTempFileName();
            // Only the entry whose Path names MEC.FailedMailsNotify.dll counts, even with BIN in
            // capitals, a comment node before it and a Name element first. The other entry's
            // Enabled="true" is ignored.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><PlugIns><!-- plug-ins --><PlugIn Enabled=\"true\"><Path>bin\\Other.dll</Path></PlugIn>" +
                "<PlugIn Enabled=\"false\"><Name>Notify</Name><Path>BIN\\MEC.FailedMailsNotify.dll</Path></PlugIn></PlugIns>");
            FailedMailsNotifyOption option = new FailedMailsNotifyOption { ASettingsFilePath = file };
            Assert.False(option.GetOption());

            Assert.True(option.SetOption(true));
            Assert.True(option.GetOption());
            Assert.Equal("true", (string)XDocument.Load(file).Root.Elements("PlugIn").Last().Attribute("Enabled"));

            File.WriteAllText(file, "<?xml version=\"1.0\"?><PlugIns><PlugIn Enabled=\"true\"><Path>bin\\Other.dll</Path></PlugIn></PlugIns>");
            // Without that entry, SetOption reports failure and GetOption reads false.
            Assert.False(option.SetOption(true));
            Assert.False(option.GetOption());
            File.Delete(file);
        }
    }
}
