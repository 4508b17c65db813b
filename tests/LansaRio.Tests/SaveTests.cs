/*
 * Tests Apply and OK. Each test installs the product afresh, opens the form with its checks done,
 * sets controls on the UI thread and saves through Switchboard.Save. It then reads the 32-bit
 * registry view, the product's XML configs and its folders to see where each setting went, and
 * reads the reloaded form to see that the setting shows. Some settings depend on the install:
 * keep-copy goes to a config file or to the registry. The UI mode moves virtual directories and
 * plug-in state between the site and the local web server. The quarantine store moves or merges
 * folders, and a remoting port switch rewrites every place that names the port and undoes all of
 * it when any step fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LansaRio.Properties;
using Microsoft.Win32;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// Apply and OK save each setting where the product keeps it, restarting the services.
    /// </summary>
    [Collection("Switchboard")]
    public class SaveTests
    {
        private static object Value(string key, string name)
        {
            // Reads through the 32-bit registry view and returns the raw value, so a DWORD
            // compares as an int and a string value as a string. A missing key throws here rather
            // than returning null.
            using (RegistryKey opened = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(key))
            {
                return opened.GetValue(name);
            }
        }

        [Fact]
        public void DebugLoggingGoesToEveryProductKeyAndConfig()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.Run(() => form.chkEnableDebug.Checked = true);
                Switchboard.Save(ui, form);

                // The empty string stands for the base key, so the base key and six subkeys each
                // get Debug set to 1 under Config.
                foreach (string key in new[] { "", @"\Antispam", @"\EmailSecurity", @"\ActionServices", @"\Attendant", @"\Backend", @"\WwwConf" })
                {
                    Assert.Equal(1, Value(@"SOFTWARE\LANDETRO\MailSecurity" + key + @"\Config", "Debug"));
                }
                // The Backend service's config gets a single listener named debug, and its log
                // file is created.
                XElement listeners = XDocument.Load(Product.Path("Backend", "Bin", "MailEssentials.Backend.Service.exe.config")).Descendants("listeners").Single();
                Assert.Equal("debug", (string)listeners.Element("add").Attribute("name"));
                Assert.True(File.Exists(Product.Path("Backend", "Logs", "Backend.log")));
                Assert.True(ui.Run(() => form.chkEnableDebug.Checked));
                // Only the first line of the single message, up to the first carriage return, is
                // compared with the restart text.
                Assert.Equal(Resources.MSG_RestartSvc, ui.Messages.Single().Split('\r')[0]);
            }
        }

        [Fact]
        public void KeepEmailCopyGoesToProductConfigFromExchange2007AndToTheRegistryBefore()
        {
            // Each pass reinstalls, so the 2003 pass does not see the 2013 pass's saved values.
            foreach (string exchange in new[] { "2013", "2003" })
            {
                Product.Install(exchange);
                using (UiThread ui = UiThread.Begin())
                {
                    SwitchBoardForm form = Switchboard.OpenChecked(ui);
                    ui.Run(() => form.chkKeepCopy.Checked = true);
                    Switchboard.Save(ui, form);
                    Assert.True(ui.Run(() => form.chkKeepCopy.Checked));
                }
                string config = (string)XDocument.Load(Product.Path("Data", "product.config")).Root.Element("add").Attribute("value");
                // On 2013 the config holds "1" and the registry 0; on 2003 it is the other way
                // round. The registry value is a DWORD and the config value a string.
                Assert.Equal(exchange == "2013" ? new object[] { "1", 0 } : new object[] { "0", 1 }, new[] { config, Value(@"SOFTWARE\LANDETRO\MailSecurity\Config", "SourceArchives") });
            }
        }

        [Fact]
        public void FailedMailsNotifyGoesToTheAttendantsPlugIn()
        {
            Product.Install();
            string plugIns = Product.Path("Attendant", "Data", "ASettings.xml");
            XDocument commented = XDocument.Load(plugIns);
            // A comment placed first under the root means the save has to find the plug-in among
            // nodes that are not elements.
            commented.Root.AddFirst(new XComment(" plug-ins "));
            commented.Save(plugIns);
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.Run(() => form.chkFMNotify.Checked = true);
                Switchboard.Save(ui, form);
                Assert.True(ui.Run(() => form.chkFMNotify.Checked));
            }
            // The plug-in is found by the file its Path ends with, so its position in the file
            // does not matter.
            XElement plugIn = XDocument.Load(plugIns).Root.Elements("PlugIn").Single(p => ((string)p.Element("Path")).EndsWith("FailedMailsNotify.dll"));
            Assert.Equal("true", (string)plugIn.Attribute("Enabled"));
        }

        private static string[] VirtualDirectories()
        {
            string sites = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "inetsrv", "config", "applicationHost.config");
            // Reads the names of the first site's virtual directories.
            return XDocument.Load(sites).Root.Elements("site").First().Elements("virtualDirectory").Select(d => (string)d.Attribute("name")).ToArray();
        }

        /// <summary>
        /// Four values mark which UI mode is set: the Cassini plug-in's Enabled flag, the
        /// web.config mode ("cassini" when the file contains "Forms"), the shortcut's HostId, and
        /// the value of the last rule in ConfigurationServices.xml.
        /// </summary>
        private static string[] UIState()
        {
            XElement cassini = XDocument.Load(Product.Path("Attendant", "Data", "ASettings.xml")).Root.Elements("PlugIn").Single(p => ((string)p.Element("Path")).EndsWith("Cassini.Host.dll"));
            return new[]
            {
                (string)cassini.Attribute("Enabled"),
                File.ReadAllText(Product.Path("WwwConf", "web.config")).Contains("Forms") ? "cassini" : "iis",
                (string)XDocument.Load(Product.Path("MEC.ConfigurationShortcut.xml")).Root.Element("HostId"),
                XDocument.Load(Product.Path("Attendant", "Data", "ConfigurationServices.xml")).Root.Elements("Rule").Last().Element("Value").Value,
            };
        }

        [Fact]
        public void UIModeMovesBetweenIISAndTheLocalWebServer()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // Choosing the local web server means the quarantine directory leaves the site,
                // while the services and RSS directories stay.
                ui.Run(() => form.radioBtnCassini.Checked = true);
                Switchboard.Save(ui, form);
                Assert.Equal(new[] { "MailSecurity_Services", "MailSecurityRss" }, VirtualDirectories());
                Assert.Equal(new[] { "true", "cassini", "1", "1" }, UIState());
                // The site's web.config is kept as web.config.iis, and a warning names the local
                // mode.
                Assert.True(File.Exists(Product.Path("WwwConf", "web.config.iis")));
                Assert.Contains(Resources.MSG_UIModeLocal_Warn, ui.Messages);
                // After the reload the local option is still selected and the site settings group
                // is disabled.
                Assert.True(ui.Run(() => form.radioBtnCassini.Checked && !form.groupBxIISConfig.Enabled));

                ui.Messages.Clear();
                ui.Run(() =>
                {
                    // Switching back with new names must create Quarantine2, its _Services
                    // directory and Rss2.
                    form.radioBtnIIS.Checked = true;
                    form.txtBxVirtualDir.Text = "Quarantine2";
                    form.txtBxRssVirtualDir.Text = "Rss2";
                });
                Switchboard.Save(ui, form);
                // The names are sorted because the order of the site's directories is not fixed.
                Assert.Equal(new[] { "Quarantine2", "Quarantine2_Services", "Rss2" }, VirtualDirectories().OrderBy(d => d));
                Assert.Equal(new[] { "false", "iis", "0", "0" }, UIState());
                // The registry gets both directory names and both web addresses, each built from
                // the site's host and the new name.
                Assert.Equal(new object[] { "Quarantine2", "Rss2", "http://mail.corp.local/Quarantine2", "http://mail.corp.local/Rss2" },
                    new[] { "VirtualDir", "RssVirtualDir", "WebAddress", "RssWebAddress" }.Select(v => Value(@"SOFTWARE\LANDETRO\MailSecurity\EmailSecurity", v)));
                Assert.Contains(Resources.MSG_PublicUrl_Wrn, ui.Messages);
                // The address box reloads as the new quarantine address.
                Assert.Equal("http://mail.corp.local/Quarantine2", ui.Run(() => form.txtBxIISAddress.Text));
            }
        }

        [Fact]
        public void QuarantineStoreMovesToTheNewFolder()
        {
            Product.Install();
            // A folder with a unique name keeps runs from sharing a target.
            string target = Path.Combine(Path.GetTempPath(), "quarstore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            // The quarantine file is read before the move so the copy can be compared byte for
            // byte.
            string spam = File.ReadAllText(Product.Path("Antispam", "Quarantine", "quarantine.xml"));
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.Run(() => form.txtBxQuarStoreLocation.Text = target);
                Switchboard.Save(ui, form);
                Assert.Equal(target, ui.Run(() => form.txtBxQuarStoreLocation.Text));
            }
            // The Antispam store keeps its content in the new place, the EmailSecurity store is
            // copied too, and both old folders are left empty.
            Assert.Equal(spam, File.ReadAllText(Path.Combine(target, "Antispam", "Quarantine", "quarantine.xml")));
            Assert.True(File.Exists(Path.Combine(target, "EmailSecurity", "QuarStoreFB", "quarantine.xml")));
            Assert.Empty(Directory.GetFileSystemEntries(Product.Path("Antispam", "Quarantine")));
            Assert.Empty(Directory.GetFileSystemEntries(Product.Path("EmailSecurity", "QuarStoreFB")));
            foreach (string service in new[] { "Backend", "Attendant" })
            {
                // Both services' product.config point to the new EmailSecurity store.
                Assert.Equal(Path.Combine(target, "EmailSecurity", "QuarStoreFB"), (string)XDocument.Load(Product.Path(service, "Data", "product.config")).Root.Element("add").Attribute("value"));
            }
            // The Antispam store's new path goes to QuarantinePath in the Attendant's
            // Antispam.xml.
            Assert.Equal(Path.Combine(target, "Antispam", "Quarantine"), (string)XDocument.Load(Product.Path("Attendant", "Data", "Antispam.xml")).Root.Element("QuarantinePath"));
            Directory.Delete(target, true);
        }

        [Fact]
        public void QuarantineStoresInTwoPlacesAreUpgradedToOne()
        {
            Product.Install();
            // The old EmailSecurity store is placed under a separate temporary MailSecurity
            // folder.
            string old = Path.Combine(Path.GetTempPath(), "quarold-" + Guid.NewGuid().ToString("N"), "MailSecurity", "QuarStoreFB");
            Directory.CreateDirectory(old);
            File.Copy(Product.Path("EmailSecurity", "QuarStoreFB", "quarantine.xml"), Path.Combine(old, "quarantine.xml"));
            foreach (string service in new[] { "Backend", "Attendant" })
            {
                // Both services are pointed at that folder, so the stores sit in two places and
                // the form opens with the upgrade tab.
                File.WriteAllText(Product.Path(service, "Data", "product.config"), "<appSettings><add key=\"QuarStorePath\" value=\"" + old + "\" /></appSettings>");
            }
            string target = Path.Combine(Path.GetTempPath(), "quarnew-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                Assert.True(ui.Run(() => form.tabcontrol.Contains(form.tabPageQuarantineUpgrade)));
                ui.Run(() =>
                {
                    form.txtBxQuarStoreLocationUpgrade.Text = target;
                    // A click, as the user's, checks the box and raises Click.
                    typeof(System.Windows.Forms.Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(form.chkUpgradeFromMe_Msec, new object[] { EventArgs.Empty });
                });
                Switchboard.Save(ui, form);
                // After the save the upgrade tab gives way to the ordinary quarantine tab, which
                // now shows the target.
                Assert.True(ui.Run(() => form.tabcontrol.Contains(form.tabPageQuarantine) && form.txtBxQuarStoreLocation.Text == target));
            }
            Assert.True(File.Exists(Path.Combine(target, "EmailSecurity", "QuarStoreFB", "quarantine.xml")));
            Assert.True(File.Exists(Path.Combine(target, "Antispam", "Quarantine", "quarantine.xml")));
            // The old folder is emptied, and both stores end up under the single target.
            Assert.Empty(Directory.GetFileSystemEntries(old));
            Assert.Equal(Path.Combine(target, "EmailSecurity", "QuarStoreFB"), (string)XDocument.Load(Product.Path("Backend", "Data", "product.config")).Root.Element("add").Attribute("value"));
            Directory.Delete(target, true);
        }

        [Fact]
        public void QuarantinePublicUrlGoesToTheAntispamService()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.Run(() => form.txtBxQuarPublicURL.Text = "https://quarantine.corp.local/review");
                Switchboard.Save(ui, form);
                Assert.Equal("https://quarantine.corp.local/review", ui.Run(() => form.txtBxQuarPublicURL.Text));
            }
            // The public URL is saved as the Url attribute of the single Site element in the
            // Attendant's Antispam.xml.
            Assert.Equal("https://quarantine.corp.local/review", (string)XDocument.Load(Product.Path("Attendant", "Data", "Antispam.xml")).Descendants("Site").Single().Attribute("Url"));
        }

        [Fact]
        public void RemotingPortSwitchMovesTheServiceAndRollsBackOnFailure()
        {
            Product.Install();
            string attendantConfig = Product.Path("Attendant", "Bin", "MailEssentials.Attendant.Service.exe.config");
            // Reads the port of the single channel in the Attendant service's config.
            Func<string> channelPort = () => (string)XDocument.Load(attendantConfig).Descendants("channel").Single().Attribute("port");
            // The file may list more services than the three whose ports are edited.
            XDocument ports = XDocument.Load("RemotingPorts.xml");
            // A copy of the last RemotingPort entry is appended, so the list holds an entry past
            // the three that are edited.
            ports.Root.Element("PortList").Add(ports.Root.Element("PortList").Elements("RemotingPort").Last());
            ports.Save("RemotingPorts.xml");
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // The Attendant's port changes from its installed value to 9095.
                ui.Run(() => form.txtBxPortAttend.Text = "9095");
                Switchboard.Save(ui, form);
                // The switch rewrites the service's channel, the registry's pftrainingurl,
                // RemotingPorts.xml and the program's own config.
                Assert.Equal("9095", channelPort());
                Assert.Equal("tcp://localhost:9095/PFTraining", Value(@"SOFTWARE\LANDETRO\MailSecurity\Antispam\Config", "pftrainingurl"));
                Assert.Contains("<PORT>9095</PORT>", File.ReadAllText("RemotingPorts.xml"));
                Assert.Contains("tcp://localhost:9095/ConfigurationService", File.ReadAllText(Product.Path("SwitchBoard", "LansaRio.exe.config")));
                // After the reload the box shows 9095 and the Attendant's light is green, and no
                // .rpc files remain in the Attendant's Bin.
                Assert.Equal(new[] { "9095", "Green" }, ui.Run(() => new[] { form.txtBxPortAttend.Text, Screen.Light(form.picBoxAttendant) }));
                Assert.Empty(Directory.GetFiles(Product.Path("Attendant", "Bin"), "*.rpc"));

                // A registry URL that cannot be read stops the switch, and every change is undone.
                using (RegistryKey config = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\MailSecurity\Antispam\Config", true))
                {
                    // A tickmanurl that is not a URL cannot be rewritten, so the next switch fails
                    // partway.
                    config.SetValue("tickmanurl", "not a URL");
                }
                ui.Messages.Clear();
                ui.Run(() => form.txtBxPortAttend.Text = "9096");
                Switchboard.Save(ui, form);
                // The channel, the registry URL and the port list all stay at 9095, meaning the
                // earlier steps were undone.
                Assert.Equal("9095", channelPort());
                Assert.Equal("tcp://localhost:9095/PFTraining", Value(@"SOFTWARE\LANDETRO\MailSecurity\Antispam\Config", "pftrainingurl"));
                Assert.Contains("<PORT>9095</PORT>", File.ReadAllText("RemotingPorts.xml"));
                // The rollback message is shown, and the form still shows 9095 with a green light.
                Assert.Contains(Resources.MSG_ServiceRunPortRefused_RollbackErr, ui.Messages);
                Assert.Equal(new[] { "9095", "Green" }, ui.Run(() => new[] { form.txtBxPortAttend.Text, Screen.Light(form.picBoxAttendant) }));
            }
        }

        [Fact]
        public void ClosingWaitsForTheSaveAndOkSavesAndCloses()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                ui.Run(() =>
                {
                    form.chkKeepCopy.Checked = true;
                    // PerformClick starts Apply on the UI thread, and the save goes on after it
                    // returns.
                    form.btnApply.PerformClick();
                });
                // Cancel is disabled while the save runs, which marks the save as under way.
                ui.WaitFor(() => !form.btnCancel.Enabled);
                // Closing during the save is refused, so the form is not disposed.
                ui.Run(() => form.Close());
                Assert.False(ui.Run(() => form.IsDisposed));

                // The test waits up to 300 for Cancel to be enabled again and the AV Updater label
                // to be filled, which marks the save and reload as done.
                ui.WaitFor(() => form.btnCancel.Enabled && form.lblPortAVUpdater.Text == "AV Updater Service", 300);
                ui.Run(() => form.chkFMNotify.Checked = true);
                // With ok set, Save clicks OK, which saves and then closes and disposes the form.
                Switchboard.Save(ui, form, ok: true);
                Assert.True(ui.Run(() => form.IsDisposed));
            }
            // The second plug-in entry in ASettings.xml is enabled after OK.
            Assert.Equal("true", (string)XDocument.Load(Product.Path("Attendant", "Data", "ASettings.xml")).Root.Elements("PlugIn").ElementAt(1).Attribute("Enabled"));
        }
    }
}
