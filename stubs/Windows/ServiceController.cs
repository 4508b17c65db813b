// Stand-in for System.ServiceProcess.ServiceController (Mono's throws NotImplementedException on
// Linux). Services are defined where Windows keeps them, under the registry key
// SYSTEM\CurrentControlSet\Services\<name> (DisplayName, ImagePath, DependOnService). A service
// with an ImagePath is a program run by Mono, by the runtime beside it that bears the program's
// name when there is one (so that its process has the name of a Windows service's process): it
// runs while the process whose id it writes to <ImagePath>.pid lives; Start runs it and Stop ends
// it. A service without one (the Exchange and
// IIS services here) keeps a plain state in a file of its own, and runs until stopped.
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Microsoft.Win32;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public string DisplayName
        {
            get { return (string)Definition().GetValue("DisplayName") ?? ServiceName; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string image = ImagePath;
                if (image == null)
                {
                    return File.Exists(StateFile) ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;
                }
                return Process(image) == null ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// The services whose DependOnService names this one.
        /// </summary>
        public ServiceController[] DependentServices
        {
            get
            {
                using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
                {
                    return services.GetSubKeyNames()
                        .Where(name =>
                        {
                            using (RegistryKey service = services.OpenSubKey(name))
                            {
                                string[] dependsOn = service.GetValue("DependOnService") as string[];
                                return dependsOn != null && dependsOn.Contains(ServiceName, StringComparer.OrdinalIgnoreCase);
                            }
                        })
                        .Select(name => new ServiceController(name))
                        .ToArray();
                }
            }
        }

        private string ImagePath
        {
            get { return (string)Definition().GetValue("ImagePath"); }
        }

        private string StateFile
        {
            get { return Path.Combine(Path.GetTempPath(), "service-states", ServiceName + ".stopped"); }
        }

        public void Start()
        {
            string image = ImagePath;
            if (image == null)
            {
                File.Delete(StateFile);
                return;
            }
            if (!File.Exists(image))
            {
                throw new InvalidOperationException(string.Format("Cannot start service {0} on computer '.'.", ServiceName), new System.ComponentModel.Win32Exception(2));
            }
            // Started apart from the caller, as the service manager does: the caller's input and
            // output are not handed on.
            string runtime = Path.ChangeExtension(image, null);
            ProcessStartInfo start = new ProcessStartInfo(File.Exists(runtime) ? runtime : "mono", "\"" + image + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = Path.GetDirectoryName(image);
            System.Diagnostics.Process.Start(start).Dispose();
        }

        public void Stop()
        {
            string image = ImagePath;
            if (image == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                File.WriteAllText(StateFile, "stopped");
                return;
            }
            Process running = Process(image);
            if (running != null)
            {
                running.Kill();
                running.WaitForExit();
                File.Delete(image + ".pid");
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException(string.Format("The service {0} did not reach the state {1} in time.", ServiceName, desiredStatus));
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }

        private RegistryKey Definition()
        {
            RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName);
            if (service == null)
            {
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", ServiceName));
            }
            return service;
        }

        /// <summary>
        /// The live process of the program, from the process id it wrote.
        /// </summary>
        private static Process Process(string image)
        {
            try
            {
                int id = int.Parse(File.ReadAllText(image + ".pid").Trim());
                Process process = System.Diagnostics.Process.GetProcessById(id);
                return process.ProcessName == Path.GetFileNameWithoutExtension(image) ? process : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
