using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;

namespace LansaRio.Tests
{
    /// <summary>
    /// The Switchboard opened as the program opens it, and the states of the machine a test sets
    /// up for it.
    /// </summary>
    public static class Switchboard
    {
        /// <summary>
        /// Creates and shows the main window, which loads it, as Application.Run does.
        /// </summary>
        public static SwitchBoardForm Open(UiThread ui)
        {
            return ui.Run(() =>
            {
                SwitchBoardForm form = new SwitchBoardForm();
                form.Show();
                return form;
            });
        }

        /// <summary>
        /// Opens the Switchboard and waits for the remoting ports check to light the services.
        /// </summary>
        public static SwitchBoardForm OpenChecked(UiThread ui)
        {
            SwitchBoardForm form = Open(ui);
            ui.WaitFor(() => Screen.Light(form.picBoxAVUpdater) != "None");
            return form;
        }

        /// <summary>
        /// Clicks Apply (or OK) and waits until the save, the reload and its ports check are done;
        /// when the values are refused nothing starts and it returns at once.
        /// </summary>
        public static void Save(UiThread ui, SwitchBoardForm form, bool ok = false)
        {
            Click(ui, form, ok ? form.btnOK : form.btnApply);
        }

        /// <summary>
        /// Opens the button's tab and clicks it, as the user does (a button on a hidden tab takes
        /// no click), and waits as Save does unless told not to.
        /// </summary>
        public static void Click(UiThread ui, SwitchBoardForm form, System.Windows.Forms.Button button, bool wait = true)
        {
            ui.Run(() =>
            {
                for (System.Windows.Forms.Control parent = button.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is System.Windows.Forms.TabPage)
                    {
                        form.tabcontrol.SelectedTab = (System.Windows.Forms.TabPage)parent;
                    }
                }
                button.PerformClick();
            });
            if (!wait)
            {
                return;
            }
            ui.WaitFor(() => !System.Windows.Forms.Application.OpenForms.OfType<StatusForm>().Any()
                && (form.IsDisposed || (form.btnCancel.Enabled && form.lblPortAVUpdater.Text == "AV Updater Service")), 300);
        }

        /// <summary>
        /// Sets a service's port in the program's RemotingPorts.xml (0 Backend, 1 Attendant, 2 AV
        /// Updater), and optionally its process name.
        /// </summary>
        public static void RemotingPort(int index, int port, string process = null)
        {
            XDocument ports = XDocument.Load("RemotingPorts.xml");
            XElement entry = ports.Root.Element("PortList").Elements("RemotingPort").ElementAt(index);
            entry.Element("PORT").Value = port.ToString();
            if (process != null)
            {
                entry.Element("PROCESS").Value = process;
            }
            ports.Save("RemotingPorts.xml");
        }

        /// <summary>
        /// Points a service's definition at a program that is not there, so it cannot start.
        /// </summary>
        public static void Unstartable(string service)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service, true))
            {
                key.SetValue("ImagePath", Product.Path("Missing", "Missing.exe"));
            }
        }
    }

    /// <summary>
    /// A port on this machine held by the test's process, which accepts connections and closes
    /// them at once.
    /// </summary>
    public sealed class HeldPort : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread accept;

        public HeldPort()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        listener.AcceptSocket().Close();
                    }
                }
                catch (Exception)
                {
                    // The listener stopped.
                }
            }) { IsBackground = true };
            accept.Start();
        }

        public int Port { get; private set; }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
