// Stand-in for the Windows PowerShell hosting API (System.Management.Automation) with the
// Exchange Management Shell snap-ins, for the transport agent cmdlets the Switchboard runs.
// A snap-in is registered as Windows PowerShell registers it, under the registry key
// SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\<name> (ApplicationBase: Exchange's bin
// folder); the transport agents are those of Exchange's TransportRoles/Shared/agents.config.
// Get-TransportAgent lists them (Identity, Enabled, Priority); Enable-TransportAgent and
// Disable-TransportAgent -Identity set one's enabled attribute, and an identity that is not
// installed is a non-terminating error, as in the shell.
namespace System.Management.Automation
{
    using System.Collections.Generic;
    using System.Linq;

    public class PSSnapInInfo
    {
        internal PSSnapInInfo(string name, string applicationBase)
        {
            Name = name;
            ApplicationBase = applicationBase;
        }

        public string Name { get; private set; }

        public string ApplicationBase { get; private set; }
    }

    public class PSSnapInException : Exception
    {
        public PSSnapInException(string message)
            : base(message)
        {
        }
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class PSMemberInfoCollection<T> where T : PSPropertyInfo
    {
        private readonly List<T> members;

        internal PSMemberInfoCollection(List<T> members)
        {
            this.members = members;
        }

        public T this[string name]
        {
            get { return members.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class PSObject
    {
        internal PSObject(params PSPropertyInfo[] properties)
        {
            Properties = new PSMemberInfoCollection<PSPropertyInfo>(properties.ToList());
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; private set; }
    }
}

namespace System.Management.Automation.Runspaces
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Microsoft.Win32;

    public class RunspaceConfiguration
    {
        internal readonly List<PSSnapInInfo> SnapIns = new List<PSSnapInInfo>();

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            using (RegistryKey snapIn = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\" + name))
            {
                if (snapIn == null)
                {
                    throw new ArgumentException(string.Format("The Windows PowerShell snap-in '{0}' is not installed on this machine.", name));
                }
                PSSnapInInfo info = new PSSnapInInfo(name, (string)snapIn.GetValue("ApplicationBase"));
                SnapIns.Add(info);
                return info;
            }
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration configuration)
        {
            return new Runspace(configuration);
        }
    }

    public class Runspace : IDisposable
    {
        private readonly RunspaceConfiguration configuration;
        private bool opened;

        internal Runspace(RunspaceConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void Open()
        {
            // Open only marks the runspace open and loads nothing, unlike PowerShell. A missing
            // Exchange snap-in therefore surfaces only when a transport agent command reads
            // agents.config.
            opened = true;
        }

        public Pipeline CreatePipeline()
        {
            if (!opened)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }
            return new Pipeline(configuration);
        }

        public void Dispose()
        {
            opened = false;
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
        }

        public string CommandText { get; private set; }
    }

    public class CommandCollection : Collection<Command>
    {
        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents));
        }
    }

    public class Pipeline
    {
        private readonly RunspaceConfiguration configuration;

        internal Pipeline(RunspaceConfiguration configuration)
        {
            this.configuration = configuration;
            Commands = new CommandCollection();
        }

        public CommandCollection Commands { get; private set; }

        /// <summary>
        /// Runs the commands in order and returns what the last one wrote.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            foreach (Command command in Commands)
            {
                // Only the leading cmdlet name and one -Identity value, quoted or bare, are read,
                // and other parameters, pipes and script text are ignored. Each command also runs
                // on its own, with its output replacing the previous one, whereas PowerShell pipes
                // each command's output into the next.
                Match call = Regex.Match(command.CommandText, @"^\s*(?<cmdlet>[\w-]+)(\s+-Identity\s+(""(?<identity>[^""]*)""|(?<identity>\S+)))?");
                string cmdlet = call.Groups["cmdlet"].Value;
                switch (cmdlet.ToLowerInvariant())
                {
                    case "get-transportagent":
                        output = new Collection<PSObject>(Agents().Root.Descendants("agent").Select((agent, priority) => new PSObject(
                            new PSPropertyInfo("Identity", (string)agent.Attribute("name")),
                            new PSPropertyInfo("Enabled", (bool)agent.Attribute("enabled")),
                            new PSPropertyInfo("Priority", priority + 1))).ToList());
                        break;
                    case "enable-transportagent":
                    case "disable-transportagent":
                        XDocument agents = Agents();
                        XElement named = agents.Root.Descendants("agent").FirstOrDefault(a => string.Equals((string)a.Attribute("name"), call.Groups["identity"].Value, StringComparison.OrdinalIgnoreCase));
                        // An identity that agents.config does not list changes nothing and reports
                        // no error in this stub, whereas the shell writes a non-terminating error
                        // for it.
                        if (named != null)
                        {
                            named.SetAttributeValue("enabled", cmdlet.StartsWith("enable", StringComparison.OrdinalIgnoreCase) ? "true" : "false");
                            agents.Save(AgentsFile);
                        }
                        output = new Collection<PSObject>();
                        break;
                    default:
                        // An unknown cmdlet throws InvalidOperationException in this stub, where
                        // PowerShell throws CommandNotFoundException.
                        throw new InvalidOperationException(string.Format("The term '{0}' is not recognized as a cmdlet.", cmdlet));
                }
            }
            return output;
        }

        /// <summary>
        /// The agents.config of the Exchange install whose snap-in the runspace loaded.
        /// </summary>
        private string AgentsFile
        {
            get
            {
                PSSnapInInfo exchange = configuration.SnapIns.FirstOrDefault(s => s.Name.StartsWith("Microsoft.Exchange.Management.PowerShell", StringComparison.Ordinal));
                if (exchange == null)
                {
                    throw new InvalidOperationException("The term 'Get-TransportAgent' is not recognized: no Exchange snap-in is loaded.");
                }
                return Path.Combine(exchange.ApplicationBase, "..", "TransportRoles", "Shared", "agents.config");
            }
        }

        private XDocument Agents()
        {
            return XDocument.Load(AgentsFile);
        }
    }
}
