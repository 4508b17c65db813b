/*
 * Checks the remoting ports listed in RemotingPorts.xml against running services.
 * RemotingPortsCheck loads the list, makes sure each entry's service is running, then classifies
 * the entry's port by which process owns it in a snapshot of the TCP table. Results are stored on
 * the loaded entries and read back through accessors that fix entries 0, 1 and 2 as backend,
 * attendant and AV updater, so CheckState must succeed before any of those accessors is used.
 * Services is a serialisable holder for three lists of service names.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Xml.Serialization;

using MEC;
using MEC.ConfigurationServices;

namespace LansaRio
{
    internal class RemotingPortsCheck
    {
        private const string CATEGORY = "Switchboard";
        private RemotingPorts mecRemotingPorts = new RemotingPorts();
        private TcpTable tcpTable;
        private string[] portCheckServices = new string[] { };

        internal RemotingPortsCheck()
        {
            // The TCP table is a snapshot taken here and taken again only after CheckState starts
            // a service, so sockets opened later are not seen.
            this.tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);
        }

        internal bool CheckState()
        {
            // Get Listing
            try
            {
                // Replaces the empty initial list; if Load throws, the catch below returns false
                // and the previous list stays.
                this.mecRemotingPorts = this.mecRemotingPorts.Load();

                // CheckState against Ports and their Service Process
                ServicesHelper serviceHelper = new ServicesHelper(false);
                // Entries are handled in file order; an exception on any entry, such as a service
                // name the machine does not have, stops the loop, leaves the states already set,
                // and returns false without setting CheckStateCompleted.
                for (int i = 0; i < this.mecRemotingPorts.PortList.Count; i++)
                {
                    string serviceName = this.mecRemotingPorts.PortList[i].Service;
                    int port = this.mecRemotingPorts.PortList[i].Port;

                    // The controller is created from the SERVICE value and disposed after each
                    // entry, releasing its service handle.
                    using (ServiceController srvRunning = new ServiceController(serviceName))
                    {
                        // Check whether service is running and if further checks are required
                        if (srvRunning.Status != ServiceControllerStatus.Running)
                        {
                            // Try to start the service
                            if (!serviceHelper.StartService(srvRunning.ServiceName))
                            {
                                // A service that cannot start keeps this state; its port is not checked.
                                this.mecRemotingPorts.PortList[i].PortState = RemotingPortState.ServiceFail;
                                continue;
                            }
                            else
                            {
                                // Re-reading the table after a start lets the new service's
                                // listening socket appear for the check below.
                                this.tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);
                            }
                        }

                        // CheckState on specific address and port to avoid possible clashes
                        int serviceProcessId = serviceHelper.GetServiceProcessID(this.mecRemotingPorts.PortList[i].Process);
                        // The process id comes from the entry's PROCESS value, not from the
                        // service name, and the port is judged against that id.
                        this.mecRemotingPorts.PortList[i].PortState = this.CheckPortFromTcpTable(port, serviceProcessId);
                    }
                }
                this.CheckStateCompleted = true;
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst performing Remoting Ports State Check - CheckState(): {0}", ex.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// The first row whose local port matches decides: a row owned by processId gives
        /// ServiceRunPortConn, one owned by another process gives ServiceRunPortInUse with a
        /// warning, and no matching row gives ServiceRunPortFree. Example: port 8085 in a row owned
        /// by process 1200 gives ServiceRunPortConn for processId 1200 and ServiceRunPortInUse for
        /// processId 1300. Any exception, such as GetProcessById failing because the owner has
        /// exited, gives ServiceRunPortFail.
        /// </summary>
        private RemotingPortState CheckPortFromTcpTable(int port, int processId)
        {
            // Check TCP Connections
            RemotingPortState ret;
            try
            {
                foreach (TcpRow tcpRow in this.tcpTable)
                {
                    if (tcpRow.LocalEndPoint.Port == port)
                    {
                        if (tcpRow.ProcessId == processId)
                        {
                            ret = RemotingPortState.ServiceRunPortConn;
                        }
                        else
                        {
                            // The warning names the row's owner, the process that holds the
                            // port.
                            using (Process p = Process.GetProcessById(tcpRow.ProcessId))
                            {
                                Trace.WriteLine(string.Format("Warning: The Remoting Port: [{0}] is being used by Process ID: [{1}] Process [{2}]", port, tcpRow.ProcessId, p.ProcessName), CATEGORY);
                            }
                            ret = RemotingPortState.ServiceRunPortInUse;
                        }
                        return ret;
                    }
                }
                ret = RemotingPortState.ServiceRunPortFree;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst performing check of Port From Tcp Table - CheckPortFromTcpTable(): {0}", ex.Message), CATEGORY);
                ret = RemotingPortState.ServiceRunPortFail;
            }
            return ret;
        }

        internal RemotingPorts RemotingPortsList
        {
            get
            {
                return this.mecRemotingPorts;
            }
        }

        /// <summary>
        /// Index 0 is the backend entry, 1 the attendant and 2 the AV updater; these accessors need
        /// PortList loaded with at least three entries in that order, or they throw.
        /// </summary>
        internal RemotingPortState PortStateBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].PortState;
            }
        }

        internal RemotingPortState PortStateAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].PortState;
            }
        }

        internal RemotingPortState PortStateAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].PortState;
            }
        }

        /// <summary>
        /// The setters change only the loaded entries in memory; RemotingPorts.xml changes only
        /// when the list is passed to RemotingPorts.Save.
        /// </summary>
        internal int PortBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].Port;
            }
            set
            {
                this.mecRemotingPorts.PortList[0].Port = value;
            }
        }

        internal int PortAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].Port;
            }
            set
            {
                this.mecRemotingPorts.PortList[1].Port = value;
            }
        }

        internal int PortAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].Port;
            }
            set
            {
                this.mecRemotingPorts.PortList[2].Port = value;
            }
        }

        internal int PortTargetBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].TargetPort;
            }
            set
            {
                this.mecRemotingPorts.PortList[0].TargetPort = value;
            }
        }

        internal int PortTargetAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].TargetPort;
            }
            set
            {
                this.mecRemotingPorts.PortList[1].TargetPort = value;
            }
        }

        internal int PortTargetAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].TargetPort;
            }
            set
            {
                this.mecRemotingPorts.PortList[2].TargetPort = value;
            }
        }

        internal string ServiceBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].Service;
            }
        }

        internal string ServiceAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].Service;
            }
        }

        internal string ServiceAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].Service;
            }
        }

        internal string ServiceNameBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].Name;
            }
        }

        internal string ServiceNameAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].Name;
            }
        }

        internal string ServiceNameAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].Name;
            }
        }

        internal int DelayBackend
        {
            get
            {
                return this.mecRemotingPorts.PortList[0].Delay;
            }
        }

        internal int DelayAttendant
        {
            get
            {
                return this.mecRemotingPorts.PortList[1].Delay;
            }
        }

        internal int DelayAVUpdater
        {
            get
            {
                return this.mecRemotingPorts.PortList[2].Delay;
            }
        }

        /// <summary>
        /// Set true only when CheckState finishes every entry; this class never sets it back to
        /// false.
        /// </summary>
        internal bool CheckStateCompleted
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds three service name arrays with no logic; they stay null until assigned or filled by
    /// deserialisation.
    /// </summary>
    [Serializable()]
    public class Services
    {
        private string[] mecServices;
        private string[] mecManagedServices;
        private string[] exchServices;

        public string[] MECServices
        {
            get
            {
                return mecServices;
            }
            set
            {
                mecServices = value;
            }
        }

        public string[] MECManagedServices
        {
            get
            {
                return mecManagedServices;
            }
            set
            {
                mecManagedServices = value;
            }
        }

        public string[] ExchServices
        {
            get
            {
                return exchServices;
            }
            set
            {
                exchServices = value;
            }
        }
    }
}
