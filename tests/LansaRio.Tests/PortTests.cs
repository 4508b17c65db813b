/*
 * Tests the checks the Switchboard form runs at the end of its load. Each service's light follows
 * the service's state and whoever holds its remoting port, and failures add messages and select
 * the Other tab. A site host name that differs from the stored address raises a warning, and the
 * port check stays held.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using LansaRio.Properties;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The remoting ports check and the web host check that the Switchboard runs at the
    /// end of its load.
    /// </summary>
    [Collection("Switchboard")]
    public class PortTests
    {
        [Fact]
        public void EachServiceGetsALightFromItsStateAndItsPortsOwner()
        {
            Product.Install();
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.OpenChecked(ui);
                // On a fresh install all three lights are green and no message is shown.
                Assert.Equal(new[] { "Green", "Green", "Green" }, ui.Run(() => new[] { Screen.Light(form.picBoxBackend), Screen.Light(form.picBoxAttendant), Screen.Light(form.picBoxAVUpdater) }));
                Assert.Empty(ui.Messages);
            }

            using (HeldPort other = new HeldPort())
            using (ServiceController backend = new ServiceController("MEC.Backend"))
            {
                // The Backend is stopped and made unstartable, so the check's attempt to start it
                // fails.
                backend.Stop();
                backend.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                Switchboard.Unstartable("MEC.Backend");
                // The AV Updater's port is held by this process, so its port is another process's.
                Switchboard.RemotingPort(2, other.Port);
                using (UiThread ui = UiThread.Begin())
                {
                    SwitchBoardForm form = Switchboard.OpenChecked(ui);
                    // The messages arrive after the form opens, so the test polls until both are
                    // in before reading the lights.
                    ui.WaitFor(() => ui.Messages.Count == 2);
                    Assert.Equal(new[] { "Red", "Green", "Red" }, ui.Run(() => new[] { Screen.Light(form.picBoxBackend), Screen.Light(form.picBoxAttendant), Screen.Light(form.picBoxAVUpdater) }));
                    Assert.Equal(new[] { string.Format(Resources.MSG_ServiceFail_Err, "Backend Service"), string.Format(Resources.MSG_ServiceRunPortRefused_Err, other.Port, "AV Updater Service") }, ui.Messages);
                    Assert.Equal(form.tabPageOther, ui.Run(() => form.tabcontrol.SelectedTab));
                }
            }
        }

        [Fact]
        public void AWebHostOtherThanTheSitesWarnsAndHoldsThePortCheck()
        {
            Product.Install();
            string sites = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Product.Folder)), "inetsrv", "config", "applicationHost.config");
            // The site binding's host is changed, so it no longer matches the host in the stored
            // address.
            File.WriteAllText(sites, File.ReadAllText(sites).Replace("http://mail.corp.local", "http://web.corp.local"));
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.Open(ui);
                ui.WaitFor(() => ui.Messages.Count > 0);
                Assert.Equal(new[] { Resources.MSG_UIModeHostNameChange_Warn }, ui.Messages);
                // The address box takes the site's new host.
                Assert.Equal("http://web.corp.local/MailSecurity", ui.Run(() => form.txtBxIISAddress.Text));
                // The two-second pause gives a port check time to run, if one were going to. A
                // light still at None shows that the check was held back.
                Thread.Sleep(2000);
                Assert.Equal("None", ui.Run(() => Screen.Light(form.picBoxBackend)));
                Assert.True(ui.Run(() => form.btnOK.Enabled));
            }
        }
    }
}
