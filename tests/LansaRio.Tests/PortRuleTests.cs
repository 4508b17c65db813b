/*
 * Tests the rules behind the remoting ports check. RemotingPortsCheck rates each service's port as
 * answered by the service, held by another process, or free, and it starts a stopped service
 * before rating it. The Switchboard form enters port switch mode after a failed load only when the
 * Attendant's port is taken. RemotingPort.Available returns the asked port or a free one, and
 * GetPorts lists a config's ports once each. Switchboard.RemotingPort rewrites an entry of the
 * port list before a check is built, so each new check reads the list as just set. The Switchboard
 * collection runs these tests one at a time because they share the installed product, its services
 * and its ports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using LansaRio.Properties;
using Stubs;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The rules the remoting ports check rests on.
    /// </summary>
    [Collection("Switchboard")]
    public class PortRuleTests
    {
        /// <summary>
        /// One check covers all three outcomes: the Backend keeps its own port, the Attendant gets
        /// a port held here, and the AV Updater gets a port nothing holds.
        /// </summary>
        [Fact]
        public void EachPortIsTheServicesAnotherProcessesOrFree()
        {
            Product.Install();
            // Each HeldPort holds a port. The one named free is released below, which leaves a
            // number that no process is holding.
            using (HeldPort other = new HeldPort())
            using (HeldPort free = new HeldPort())
            {
                // The number is read before the release, while the HeldPort still reports it.
                int freePort = free.Port;
                free.Dispose();
                // Index 1 is the Attendant's entry and index 2 the AV Updater's, matching the
                // order of the states asserted below. Index 0, the Backend, keeps its installed
                // port, which the running service answers.
                Switchboard.RemotingPort(1, other.Port);
                Switchboard.RemotingPort(2, freePort);
                RemotingPortsCheck check = new RemotingPortsCheck();
                // CheckState still returns true and completes when ports are in use or free, so
                // its result does not mean every port is the service's own.
                Assert.True(check.CheckState());
                Assert.True(check.CheckStateCompleted);
                Assert.Equal(new[] { RemotingPortState.ServiceRunPortConn, RemotingPortState.ServiceRunPortInUse, RemotingPortState.ServiceRunPortFree },
                    new[] { check.PortStateBackend, check.PortStateAttendant, check.PortStateAVUpdater });

                // A port held while the service's process is not running is another process's.
                Switchboard.RemotingPort(0, ProductSetup.BackendPort, "NoSuchProcess");
                // A new check is built so that it reads the port list as just rewritten, with a
                // process name that matches nothing running.
                check = new RemotingPortsCheck();
                check.CheckState();
                Assert.Equal(RemotingPortState.ServiceRunPortInUse, check.PortStateBackend);
            }
        }

        [Fact]
        public void AStoppedServiceIsStartedByTheCheck()
        {
            Product.Install();
            // The Attendant is stopped outside the check, so the Running status asserted
            // afterwards can only come from the check starting it.
            using (ServiceController attendant = new ServiceController("MEC.Attendant"))
            {
                attendant.Stop();
                // Waiting for Stopped, up to 30 seconds, keeps the check from catching the service
                // while it is still stopping.
                attendant.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                RemotingPortsCheck check = new RemotingPortsCheck();
                Assert.True(check.CheckState());
                Assert.Equal(ServiceControllerStatus.Running, attendant.Status);
                Assert.Equal(RemotingPortState.ServiceRunPortConn, check.PortStateAttendant);
            }
        }

        [Fact]
        public void AFailedLoadGoesToPortSwitchModeOnlyWhenTheAttendantsPortIsTaken()
        {
            Product.Install();
            // Removing web.config makes the form's load of its settings fail.
            File.Delete(Product.Path("WwwConf", "web.config"));
            using (HeldPort other = new HeldPort())
            using (UiThread ui = UiThread.Begin())
            {
                // The Attendant's port is held by this process, which is the case that leads to
                // switch mode.
                Switchboard.RemotingPort(1, other.Port);
                SwitchBoardForm form = Switchboard.Open(ui);
                // ui.Run reads form state on the UI thread that owns the form.
                Assert.True(ui.Run(() => form.RemotingPortSwitchMode));
                Assert.Equal(form.tabPageOther, ui.Run(() => form.tabcontrol.SelectedTab));
                // The only message names the held port and the Attendant Service, and no
                // load-failure message appears.
                Assert.Equal(new[] { string.Format(Resources.MSG_ServiceRunPortRefused_Err, other.Port, "Attendant Service") }, ui.Messages);
            }

            // With the Attendant's installed port back and web.config still missing, the same
            // failed load ends with the load-failure and exit message and no switch mode.
            Switchboard.RemotingPort(1, ProductSetup.AttendantPort);
            using (UiThread ui = UiThread.Begin())
            {
                SwitchBoardForm form = Switchboard.Open(ui);
                Assert.False(ui.Run(() => form.RemotingPortSwitchMode));
                Assert.Equal(new[] { Resources.MSG_FailedLoadSettings + " " + Resources.MSG_AppExit }, ui.Messages);
            }
        }

        [Fact]
        public void AvailableGivesThePortOrAFreeOneFrom9030()
        {
            RemotingPort port = new RemotingPort();
            using (HeldPort held = new HeldPort())
            {
                int free = held.Port;
                held.Dispose();
                // A port that nothing holds comes back unchanged.
                Assert.Equal(free, port.Available(free));
            }
            using (HeldPort held = new HeldPort())
            {
                // A held port yields a different one, no lower than 9030 and no higher than 65534.
                int offered = port.Available(held.Port);
                Assert.NotEqual(held.Port, offered);
                Assert.InRange(offered, 9030, 65534);
            }
            // Port numbers outside the valid range, 0 and 65536, give -1.
            Assert.Equal(-1, port.Available(0));
            Assert.Equal(-1, port.Available(65536));
        }

        [Fact]
        public void GetPortsListsEachPortOnce()
        {
            string file = Path.GetTempFileName();
            // The client entries use port 9091 twice, then 9090, then an http URL with no port.
            // The channels list port 9092 and port 0.
            File.WriteAllText(file, "<configuration><system.runtime.remoting><application><client url=\"tcp://localhost:9091/A\"><wellknown url=\"tcp://localhost:9091/B\" />" +
                "<wellknown url=\"tcp://localhost:9090/C\" /><wellknown url=\"http://localhost/D\" /></client><channels><channel ref=\"tcp\" port=\"9092\" />" +
                "<channel ref=\"tcp\" port=\"0\" /></channels></application></system.runtime.remoting></configuration>");
            RemotingPort port = new RemotingPort();
            // 9091 appears once, ports keep the order they are first seen in, and the http URL
            // without a port counts as 80.
            Assert.Equal(new List<int> { 9091, 9090, 80 }, port.GetPorts(file, RemotingPortXPathQuery.WELLKNOWN_URL, "url"));
            // The channel with port 0 is left out.
            Assert.Equal(new List<int> { 9092 }, port.GetPorts(file, RemotingPortXPathQuery.CHANNEL_PORT, "port"));
            // A missing file gives null, not an empty list.
            Assert.Null(port.GetPorts(file + ".missing", RemotingPortXPathQuery.CHANNEL_PORT, "port"));
            File.Delete(file);
        }
    }
}
