using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using MEC.ConfigurationServices;
using Stubs;
using Xunit;

namespace LansaRio.Tests
{
    /// <summary>
    /// The stand-in product for the Switchboard's tests: installed anew, services running, in
    /// the test's process so that the registry it reads is the one written. The Switchboard runs
    /// from the product's SwitchBoard folder, its data files as the repository has them.
    /// </summary>
    public static class Product
    {
        public static readonly string Folder = ProductSetup.DefaultFolder;
        private static readonly string[] DataFiles = { "RemotingPorts.xml", "Services.xml", "MECProcesses.xml", "registrykey.ini" };

        static Product()
        {
            // The program registers these from LansaRio.exe.config; a process registers them once.
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            RemotingConfiguration.RegisterWellKnownClientType(typeof(ConfigurationService), "tcp://localhost:9091/ConfigurationService");
            RemotingConfiguration.RegisterWellKnownClientType(typeof(SelraNix.ML.MECS.Configuration), "tcp://localhost:9091/AntispamConfiguration");
        }

        public static void Install(string exchange = "2013")
        {
            string program = System.IO.Path.GetDirectoryName(typeof(Product).Assembly.Location);
            while (!System.IO.File.Exists(System.IO.Path.Combine(program, "MEC.sln")))
            {
                program = System.IO.Path.GetDirectoryName(program);
            }
            ProductSetup.Install(Folder, exchange, false, System.IO.Path.Combine(program, "003_LansaRio", "bin", "Debug", "net48"));
            Environment.CurrentDirectory = Path("SwitchBoard");
            foreach (string file in DataFiles)
            {
                System.IO.File.Copy(System.IO.Path.Combine(program, "003_LansaRio", file), file, true);
            }
            ProductSetup.StartServices();
        }

        public static string Path(params string[] path)
        {
            return System.IO.Path.Combine(Folder, System.IO.Path.Combine(path));
        }
    }

    /// <summary>
    /// The Switchboard's tests share one UI thread, ended when the last of them is done.
    /// </summary>
    [CollectionDefinition("Switchboard", DisableParallelization = true)]
    public class SwitchboardCollection : ICollectionFixture<UiThread.Ending>
    {
    }
}
