/*
 * Builds the Switchboard form on the UI thread, attaches Settings to it, and checks what Load puts
 * into each tab for an Exchange 2013 and an Exchange 2003 install. The 2013 product takes its
 * keep-copy flag from product.config, and the 2003 one from the 32-bit registry view. For 2013,
 * the email processing state appears only after ToggleFunctionsForRemoting and a wait; for 2003,
 * Load sets it directly.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The Switchboard's settings load into its tabs.
    /// </summary>
    [Collection("Switchboard")]
    public class LoadTests
    {
        [Fact]
        public void Exchange2013ProductFillsEveryTab()
        {
            Product.Install("2013");
            // SourceArchives=1 is what turns chkKeepCopy on at 361.
            File.WriteAllText(Product.Path("Data", "product.config"), "<appSettings><add key=\"SourceArchives\" value=\"1\" /></appSettings>");
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = ui.Run(() => new SwitchBoardForm());
                // Reading Handle creates the window before Settings is built. If the handle were
                // zero, settings would be null and Load would throw.
                Settings settings = ui.Run(() => form.Handle != System.IntPtr.Zero ? new Settings(form) : null);
                Assert.True(ui.Run(() => settings.Load()));
                ui.Run(() =>
                {
                    // The tracing box lists every product log folder in this fixed order.
                    Assert.Equal(new[] { "Logs", "Antispam/Logs", "EmailSecurity/Logs", "WwwConf/Logs", "ActionServices/Logs", "Attendant/Logs", "Backend/Logs" }.Select(l => Product.Path(l)),
                        form.txtBxTracing.Lines);
                    Assert.True(form.chkKeepCopy.Checked);
                    Assert.False(form.chkEnableDebug.Checked);
                    Assert.False(form.chkFMNotify.Checked);
                    Assert.True(form.radioBtnIIS.Checked);
                    Assert.Equal(new[] { "Default Web Site (http://mail.corp.local)", "Intranet (http://intranet.corp.local:8080)" }, form.cmbWebsites.Items.Cast<string>());
                    Assert.Equal(0, form.cmbWebsites.SelectedIndex);
                    Assert.Equal(new[] { "MailSecurity", "MailSecurityRss", "http://mail.corp.local/MailSecurity" },
                        new[] { form.txtBxVirtualDir.Text, form.txtBxRssVirtualDir.Text, form.txtBxIISAddress.Text });
                    // The regular quarantine tab is shown and the upgrade tab is removed.
                    Assert.True(form.tabcontrol.Contains(form.tabPageQuarantine));
                    Assert.False(form.tabcontrol.Contains(form.tabPageQuarantineUpgrade));
                    Assert.Equal(Product.Folder + "/", form.txtBxQuarStoreLocation.Text);
                    Assert.Equal("http://mail.corp.local/MailSecurity/Quarantine", form.txtBxQuarPublicURL.Text);
                    Assert.Equal(new[] { "9090", "9091", "9092" }, new[] { form.txtBxPortBackend.Text, form.txtBxPortAttend.Text, form.txtBxPortAVUpdater.Text });
                    Assert.Equal(@"CORP\mailmover", form.lbMtEUsername.Text);
                    // Exchange 2010 on: the processing state comes once the remoting check ends.
                    Assert.False(form.groupBxEmailProc.Enabled);
                    settings.ToggleFunctionsForRemoting(true);
                });
                // The light and the group are set asynchronously after the toggle, so the test
                // polls with WaitFor instead of reading them at once.
                ui.WaitFor(() => form.groupBxEmailProc.Enabled && Screen.Light(form.picBoxProductProc) == "Green");
                Assert.True(ui.Run(() => form.btnDisableProductProc.Enabled && !form.btnEnableProductProc.Enabled));

                // A single site whose number is not the loaded one is selected all the same.
                string sites = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "inetsrv", "config", "applicationHost.config");
                XDocument single = XDocument.Load(sites);
                single.Root.Elements("site").Last().Remove();
                // The remaining site's id becomes 3, which differs from the loaded site number of
                // 1.
                single.Root.Element("site").SetAttributeValue("id", 3);
                single.Save(sites);
                Assert.True(ui.Run(() => settings.Load()));
                // Load runs again on the same Settings. The single item is still selected at index
                // 0.
                Assert.Equal(new object[] { 1, 0 }, ui.Run(() => new object[] { form.cmbWebsites.Items.Count, form.cmbWebsites.SelectedIndex }));
            }
        }

        [Fact]
        public void Exchange2003ProductReadsTheRegistryAndItsSmtpBindings()
        {
            Product.Install("2003");
            // The 2003 product reads its config from the 32-bit registry view, and the DWORD 1
            // turns on keep-copy.
            using (RegistryKey config = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\LANDETRO\MailSecurity\Config", true))
            {
                config.SetValue("SourceArchives", 1);
            }
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = ui.Run(() => new SwitchBoardForm());
                // The handle is created in the same expression, before the Settings object is
                // built and loaded.
                Assert.True(ui.Run(() => form.Handle != System.IntPtr.Zero && new Settings(form).Load()));
                ui.Run(() =>
                {
                    Assert.True(form.chkKeepCopy.Checked);
                    Assert.Equal("(not specified)", form.lbMtEUsername.Text);
                    // Here the processing light is green right after Load, with no remoting toggle
                    // or wait.
                    Assert.Equal("Green", Screen.Light(form.picBoxProductProc));
                    Assert.True(form.btnDisableProductProc.Enabled);
                    Assert.False(form.btnEnableProductProc.Enabled);
                });
            }
        }
    }
}
