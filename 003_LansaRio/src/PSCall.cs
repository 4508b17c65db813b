/*
 * Runs Exchange management cmdlets to read, enable or disable the transport agents named in
 * mecAgents. Each instance builds one PowerShell runspace configuration with an Exchange snap-in.
 * Each method opens its own runspace from that shared configuration and disposes it when done, so
 * the methods can be called in any order and repeatedly. Failures are caught and traced under the
 * Switchboard category and surface only as the boolean result.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace LansaRio
{
    internal class PSCall
    {
        private const string CATEGORY = "Switchboard";
        private PSSnapInException snapInException;
        private RunspaceConfiguration rsConfig;
        private PSSnapInInfo info;
        /// <summary>
        /// Entries alternate between a factory type name and an agent name; every entry is used as
        /// an identity, both when matching Get-TransportAgent output and when building the enable
        /// and disable scripts.
        /// </summary>
        private string[] mecAgents = new string[] 
                                        {"SelraNix.ExchangeAgents.GfiAsRtRoutedAgentFactory",  
                                        "GfiAsRtRoutedAgent", 
                                        "SelraNix.ExchangeAgents.GfiAsRtSubmittedAgentFactory",  
                                        "GfiAsRtSubmittedAgent", 
                                        "SelraNix.ExchangeAgents.GfiAsSmtp2AgentFactory",  
                                        "GfiAsSmtp2Agent", 
                                        "SelraNix.ExchangeAgents.GfiAsSmtpAgentFactory",  
                                        "GfiAsSmtpAgent", 
                                        "MEC.ExchangeAgents.GfiAvRoutingAgentFactory",  
                                        "GfiAvRoutingAgent", 
                                        "MEC.ExchangeAgents.GfiAvSmtpAgentFactory",  
                                        "GfiAvSmtpAgent"};

        public PSCall()
        {
            this.rsConfig = RunspaceConfiguration.Create();
            // Always adds the snap-in named for Exchange 2007.
            this.info = rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
        }

        public PSCall(MSExchangeInstalled msExchange)
        {
            this.rsConfig = RunspaceConfiguration.Create();
            // Relies on the enum order: Exchange2007 gets the Admin snap-in and any later value
            // gets E2010; any other value adds no snap-in, so later cmdlets run without the
            // Exchange commands.
            if (msExchange== MSExchangeInstalled.Exchange2007)
            {
                this.info = this.rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out this.snapInException);
                Trace.WriteLine(string.Format("PSSnapin Loaded: {0}", "Microsoft.Exchange.Management.PowerShell.Admin for Exchange 2007"), CATEGORY);
            }
            else if (msExchange >= MSExchangeInstalled.Exchange2010)
            {
                this.info = this.rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.E2010", out this.snapInException);
                Trace.WriteLine(string.Format("PSSnapin Loaded: {0}", "Microsoft.Exchange.Management.PowerShell.E2010 for Exchange 2010"), CATEGORY);
            }
        }

        internal bool CheckAgents()
        {
            // Starts true, so the result is true unless a listed agent is found disabled: output
            // that holds none of the listed agents gives true, and so does an exception raised
            // before a disabled agent is seen.
            bool agentsEnabled = true;
            try
            {
                using (Runspace rs = RunspaceFactory.CreateRunspace(this.rsConfig))
                {
                    rs.Open();
                    Pipeline pipeline = rs.CreatePipeline();
                    Command transportAgentCmd = new Command("Get-TransportAgent");
                    pipeline.Commands.Add(transportAgentCmd);
                    Collection<PSObject> psObjects = pipeline.Invoke();
                    foreach (PSObject psObject in psObjects)
                    {
                        PSPropertyInfo enabled = psObject.Properties["Enabled"];
                        PSPropertyInfo identity = psObject.Properties["Identity"];

                        bool enabledState = (bool)enabled.Value;
                        string identityName = identity.Value.ToString();
                        // Once one agent is disabled, later objects are skipped, since the break
                        // only leaves the inner loop. Example: GfiAsSmtpAgent reported enabled,
                        // then GfiAvSmtpAgent reported disabled, gives false, and nothing after
                        // them is traced.
                        if (agentsEnabled)
                        {
                            for (int i = 0; i < this.mecAgents.Length; i++)
                            {
                                // The Identity text is matched against each listed name ignoring
                                // case; reported agents not in the list are ignored.
                                if (this.mecAgents[i].Equals(identityName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Trace.WriteLine(string.Format("Check Agents: {0} {1}", this.mecAgents[i], enabledState), CATEGORY);

                                    if (enabledState == false)
                                    {
                                        agentsEnabled = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst checking for Transport Agents: {0}", ex.Message), CATEGORY);
            }

            return agentsEnabled;
        }

        internal bool EnableAgents(string product)
        {
            try
            {
                using (Runspace rs = RunspaceFactory.CreateRunspace(this.rsConfig))
                {
                    rs.Open();
                    Pipeline pipeline = rs.CreatePipeline();
                    for (int i = 0; i < this.mecAgents.Length; i++)
                    {
                        // -Confirm:$false lets the cmdlet run without a confirmation prompt. Every
                        // listed identity is queued as a script in one pipeline and run by the
                        // single Invoke below.
                        string script = "Enable-TransportAgent -Identity \"" + this.mecAgents[i] + "\" -Confirm:$false";
                        pipeline.Commands.AddScript(script);
                        Trace.WriteLine(string.Format("Added script: {0}", script), CATEGORY);
                    }
                    pipeline.Invoke();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst enabling Transport Agents: {0}", ex.Message), CATEGORY);
                // Any exception, from opening the runspace or from a queued script, is traced and
                // gives false; scripts that already ran are not reversed here.
                return false;
            }
        }

        internal bool DisableAgents(string product)
        {
            try
            {
                using (Runspace rs = RunspaceFactory.CreateRunspace(this.rsConfig))
                {
                    rs.Open();
                    Pipeline pipeline = rs.CreatePipeline();
                    for (int i = 0; i < this.mecAgents.Length; i++)
                    {
                        // Mirrors EnableAgents, queuing Disable-TransportAgent for every listed
                        // identity in one pipeline.
                        string script = "Disable-TransportAgent -Identity \"" + this.mecAgents[i] + "\" -Confirm:$false";
                        pipeline.Commands.AddScript(script);
                        Trace.WriteLine(string.Format("Added script: {0}", script), CATEGORY);
                    }
                    pipeline.Invoke();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst disabling Transport Agents: {0}", ex.Message), CATEGORY);
                return false;
            }
        }
    }
}
