using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;

namespace LansaRio
{
    /// <summary>
    /// Names, starts and stops Windows services. With loadServices it also reads the service lists
    /// of Services.xml, which is opened by a relative name from the current directory.
    /// </summary>
    internal class ServicesHelper
    {
        private const string CATEGORY = "Switchboard";
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);
        private Services services = new Services();

        internal ServicesHelper(bool loadServices)
        {
            if (loadServices)
            {
                XmlSerializer xs = new XmlSerializer(typeof(Services));
                using (FileStream fs = new FileStream("Services.xml", FileMode.Open, FileAccess.Read))
                {
                    this.services = (Services)xs.Deserialize(fs);
                }
            }
        }

        internal string[] MECServices
        {
            get { return this.services.MECServices; }
        }

        internal string[] MECManagedServices
        {
            get { return this.services.MECManagedServices; }
        }

        internal string[] ExchServices
        {
            get { return this.services.ExchServices; }
        }

        internal int MECServicesCount
        {
            get { return this.MECServices == null ? 0 : this.MECServices.Length; }
        }

        internal int MECManagedServicesCount
        {
            get { return this.MECManagedServices == null ? 0 : this.MECManagedServices.Length; }
        }

        /// <summary>
        /// The display name, or an empty string for a service that is not installed.
        /// </summary>
        internal string GetServiceDisplayName(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    return service.DisplayName;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Cannot get the display name of service {0}: {1}", serviceName, ex.Message), CATEGORY);
                return string.Empty;
            }
        }

        /// <summary>
        /// Stops the service and waits until it has stopped; a stopped service counts as done.
        /// </summary>
        internal bool StopService(string serviceName)
        {
            return ChangeService(serviceName, ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Starts the service and waits until it runs; a running service counts as done.
        /// </summary>
        internal bool StartService(string serviceName)
        {
            return ChangeService(serviceName, ServiceControllerStatus.Running);
        }

        /// <summary>
        /// The id of the first process of that name, or -1 when none runs.
        /// </summary>
        internal int GetServiceProcessID(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            try
            {
                return processes.Length > 0 ? processes[0].Id : -1;
            }
            finally
            {
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
            }
        }

        private bool ChangeService(string serviceName, ServiceControllerStatus status)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != status)
                    {
                        if (status == ServiceControllerStatus.Running)
                        {
                            service.Start();
                        }
                        else
                        {
                            service.Stop();
                        }
                        service.WaitForStatus(status, timeout);
                    }
                    Trace.WriteLine(string.Format("Service {0} is {1}", serviceName, status), CATEGORY);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Service {0} did not become {1}: {2}", serviceName, status, ex.Message), CATEGORY);
                return false;
            }
        }
    }
}
