/*
 * Tests turning e-mail processing off and on, clearing logs, and the account wizard. The helpers
 * read what the product changes: AgentsFile is the transport agents config and SitesFile the site
 * config, both two folders above the product folder. SmtpSinks lists the sink folders of the SMTP
 * bindings, and VirusScanLibrary reads a registry value. On the default 2013 install, switching
 * processing flips the agents' enabled flags. On the "2003" install it runs sink commands and sets
 * or removes the virus-scan library. Each processing test waits for the processing light and
 * buttons to settle, because the form updates them after the click returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LansaRio.Properties;
using Microsoft.Win32;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// E-mail processing on and off, clear logs and the Move to Exchange account.
    /// </summary>
    [Collection("Switchboard")]
    public class ProcessingTests
    {
        private const string VirusScanKey = @"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan";

        private static string AgentsFile
        {
            // Two GetDirectoryName calls climb from the product folder to the folder that holds
            // the agents and site configs.
            get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "ExchangeServer", "TransportRoles", "Shared", "agents.config"); }
        }

        private static string SitesFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "inetsrv", "config", "applicationHost.config"); }
        }

        /// <summary>
        /// Each sink path has its trailing slash trimmed before its last segment is taken as the
        /// name. The names are sorted so that comparisons do not depend on binding order, and a
        /// config without an smtpsvc element gives an empty list.
        /// </summary>
        private static string[] SmtpSinks()
        {
            XElement smtp = XDocument.Load(SitesFile).Root.Element("smtpsvc");
            return smtp == null ? new string[0] : smtp.Elements("binding").Select(b => Path.GetFileName(((string)b.Attribute("sink")).TrimEnd('/'))).OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Returns null when the key is missing as well as when it has no Library value.
        /// </summary>
        private static object VirusScanLibrary()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VirusScanKey))
            {
                return key == null ? null : key.GetValue("Library");
            }
        }

        [Fact]
        public void ProcessingOnExchange2013FollowsTheTransportAgents()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // The processing light turns green only after the form's own check, so the test
                // polls for it before clicking.
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Green");
                Switchboard.Click(ui, form, form.btnDisableProductProc);
                XElement[] agents = XDocument.Load(AgentsFile).Descendants("agent").ToArray();
                // Disabling sets six agents to false and leaves the last agent in the file
                // enabled.
                Assert.Equal(6, agents.Count(a => (string)a.Attribute("enabled") == "false"));
                Assert.Equal("true", (string)agents.Last().Attribute("enabled"));
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Red" && form.btnEnableProductProc.Enabled && !form.btnDisableProductProc.Enabled);

                Switchboard.Click(ui, form, form.btnEnableProductProc);
                // Enabling leaves no agent in the file disabled.
                Assert.DoesNotContain(XDocument.Load(AgentsFile).Descendants("agent"), a => (string)a.Attribute("enabled") == "false");
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Green" && form.btnDisableProductProc.Enabled);
            }
        }

        [Fact]
        public void ProcessingBeforeExchange2007RunsTheSinkCommandsAndTheVirusScanSwitch()
        {
            // The "2003" install uses the sink commands and the registry switch in place of
            // transport agents.
            Product.Install("2003");
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Green" && form.btnDisableProductProc.Enabled && !form.btnEnableProductProc.Enabled);
                Switchboard.Click(ui, form, form.btnDisableProductProc);
                // Disabling removes every SMTP binding, writes EmailSecurity's sinkadmin.ini,
                // removes the Library value and shows exactly one message.
                Assert.Empty(SmtpSinks());
                Assert.True(File.Exists(Product.Path("EmailSecurity", "sinkadmin.ini")));
                Assert.Null(VirusScanLibrary());
                Assert.Single(ui.Messages);
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Red" && form.btnEnableProductProc.Enabled && !form.btnDisableProductProc.Enabled);

                // Clearing the messages means the next count holds only the enable's own message.
                ui.Messages.Clear();
                Switchboard.Click(ui, form, form.btnEnableProductProc);
                // Enabling restores both sinks, writes a BindingGUID line to each product's sink
                // file, and points Library at the product's 64-bit scanner DLL.
                Assert.Equal(new[] { "Antispam", "EmailSecurity" }, SmtpSinks());
                Assert.Contains("BindingGUID=", File.ReadAllText(Product.Path("Antispam", "sinkadmin.exe.jdb")));
                Assert.Contains("BindingGUID=", File.ReadAllText(Product.Path("EmailSecurity", "sinkadmin.ini")));
                Assert.Equal(Product.Path("EmailSecurity", "vespa_x64.dll"), VirusScanLibrary());
                Assert.Single(ui.Messages);
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Green" && form.btnDisableProductProc.Enabled);
            }
        }

        [Fact]
        public void EnableBeforeExchange2007KeepsAnotherScannerAndStopsAtAFailingCommand()
        {
            Product.Install("2003");
            // Library is preset to another scanner so the test can show that a failed enable
            // leaves it alone.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VirusScanKey))
            {
                key.SetValue("Library", "/opt/OtherVendor/scanner.dll");
            }
            // Processing off: a binding that the SMTP service no longer holds turns the light red.
            XDocument iis = XDocument.Load(SitesFile);
            iis.Root.Element("smtpsvc").Elements("binding").Remove();
            iis.Save(SitesFile);
            // Deleting both sinkadmin.exe files makes each product's enable command fail.
            File.Delete(Product.Path("Antispam", "sinkadmin.exe"));
            File.Delete(Product.Path("EmailSecurity", "sinkadmin.exe"));
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.WaitFor(() => Screen.Light(form.picBoxProductProc) == "Red" && form.btnEnableProductProc.Enabled);
                Switchboard.Click(ui, form, form.btnEnableProductProc);
                // Skip(1) passes over the first message. The two after it are the enable errors,
                // one for each product.
                Assert.Equal(new[] { Resources.MSG_EnableME_Error, Resources.MSG_EnableMSEC_Error }, ui.Messages.Skip(1));
            }
            // After the failures no binding has been added and the other scanner's Library is
            // unchanged.
            Assert.Empty(SmtpSinks());
            Assert.Equal("/opt/OtherVendor/scanner.dll", VirusScanLibrary());
        }

        [Fact]
        public void AgentsCheckFailsOnlyForADisabledProductAgent()
        {
            Product.Install();
            // A 2013 PSCall checks the agents file, while the 2003 one below passes with the same
            // file.
            PSCall shell = new PSCall(MSExchangeInstalled.Exchange2013);
            XDocument agents = XDocument.Load(AgentsFile);
            // Disabling the last agent, which processing does not switch, leaves the check
            // passing.
            agents.Descendants("agent").Last().SetAttributeValue("enabled", "false");
            agents.Save(AgentsFile);
            Assert.True(shell.CheckAgents());

            // Disabling one of the product's agents by name makes the check fail.
            agents.Descendants("agent").First(a => (string)a.Attribute("name") == "GfiAvSmtpAgent").SetAttributeValue("enabled", "false");
            agents.Save(AgentsFile);
            Assert.False(shell.CheckAgents());
            Assert.True(new PSCall(MSExchangeInstalled.Exchange2003).CheckAgents());
        }

        [Fact]
        public void CommandListsResolveAgainstTheProductFoldersForThePlatform()
        {
            Product.Install("2003");
            MECProcesses lists;
            // MECProcesses.xml is read from the current folder, where Product.Install copies it.
            using (FileStream file = File.OpenRead("MECProcesses.xml"))
            {
                lists = (MECProcesses)new XmlSerializer(typeof(MECProcesses)).Deserialize(file);
            }
            // Init takes the program, Antispam and Email Security folders, here short paths so
            // that the resolved arguments are easy to read.
            lists.Init("/p/", "/p/Antispam/", "/p/Email Security/");
            // The argument's file name is joined to the product's folder and quoted, so a folder
            // with a space still reads as one argument.
            Assert.Equal("/install \"/p/Antispam/sinkadmin.exe.jdb\"", lists.Resolve(lists.EnableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME).Single().Argument);
            Assert.Equal("/uninstall \"/p/Email Security/sinkadmin.ini\"", lists.Resolve(lists.DisableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC).Single().Argument);
            // Setting ResolveArg to 0 on this entry leaves its argument as written, with no folder
            // added.
            lists.EnableMSECIISx64[0].ResolveArg = 0;
            Assert.Equal("/install sinkadmin.ini", lists.Resolve(lists.EnableMSECIISx64, MECProcesses.GFIPRODUCT.MSEC).Single().Argument);
            // With the product given as the bare number 3, the argument comes back without a
            // folder, like the entry above with resolution turned off.
            Assert.Equal("/install sinkadmin.ini", lists.Resolve(lists.EnableMSECNonE2K7x86, (MECProcesses.GFIPRODUCT)3).Single().Argument);

            // GetPlatform follows the bitness of the operating system.
            Assert.Equal(Environment.Is64BitOperatingSystem ? Platform.X64 : Platform.X86, new Helpers().GetPlatform());
        }

        [Fact]
        public void ClearLogsEmptiesTheSevenLogFolders()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                Switchboard.Click(ui, form, form.btnClearLogs);
            }
            // After Clear Logs, no file is left under any Logs folder in the product.
            Assert.Empty(Directory.GetFiles(Product.Folder, "*", SearchOption.AllDirectories).Where(f => f.Contains("/Logs/")));

            Product.Install();
            // With the Attendant's Logs folder gone, DeleteDebugLogs still returns true and still
            // removes the top-level debug.log.
            Directory.Delete(Product.Path("Attendant", "Logs"), true);
            Assert.True(new Helpers().DeleteDebugLogs());
            Assert.False(File.Exists(Product.Path("Logs", "debug.log")));
        }

        [Fact]
        public void SpecifyUserAccountStoresTheWizardsAccountAndShowsIt()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // wait is false because the wizard's dialog is modal and would block the click's
                // return.
                Switchboard.Click(ui, form, form.btnMteSpecifyUserAccount, wait: false);
                // The wizard's dialog is answered as a user would: the user name replaces the
                // selected one, then the password.
                Xdotool("search --sync --name \"Move to Exchange account\" windowfocus --sync");
                // The domain and user are typed separately, with the backslash sent as a key name.
                Xdotool("type CORP");
                Xdotool("key backslash");
                Xdotool("type bob");
                Xdotool("key Tab");
                Xdotool("type Bob#Pass1");
                Xdotool("key Return");
                // The username label changes only after the wizard finishes, so the wait is up to
                // 60.
                ui.WaitFor(() => form.lbMtEUsername.Text == @"CORP\bob", 60);
            }
            // The password is stored as an attribute of the MoveToExchange element in the
            // Attendant's Antispam.xml.
            XElement account = XDocument.Load(Product.Path("Attendant", "Data", "Antispam.xml")).Root.Element("MoveToExchange");
            Assert.Equal("Bob#Pass1", (string)account.Attribute("Password"));
        }

        private static void Xdotool(string arguments)
        {
            // Each xdotool command must finish within 30 seconds and exit with 0, so a missing
            // window fails the test rather than hanging it.
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                Assert.True(xdotool.WaitForExit(30000));
                Assert.Equal(0, xdotool.ExitCode);
            }
        }
    }
}
