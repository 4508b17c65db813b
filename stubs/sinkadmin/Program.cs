// Stand-in for the product's SMTP event sink tool, sinkadmin.exe, that the Switchboard's
// MECProcesses.xml runs to turn e-mail processing on and off before Exchange 2007. It lies in the
// product folder whose sink it binds.
//   sinkadmin /install <bindings file>    binds that sink to the SMTP service's arrival event
//   sinkadmin /uninstall <bindings file>  removes the bindings the file lists
// The SMTP service is the IIS stand-in's: <smtpsvc><binding eventType id sink/></smtpsvc> in
// config/applicationHost.config under the install path SOFTWARE\Microsoft\InetStp names. The
// bindings file lists each binding as an ini section with EventGUID and BindingGUID; /install
// removes the bindings it lists before it binds anew, /uninstall leaves it as it is. The exit
// code is 0, or -1 with the error on standard error.
namespace SinkAdmin
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Win32;

    internal static class Program
    {
        /// <summary>
        /// The SMTP service's event of a message's arrival, to which the sink is bound.
        /// </summary>
        private const string ArrivalEvent = "{6A5F1A2E-0C3B-4E1D-9B7A-2D8C4F6E1A01}";

        private static int Main(string[] args)
        {
            try
            {
                if (args.Length != 2 || (args[0] != "/install" && args[0] != "/uninstall"))
                {
                    throw new ArgumentException("usage: sinkadmin /install|/uninstall <bindings file>");
                }
                string file = Path.GetFullPath(args[1]);
                string config;
                using (RegistryKey inetStp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
                {
                    if (inetStp == null)
                    {
                        throw new InvalidOperationException("IIS is not installed.");
                    }
                    config = Path.Combine((string)inetStp.GetValue("InstallPath"), "config", "applicationHost.config");
                }

                XDocument iis = XDocument.Load(config);
                XElement smtp = iis.Root.Element("smtpsvc");
                if (smtp == null)
                {
                    iis.Root.Add(smtp = new XElement("smtpsvc"));
                }
                string[] listed = File.Exists(file)
                    ? File.ReadAllLines(file).Where(l => l.StartsWith("BindingGUID=")).Select(l => l.Substring("BindingGUID=".Length).Trim()).ToArray()
                    : new string[0];
                smtp.Elements("binding").Where(b => listed.Contains((string)b.Attribute("id"))).Remove();

                if (args[0] == "/install")
                {
                    string binding = Guid.NewGuid().ToString("B").ToUpperInvariant();
                    smtp.Add(new XElement("binding", new XAttribute("eventType", ArrivalEvent), new XAttribute("id", binding),
                        new XAttribute("sink", AppDomain.CurrentDomain.BaseDirectory)));
                    File.WriteAllLines(file, new[] { "[Binding1]", "EventGUID=" + ArrivalEvent, "BindingGUID=" + binding });
                }
                iis.Save(config);
                Console.WriteLine("{0}: {1} binding(s) removed{2}", file, listed.Length, args[0] == "/install" ? ", 1 added" : string.Empty);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return -1;
            }
        }
    }
}
