// Stand-in for the product's Windows services (Backend, Attendant, AV Updater): one program that
// the stand-in product installs under each service's program name. It serves over .NET remoting
// what its own .config file registers (the channel and its port, the well-known objects), and
// while it runs its process id stands in <program>.pid, which the ServiceController stand-in
// reads.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;

namespace ServiceHost
{
    internal static class Program
    {
        private static void Main()
        {
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            string program = Assembly.GetEntryAssembly().Location;
            File.WriteAllText(program + ".pid", Process.GetCurrentProcess().Id.ToString());
            Trace.WriteLine(string.Format("{0} started", Path.GetFileNameWithoutExtension(program)), "Service");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
