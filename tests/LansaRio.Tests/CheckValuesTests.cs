/*
 * Each test installs the product afresh, opens the form with Switchboard.OpenChecked, and feeds it
 * one bad value at a time through Refused, which applies the change and reads the last message box
 * shown. Every control change runs through the UiThread helper, and the message list it holds is
 * shared by all the calls in one test. Once the refusals are done, each test reads back the files
 * or registry values the form would have written and checks that they did not change.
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
    /// The checks before a save (Operations.CheckValues): each bad value gives its own error box
    /// after Apply, and nothing is saved.
    /// </summary>
    [Collection("Switchboard")]
    public class CheckValuesTests
    {
        /// <summary>
        /// Changes accumulate, because the form is never reset between calls. Each call therefore
        /// starts from the previous bad value unless its own change overwrites that field, which is
        /// why some cases set two fields or restore one first.
        /// </summary>
        private static void Refused(UiThread ui, SwitchBoardForm form, Action change, string message)
        {
            // With the list emptied, Last() can only see a box raised by this Save. If Save shows
            // no box, Last() throws instead of matching an earlier message.
            ui.Messages.Clear();
            ui.Run(change);
            Switchboard.Save(ui, form);
            Assert.Equal(message, ui.Messages.Last());
        }

        [Fact]
        public void PortsOutOfRangeDuplicatedOrBusyAreRefused()
        {
            Product.Install();
            // The file is read before the form opens so that it can be compared byte for byte once
            // all three refusals are done.
            string ports = File.ReadAllText("RemotingPorts.xml");
            using (HeldPort held = new HeldPort())
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                Refused(ui, form, () => form.txtBxPortAttend.Text = "1024", Resources.MSG_RPort_Range_Err);
                // 9092 is expected to clash with a port that another of the form's port fields
                // already holds.
                Refused(ui, form, () => form.txtBxPortAttend.Text = "9092", Resources.MSG_RPort_Duplicate_Err);
                // HeldPort keeps its port in use, so the check gets past range and duplicates and
                // reaches availability. The expected text is formatted with that port and with
                // what RemotingPort.Available returns for it.
                Refused(ui, form, () => form.txtBxPortAttend.Text = held.Port.ToString(),
                    string.Format(Resources.MSG_RPort_Avail_Err, held.Port, new RemotingPort().Available(held.Port)));
            }
            Assert.Equal(ports, File.ReadAllText("RemotingPorts.xml"));
            // The attendant's own config still carries port 9091, so none of the refused values
            // reached it.
            Assert.Contains("port=\"9091\"", File.ReadAllText(Product.Path("Attendant", "Bin", "MailEssentials.Attendant.Service.exe.config")));
        }

        [Fact]
        public void VirtualDirectoriesAndAddressesAreChecked()
        {
            Product.Install();
            string sites = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "inetsrv", "config", "applicationHost.config");
            XDocument iis = XDocument.Load(sites);
            // The last site gets a non-http address before the form loads. The final case selects
            // the site at index 1 and expects the RSS address error.
            iis.Root.Elements("site").Last().SetAttributeValue("address", "ftp://intranet.corp.local");
            iis.Save(sites);
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // A hyphen in the name is expected to be refused as an invalid character.
                Refused(ui, form, () => form.txtBxVirtualDir.Text = "Mail-Security", Resources.MSG_UIModeIIS_InvalidChars_Err);
                // This differs from the RSS directory name only in case, so the same-name check
                // must ignore case.
                Refused(ui, form, () => form.txtBxVirtualDir.Text = "mailsecurityrss", Resources.MSG_UIModeIIS_VDSame_Err);
                // The message carries both the clashing directory's name and its full URL on the
                // site.
                Refused(ui, form, () => form.txtBxVirtualDir.Text = "MailSecurity_Services",
                    string.Format(Resources.MSG_UIModeIIS_VDExists_Err, "MailSecurity_Services", "http://mail.corp.local/MailSecurity_Services"));
                Refused(ui, form, () =>
                {
                    form.txtBxVirtualDir.Text = "Quarantine2";
                    form.txtBxIISAddress.Text = "mail.corp.local/Quarantine2";
                }, Resources.MSG_UIModeIIS_AddrFormat_Err);
                Refused(ui, form, () => form.txtBxIISAddress.Text = "ftp://mail.corp.local/Quarantine2", Resources.MSG_UIModeIIS_AddrFormat_Err);
                Refused(ui, form, () =>
                {
                    form.cmbWebsites.SelectedIndex = 1;
                    form.txtBxIISAddress.Text = "http://intranet.corp.local/Quarantine2";
                }, Resources.MSG_UIModeIIS_RssAddrFormat_Err);
            }
            // The first site still has its three virtual directories, and the registry still holds
            // the loaded name, so nothing was saved.
            Assert.Equal(new[] { "MailSecurity", "MailSecurity_Services", "MailSecurityRss" },
                XDocument.Load(sites).Root.Elements("site").First().Elements("virtualDirectory").Select(d => (string)d.Attribute("name")));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\MailSecurity\EmailSecurity"))
            {
                Assert.Equal("MailSecurity", key.GetValue("VirtualDir"));
            }
        }

        [Fact]
        public void QuarantineLocationSpaceAndPublicUrlAreChecked()
        {
            Product.Install();
            // A sparse file makes the store larger than the drive's free space.
            string large = Product.Path("Antispam", "Quarantine", "large.dat");
            using (FileStream file = File.Create(large))
            {
                // The new length is the drive's free space plus 10L << 30 = 10,737,418,240 bytes
                // (10 GiB). This puts large.dat in the quarantine store over any target drive's
                // free space.
                file.SetLength(new DriveInfo("/").TotalFreeSpace + (10L << 30));
            }
            string antispam = File.ReadAllText(Product.Path("Attendant", "Data", "Antispam.xml"));
            string missing = Path.Combine(Path.GetTempPath(), "quarmissing-" + Guid.NewGuid().ToString("N"));
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // The loaded location is kept so it can be restored at 174. Otherwise the URL case
                // would stop at the location check.
                string loaded = ui.Run(() => form.txtBxQuarStoreLocation.Text);
                Refused(ui, form, () => form.txtBxQuarStoreLocation.Text = missing, Resources.MSG_QuarStoreLoc_Path_Err);
                // The root folder exists but is refused as a store folder.
                Refused(ui, form, () => form.txtBxQuarStoreLocation.Text = "/", Resources.MSG_QuarStoreLocFolder_Path_Err);
                // The temp folder exists and is acceptable, so the check reaches the space test,
                // which the oversized store fails.
                Refused(ui, form, () => form.txtBxQuarStoreLocation.Text = Path.GetTempPath(), Resources.MSG_QuarStoreSize_Err);
                ui.Run(() => form.txtBxQuarStoreLocation.Text = loaded);
                Refused(ui, form, () => form.txtBxQuarPublicURL.Text = "ftp://quarantine.corp.local/review", Resources.MSG_QuarStorePublicUrl_Err);
            }
            // large.dat is deleted before the comparison so that a later test does not inherit a
            // store larger than the drive.
            File.Delete(large);
            Assert.Equal(antispam, File.ReadAllText(Product.Path("Attendant", "Data", "Antispam.xml")));
        }
    }
}
