/*
 * Applies the configuration changes chosen on a switchboard form while the product's services are
 * stopped, then restarts them and finishes the changes that need them running. Master is the entry
 * point. It stops the listed services, runs either the batch settings work or the unit processing
 * work, waits so that at least about 30 seconds pass before the restart, and restarts the
 * services. In batch mode it then runs the deferred steps, restarting the services again if any of
 * them applied a change, and finally clears old quarantine data. The Options object carries loaded
 * and requested values as well as flags that one stage sets and a later stage reads, such as the
 * quarantine Move, Moved and Delete flags. CheckValues separately validates the requested values
 * and shows an error dialog for the first one that fails. Most steps catch their own exceptions,
 * write to Trace, report through the caller's status bar and error dialogs, and let the next step
 * run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.Win32;

using GFI.Common.Win.Localization;

using MEC.ConfigurationServices;

using IISVirtualDirectory;

namespace LansaRio
{
    /// <summary>
    /// Operations
    /// </summary>
    class Operations
    {
        /// <summary>
        /// Trace category passed with most log lines written here; a few rollback and
        /// quarantine-check lines are written without it.
        /// </summary>
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// Names of the services stopped and started around the work, handled in list order; when
        /// the list is null or empty, StopServices and StartServices do nothing.
        /// </summary>
        private List<string> controlServices;
        /// <summary>
        /// Holds the values loaded at start (the members ending in Load) next to the requested
        /// ones; most steps act only when a pair differs. It also carries flags between stages:
        /// QuarStoresMoved, MoveMEQuarStore, MoveMSECQuarStore, DeleteMeQuarStore and
        /// DeleteMsecQuarStore.
        /// </summary>
        private Options opt;
        /// <summary>
        /// Registry, file, platform, process and product-path helper used by almost every step;
        /// ProcessRemotingPorts builds a new one when this is null.
        /// </summary>
        private Helpers hlp;
        private ServicesHelper svc;
        /// <summary>
        /// May be null. LaunchWork and CheckValues then skip the UI mode change, and
        /// LaunchDeferredWork replaces it with a new UIModeSettings before reading it.
        /// </summary>
        private UIModeSettings uiSettings;

        /// <summary>
        /// Creates, deletes and checks IIS virtual directories for the UI mode steps and the IIS
        /// value checks.
        /// </summary>
        private IISVirDir iisVirDir;

        /// <summary>
        /// Form that receives status text, progress and the remoting port results, and that owns
        /// every dialog shown here. Its RemotingPortSwitchMode decides whether LaunchWork and
        /// CheckValues go beyond the port switch.
        /// </summary>
        private SwitchBoardForm caller;

        /// <summary>
        /// Step counter raised by OpProgress and sent with each status update. It only grows and is
        /// never reset here, so its value is a running count rather than a percentage.
        /// </summary>
        private int opProgress;
        
        private string msgWinCaption = Properties.Resources.MSG_Caption_LansaRio;
        /// <summary>
        /// Last status text passed to OpMessage. Several error paths set it and then pass it to
        /// ManageError, which replaces it with the recovery text once the dialog closes.
        /// </summary>
        private string opMessage = string.Empty;
        /// <summary>
        /// Set by LaunchDeferredWork when a deferred step applied a change; Master reads it to
        /// decide whether to stop and start the services a second time.
        /// </summary>
        private bool deferredWorkExec = false;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="opt"></param>
        /// <param name="hlp"></param>
        /// <param name="controlServices"></param>
        /// <param name="uiSettings"></param>
        /// <param name="iisVirDir"></param>
        /// <param name="caller"></param>
        public Operations(Options opt, Helpers hlp, List<string> controlServices, UIModeSettings uiSettings, IISVirDir iisVirDir, SwitchBoardForm caller)
        {
            // Stores the collaborators as given, with no null checks here; only svc is created by
            // the constructor itself.
            this.opt = opt;
            this.hlp = hlp;
            this.controlServices = controlServices;
            this.uiSettings = uiSettings;
            this.iisVirDir = iisVirDir;
            this.svc = new ServicesHelper(false);
            this.caller = caller;
        }

        /// <summary>
        /// Main Method
        /// Deals with all the Operations
        /// </summary>
        public void Master(bool batchWork)
        {
            // Most steps catch their own exceptions, so only what escapes them reaches the catch
            // below, and that skips every remaining step, including the restart of the services.
            try
            {                
                Trace.WriteLine("Master: Started...", CATEGORY);
                
                // Services are stopped first because the work below rewrites registry values,
                // config files, ports and quarantine folders that they use.
                StopServices();
                // Timing starts after the services have stopped, so only the work itself counts
                // against the wait below.
                DateTime start = DateTime.Now;

                // batchWork picks the settings changes (ports, logging, copies, UI mode,
                // quarantine location) in LaunchWork; otherwise LaunchUnitWork runs the processing
                // enable/disable steps and log clearing.
                if(batchWork)
                    LaunchWork();
                else
                    LaunchUnitWork();

                DateTime stop = DateTime.Now;
                TimeSpan timeDiff = stop - start;

                // Making sure the ports are free if they were in used. Quick operation but worth the wait.
                if (timeDiff.TotalSeconds < 30)
                {
                    this.OpMessage(Properties.Resources.RES_WaitingPorts);
                    // The wait makes up the rest of 30 seconds, with the elapsed time cut down to
                    // whole seconds. Example: work took 12.7 s, (int) gives 12, so the thread
                    // sleeps 18 s and about 30.7 s pass in all; at 29.9 s it sleeps 1 s. At 30 s
                    // or more there is no wait.
                    int waitTime = 30 - (int)timeDiff.TotalSeconds;
                    Thread.Sleep(waitTime * 1000);
                }

                // Services restart in the same order as they were stopped.
                StartServices();

                // The deferred steps write through the configuration services and run only in
                // batch mode, after the restart, because they need the services running.
                if (batchWork)
                    LaunchDeferredWork();

                // When a deferred step changed something while the services were running, they are
                // cycled once more before clean-up.
                if (deferredWorkExec == true)
                {
                    StopServices();
                    StartServices();
                }

                // Clean-up runs last, with services running, and deletes old quarantine data only
                // when the Delete flags in opt are set; PersistQuarantineStore sets them during
                // deferred work.
                LaunchCleanUpWork();

                // Final status text; it is shown even when an earlier step reported an error and
                // carried on.
                OpMessage(Properties.Resources.RES_ChangesApplied);

            }
            catch (Exception e)
            {
                // The dialog is shown before the exception is logged, and Master still writes its
                // stop trace line afterwards.
                ManageError(Properties.Resources.MSG_InternalError);
                Trace.WriteLine(String.Format("error: General Execption in Master: {0}", e.Message), CATEGORY);
            }
            Trace.WriteLine("Master: Stopped.", CATEGORY);
        }

        /// <summary>
        /// 
        /// </summary>
        private void LaunchUnitWork()
        {            
            // The three steps are independent. Each runs when its own flags in opt ask for it, and
            // each catches its own errors, so a failure in one still lets the next one run.
            try
            {
                Trace.WriteLine("Launching unit work...", CATEGORY);

                Trace.WriteLine("EnableMEProcessing: " + opt.EnableMEProcessing, CATEGORY);
                // Either flag starts MEProcessing; the called methods check EnableMEProcessing
                // first, so it wins if both are set.
                if (opt.EnableMEProcessing || opt.DisableMEProcessing)
                    this.MEProcessing();

                Trace.WriteLine("EnableMSECProcessing: " + opt.EnableMSECProcessing, CATEGORY);
                // Same rule as for ME: either flag starts the step, and enable is checked before
                // disable inside.
                if (opt.EnableMSECProcessing || opt.DisableMSECProcessing)
                    this.MSECProcessing();

                Trace.WriteLine("ClearDebugLogs: " + opt.ClearDebugLogs, CATEGORY);
                // ClearLogs checks the same flag again inside, so it is safe to reach with the
                // flag false.
                if (opt.ClearDebugLogs)
                    this.ClearLogs();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                ManageError(Properties.Resources.MSG_InternalError);
            }

        }

        /// <summary>
        /// 
        /// </summary>
        private void LaunchWork()
        {            
            // Runs the settings changes that must happen while the services are stopped. The
            // remoting port switch comes first; every other step is skipped while the caller is in
            // port switch mode.
            try
            {
                Trace.WriteLine("Launching work...", CATEGORY);

                Trace.WriteLine("Remoting Ports Switch", CATEGORY);
                // RemotingPortsChanged decides whether any port differs; ProcessRemotingPorts
                // records the outcome on the caller rather than returning it.
                if (opt.RemotingPortsChanged())
                {
                    Trace.WriteLine("*** OPERATION: Remoting Ports Switch ***", CATEGORY);
                    ProcessRemotingPorts();
                }

                // In remoting port switch mode only the port switch above runs.
                if (caller.RemotingPortSwitchMode == false)
                {

                    Trace.WriteLine("EnableDebugLogging: " + opt.EnableDebugLogging, CATEGORY);
                    // Each of the next three steps runs only when the requested value differs from
                    // the one loaded at start. Example: EnableDebugLogging true with
                    // EnableDebugLoggingLoad false runs Debug; true with true skips it.
                    if (opt.EnableDebugLogging != opt.EnableDebugLoggingLoad)
                        this.Debug();

                    Trace.WriteLine("KeepEmailCopy: " + opt.KeepEmailCopy, CATEGORY);
                    if (opt.KeepEmailCopy != opt.KeepEmailCopyLoad)
                        this.KeepEmailCopy();

                    Trace.WriteLine("FailedMailsNotify: " + opt.FailedMailsNotify, CATEGORY);
                    if (opt.FailedMailsNotify != opt.FailedMailsNotifyLoad)
                        this.FailedMailsNotify();

                    Trace.WriteLine("UIMode: " + opt.UIMode, CATEGORY);
                    // A null uiSettings means there is no UI change to make; otherwise
                    // UIModeConfig runs when SettingsChanged reports any change.
                    if (uiSettings != null && uiSettings.SettingsChanged() == true)
                        this.UIModeConfig();

                    Trace.WriteLine("Quar Store Location Switch", CATEGORY);
                    // The upgrade path takes priority over a plain path change. Both branches
                    // clear QuarStoresMoved first, so a failed copy leaves it false and
                    // LaunchDeferredWork does not persist the new paths.
                    if (opt.IsUpgradeFromMSEC_ME == true)
                    {
                        opt.QuarStoresMoved = false;

                        Trace.WriteLine("*** OPERATION: Quar Store Upgrade Location Switch ***", CATEGORY);
                        // QuarStoreMoveUpgrade decides for each store whether it needs moving and
                        // sets the matching Move flag itself; it returns false after any
                        // exception.
                        if (this.QuarStoreMoveUpgrade() == true)
                        {
                            opt.QuarStoresMoved = true;
                            Trace.WriteLine(string.Format("Quar Store Location Upgrade switched [{0}](MSEC) and [{1}](ME) to target [{2}]",
                                                                opt.MSECQuarStorePathLoad, opt.MEQuarStorePathLoad, opt.QuarStorePath), CATEGORY);
                        }
                    }
                    else if (opt.QuarStorePathLoadChanged() == true)
                    {
                        opt.QuarStoresMoved = false;

                        Trace.WriteLine("*** OPERATION: Quar Store Location Switch ***", CATEGORY);
                        // QuarStoreMove copies both stores and sets both Move flags only after
                        // every copy has succeeded.
                        if (this.QuarStoreMove() == true)
                        {
                            opt.QuarStoresMoved = true;
                            Trace.WriteLine(string.Format("Quar Store Location switched from [{0}] to [{1}]",
                                                                            opt.QuarStorePathLoad, opt.QuarStorePath), CATEGORY);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                ManageError(Properties.Resources.MSG_InternalError);
            }
        }

        /// <summary>
        /// Operations that need the services to be running again.
        /// </summary>
        private void LaunchDeferredWork()
        {
            // Runs after the services are back, for changes written through services that must be
            // running: the UI mode value, the new quarantine paths and the quarantine public URL.
            try
            {
                Trace.WriteLine("Launching Deferred Work...", CATEGORY);
                
                Trace.WriteLine("UIMode Deferred Work:" + opt.UIMode, CATEGORY);
                // Cleared at the start so that Master's extra restart reflects only the steps
                // applied in this run.
                deferredWorkExec = false;
                // With no settings object given, a default one is created; whether it reports a
                // mode change depends on UIModeSettings itself.
                if (uiSettings == null)
                    uiSettings = new UIModeSettings();
                if (uiSettings.SettingsChangedUIMode() == true)
                {
                    // IISUIMode picks the mode value written into the configuration database. The
                    // result of SetUIMode is not checked, so deferredWorkExec is set even when
                    // that write fails.
                    if (uiSettings.IISUIMode == true)
                        SetUIMode((int)MECuiModes.IISMODE);
                    else if (uiSettings.IISUIMode == false)
                        SetUIMode((int)MECuiModes.LOCALMode);

                    deferredWorkExec = true;
                }

                // QuarStoresMoved is true only after LaunchWork copied the stores successfully;
                // the inner condition is the same choice LaunchWork made between the upgrade and
                // the plain move.
                if (opt.QuarStoresMoved == true)
                {
                    Trace.WriteLine("Quarantine Store Deferred Work:" + opt.UIMode, CATEGORY);
                    if (opt.IsUpgradeFromMSEC_ME == true || opt.QuarStorePathLoadChanged() == true)
                    {
                        // Records the new store paths and sets the Delete flags that
                        // LaunchCleanUpWork reads next.
                        this.PersistQuarantineStore();
                        deferredWorkExec = true;
                    }
                }

                Trace.WriteLine("Quarantine Store Public URL Update Deferred Work:", CATEGORY);
                // The public URL is handled apart from the store move. deferredWorkExec is set
                // only when the helper reports success; a false result shows no dialog.
                if (opt.QuarStorePublicUrlChanged() == true)
                {
                    Trace.WriteLine("*** OPERATION: Quar Store Public URL Update ***", CATEGORY);
                    if (hlp.SetQuarantinePublicURL(opt.QuarStorePublicUrl) == true)
                    {
                        Trace.WriteLine(string.Format("Quar Store Public URL switched from [{0}] to [{1}]",
                                                        opt.QuarStorePublicUrlLoad, opt.QuarStorePublicUrl), CATEGORY);

                        deferredWorkExec = true;
                    }
                }

            }
            catch (Exception e)
            {
                // The error is logged and then shown through opMessage, which OpMessage has just
                // set to the internal error text.
                Trace.WriteLine(String.Format("Error: Error whilst performing Deffered Work: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }
        /// <summary>
        /// Called at the end after the services have been restarted
        /// Any action that requires Product Services to be running should remain here
        /// Clean up Oprations in case Product services are required.
        /// </summary>
        private void LaunchCleanUpWork()
        {
            // Runs last, after every restart, because removing the old store data must follow the
            // deferred path update.
            try
            {
                Trace.WriteLine("Launching Clean Up Work...", CATEGORY);

                Trace.WriteLine("Removing Quarantine sorce files...", CATEGORY);
                // Either flag starts removal; QuarStoreRemoveSource checks each flag again for its
                // own store. Its bool result is not used here.
                if (opt.DeleteMeQuarStore == true || opt.DeleteMsecQuarStore == true)
                {
                    QuarStoreRemoveSource();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst performing Cleanup Work: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        /// <summary>
        /// Moving of the Quarantine Store should be done before the services start, but some procedures must take place after the
        /// services have startd and Configuration/Profile Services are available.
        /// </summary>
        private void PersistQuarantineStore()
        {
            // Each Move flag was set by QuarStoreMoveUpgrade (for each store) or QuarStoreMove
            // (both at once). Each Delete flag takes the helper's result, so when saving a new
            // path fails, the old store is kept. Exceptions are not caught here and reach
            // LaunchDeferredWork.
            if(opt.MoveMSECQuarStore == true)
                this.opt.DeleteMsecQuarStore = hlp.SetMSECQuarantineStorePath(this.MSECQuarStorePath);

            if (opt.MoveMEQuarStore == true)
                this.opt.DeleteMeQuarStore = hlp.SetMEQuarantineStorePath(this.MEQuarStorePath);
        }

        /// <summary>
        /// 
        /// </summary>
        private void MEProcessing()
        {
            Trace.WriteLine("EnableMEProcessing: " + opt.EnableMEProcessing, CATEGORY);
            // The comparison uses the enum's underlying values, so it depends on the order of
            // MSExchangeInstalled: values below Exchange2007 take the command-list path, and the
            // rest take the PSCall agent path.
            if (this.hlp.ExchangeInstalled < MSExchangeInstalled.Exchange2007)
            {
                Trace.WriteLine("EnableMEProcessing on NON MS Exchange 2007 or later." + opt.EnableMEProcessing, CATEGORY);
                MEProcessingNonE2K7();
            }
            else
            {
                Trace.WriteLine("EnableMEProcessing on MS Exchange 2007 or later.", CATEGORY);
                MEProcessingE2K7();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MSECProcessing()
        {
            // Same split as MEProcessing, based on the order of the MSExchangeInstalled values.
            if (this.hlp.ExchangeInstalled < MSExchangeInstalled.Exchange2007)
            {
                Trace.WriteLine("EnableMSECProcessing on NON MS Exchange 2007 or later." + opt.EnableMSECProcessing, CATEGORY);
                MSECProcessingNonE2K7();
            }
            else
            {
                Trace.WriteLine("EnableMSECProcessing on MS Exchange 2007 or later.", CATEGORY);
                MSECProcessingE2K7();
            }

            // The VSAPI registry step runs after the processing step, whatever that step's
            // outcome, and only for these four Exchange values; any other value, such as IIS,
            // skips it.
            if (this.hlp.ExchangeInstalled.Equals(MSExchangeInstalled.Exchange2000) ||
                this.hlp.ExchangeInstalled.Equals(MSExchangeInstalled.Exchange2003) ||
                this.hlp.ExchangeInstalled.Equals(MSExchangeInstalled.Exchange2007) ||
                this.hlp.ExchangeInstalled.Equals(MSExchangeInstalled.Exchange2010))
            {
                this.VSAPIProcessing();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MEProcessingNonE2K7()
        {
            // Loads command lists from MECProcesses.xml, picks the one for the platform and the
            // requested direction, and runs its commands one by one.
            try
            {
                bool status = false;
                string msg = string.Empty;
                string msgErr = string.Empty;
                List<MECProcess> listOfCommands = new List<MECProcess>();

                MECProcesses processList = new MECProcesses();

                // When neither flag is set, msg and msgErr stay empty; MEProcessing is only
                // reached when one of them is set.
                if (opt.EnableMEProcessing == true)
                {
                    msg = Properties.Resources.RES_EnableME;
                    msgErr = Properties.Resources.MSG_EnableME_Error;

                }
                else if (opt.DisableMEProcessing == true)
                {
                    msg = Properties.Resources.RES_DisableME;
                    msgErr = Properties.Resources.MSG_DisableME_Error;
                }

                // The file name is relative, so it is looked up in the current working directory;
                // FileMode.Open throws when the file is missing, and the catch below reports that.
                XmlSerializer xs = new XmlSerializer(typeof(MECProcesses));

                using (FileStream fs = new FileStream("MECProcesses.xml", FileMode.Open))
                {
                    processList = (MECProcesses)xs.Deserialize(fs);
                    // Init gets the three product folders before Resolve is called for a list.
                    processList.Init(hlp.ProductFolder, hlp.ProductFolderAS, hlp.ProductFolderESEC);
                    Platform p = hlp.GetPlatform();

                    Trace.WriteLine("Platform: " + p, CATEGORY);

                    OpMessage(msg);
                    // Each platform branch checks enable before disable, so at most one list is
                    // resolved.
                    if (p == Platform.X86)
                    {
                        if (opt.EnableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Enabling ME processing [Non-E2K7 x86] ***", CATEGORY);
                            listOfCommands = processList.Resolve(processList.EnableMENonE2K7x86, MECProcesses.GFIPRODUCT.ME);
                        }
                        else if (opt.DisableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Disabling ME processing [Non-E2K7 x86] ***", CATEGORY);
                            listOfCommands = processList.Resolve(processList.DisableMENonE2K7x86, MECProcesses.GFIPRODUCT.ME);
                        }
                    }

                    if (p == Platform.X64)
                    {
                        if (opt.EnableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Enabling ME processing [Non-E2K7 x64] ***", CATEGORY);
                            listOfCommands = processList.Resolve(processList.EnableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME);
                        }
                        else if (opt.DisableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Disabling ME processing [Non-E2K7 x64] ***", CATEGORY);
                            listOfCommands = processList.Resolve(processList.DisableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME);
                        }
                    }

                    // With an unknown platform the list stays empty and no command runs. The
                    // dialog shows opMessage, which at this point holds msg set by OpMessage
                    // above.
                    if (p == Platform.Unknown)
                    {
                        this.ManageError(opMessage);
                        Trace.WriteLine("Platform is Unkown. No enable/disable of the processes will take place." + p, CATEGORY);
                    }
                }
                // Commands run in list order with ProductFolderAS as their folder. The first
                // failure shows msgErr and stops the loop, leaving the commands already run in
                // effect. Each success raises the progress count.
                for (int c = 0; c < listOfCommands.Count; c++)
                {
                    status = hlp.CreateProcess(listOfCommands[c].Command, listOfCommands[c].Argument, hlp.ProductFolderAS);

                    if (!status)
                    {
                        ManageError(msgErr);
                        break;
                    }
                    OpProgress();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in MEProcessingNonE2K7: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MSECProcessingNonE2K7()
        {
            // Same flow as MEProcessingNonE2K7, with the MSEC lists; the list also depends on
            // whether the Exchange value is IIS and, on x64 IIS, on whether the system is Windows
            // 2008.
            try
            {
                bool status = false;
                string msg = string.Empty;
                string msgErr = string.Empty;
                List<MECProcess> listOfCommands = new List<MECProcess>();

                MECProcesses processList = new MECProcesses();

                // msg and msgErr stay empty when neither flag is set; MSECProcessing is only
                // reached when one of them is set.
                if (opt.EnableMSECProcessing == true)
                {
                    msg = Properties.Resources.RES_EnableMSEC;
                    msgErr = Properties.Resources.MSG_EnableMSEC_Error;
                }
                else if (opt.DisableMSECProcessing == true)
                {
                    msg = Properties.Resources.RES_DisableMSEC;
                    msgErr = Properties.Resources.MSG_DisableMSEC_Error;
                }

                XmlSerializer xs = new XmlSerializer(typeof(MECProcesses));

                using (FileStream fs = new FileStream("MECProcesses.xml", FileMode.Open))
                {
                    processList = (MECProcesses)xs.Deserialize(fs);
                    processList.Init(hlp.ProductFolder, hlp.ProductFolderAS, hlp.ProductFolderESEC);
                    Platform p = hlp.GetPlatform();

                    Trace.WriteLine("Platform: " + p, CATEGORY);
                    OpMessage(msg);
                    if (p == Platform.X86)
                    {

                        if (opt.EnableMSECProcessing)
                        {
                            // MSECProcessing sends only values below Exchange2007 here, so this
                            // IIS branch is reached only if the IIS member orders below
                            // Exchange2007.
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.IIS)
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x86] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.EnableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [Non-E2K7 x86] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.EnableMSECNonE2K7x86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                        }
                        else if (opt.DisableMSECProcessing)
                        {
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.IIS)
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x86] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.DisableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [Non-E2K7 x86] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.DisableMSECNonE2K7x86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                        }
                    }

                    if (p == Platform.X64)
                    {
                        if (opt.EnableMSECProcessing)
                        {
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.IIS)
                            {
                                // On x64 with IIS, Windows 2008 gets its own list, both for enable
                                // and for disable.
                                if (hlp.IsWindows2008)
                                {
                                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x64 for Windows 2008] ***", CATEGORY);
                                    listOfCommands = processList.Resolve(processList.EnableMSECIISx64_2008, MECProcesses.GFIPRODUCT.MSEC);
                                }
                                else
                                {
                                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x64] ***", CATEGORY);
                                    listOfCommands = processList.Resolve(processList.EnableMSECIISx64, MECProcesses.GFIPRODUCT.MSEC);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [Non-E2K7 x64] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.EnableMSECNonE2K7x64, MECProcesses.GFIPRODUCT.MSEC);
                            }
                        }
                        else if (opt.DisableMSECProcessing)
                        {
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.IIS)
                            {
                                if (hlp.IsWindows2008)
                                {
                                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x64 for Windows 2008] ***", CATEGORY);
                                    listOfCommands = processList.Resolve(processList.DisableMSECIISx64_2008, MECProcesses.GFIPRODUCT.MSEC);
                                }
                                else
                                {
                                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x64] ***", CATEGORY);
                                    listOfCommands = processList.Resolve(processList.DisableMSECIISx64, MECProcesses.GFIPRODUCT.MSEC);
                                }

                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [Non-E2K7 x64] ***", CATEGORY);
                                listOfCommands = processList.Resolve(processList.DisableMSECNonE2K7x64, MECProcesses.GFIPRODUCT.MSEC);
                            }
                        }
                    }

                    // With an unknown platform no list is resolved, so no command runs; the dialog
                    // shows msgErr.
                    if (p == Platform.Unknown)
                    {
                        this.ManageError(msgErr);
                        Trace.WriteLine("Platform is Unkown. No enable/disable of the processes will take place." + p, CATEGORY);
                    }
                }
                // Commands run with ProductFolderESEC as their folder. The first failure shows
                // msgErr and stops the loop, leaving the earlier commands applied.
                for (int c = 0; c < listOfCommands.Count; c++)
                {
                    status = hlp.CreateProcess(listOfCommands[c].Command, listOfCommands[c].Argument, hlp.ProductFolderESEC);

                    if (!status)
                    {
                        ManageError(msgErr);
                        break;
                    }
                    OpProgress();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in MSECProcessingNonE2K7: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MEProcessingE2K7()
        {
            // For Exchange2007 and later values, the ME agents are switched through PSCall with
            // the label "me". A false result shows an error dialog but does not throw.
            try
            {
                if (opt.EnableMEProcessing == true)
                {
                    OpMessage(Properties.Resources.RES_EnableME);
                    Trace.WriteLine("*** OPERATION: Enabling ME processing [E2K7] ***", CATEGORY);

                    PSCall ps = new PSCall(hlp.ExchangeInstalled);
                    if (!ps.EnableAgents("me"))
                    {
                        OpMessage(Properties.Resources.MSG_EnableME_Error);
                        ManageError(opMessage);
                    }
                }
                else if (opt.DisableMEProcessing == true)
                {
                    OpMessage(Properties.Resources.RES_DisableME);
                    Trace.WriteLine("*** OPERATION: Disabling ME processing [E2K7] ***", CATEGORY);

                    PSCall ps = new PSCall(hlp.ExchangeInstalled);
                    if (!ps.DisableAgents("me"))
                    {
                        OpMessage(Properties.Resources.MSG_DisableME_Error);
                        ManageError(opMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                Trace.WriteLine(string.Format("Error in MEProcessingE2K7: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void MSECProcessingE2K7()
        {
            try
            {
                // Progress is raised once before either branch, even when neither flag is set.
                OpProgress(); 
                if (opt.EnableMSECProcessing == true)
                {
                    OpMessage(Properties.Resources.RES_EnableMSEC);
                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [E2K7] ***", CATEGORY);

                    PSCall ps = new PSCall(hlp.ExchangeInstalled);
                    // The same PSCall pattern as for ME, with the label "msec".
                    if (!ps.EnableAgents("msec"))
                    {
                        OpMessage(Properties.Resources.MSG_EnableMSEC_Error);
                        ManageError(opMessage);
                    }

                }
                else if (opt.DisableMSECProcessing == true)
                {
                    OpMessage(Properties.Resources.RES_DisableMSEC);
                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [E2K7] ***", CATEGORY);

                    PSCall ps = new PSCall(hlp.ExchangeInstalled);
                    if (!ps.DisableAgents("msec"))
                    {
                        OpMessage(Properties.Resources.MSG_DisableMSEC_Error);
                        ManageError(opMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in MSECProcessingE2K7: {0}", e.Message), CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void VSAPIProcessing()
        {
            // Reads which scanning library the Exchange store service is set to use, and writes
            // the VSAPI registry entry only in the cases described below.
            try
            {
                OpProgress();
                bool msecVSAPISelected = false;
                String dllPath = "";
                String dllName = "";

                // The key sits under the MSExchangeIS service in HKLM. If the key or its Library
                // value is missing, msecVSAPISelected stays false.
                using (RegistryKey vSAPIRegkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan"))
                {
                    if (vSAPIRegkey != null && vSAPIRegkey.GetValue("Library") != null)
                    {
                        dllPath = vSAPIRegkey.GetValue("Library").ToString();
                        dllName = Path.GetFileName(dllPath);
                        // Only the file name is compared, ignoring case. Example: a Library of
                        // "C:\x\VESPA_x64.dll" yields "VESPA_x64.dll", which matches, so the flag
                        // stays false; any other name sets it true.
                        if (dllName.Equals("vespa.dll", StringComparison.InvariantCultureIgnoreCase) ||
                                dllName.Equals("vespa_x64.dll", StringComparison.InvariantCultureIgnoreCase))
                        {
                            msecVSAPISelected = false;
                        }
                        else
                        {
                            msecVSAPISelected = true;
                        }
                    }
                }

                // The entry is written only while the flag is false. Example: enabling while
                // Library names "other.dll" sets the flag true, so nothing is written and no
                // message is shown.
                if (opt.EnableMSECProcessing == true)
                {
                    // Check to see if MSEC's VSAPI has been selected already.
                    if (msecVSAPISelected == false)
                    {
                        OpMessage(Properties.Resources.RES_EnableMSEC);
                        Trace.WriteLine("*** OPERATION: Enabling VSAPI processing ***", CATEGORY);
                        if (!hlp.WriteVSAPIRegistryEntry(true))
                        {
                            ManageError(Properties.Resources.MSG_InternalError);
                        }
                    }
                }
                else if (opt.DisableMSECProcessing == true)
                {
                    // Check to see if MSEC's VSAPI has been selected already.
                    if (msecVSAPISelected == false)
                    {
                        OpMessage(Properties.Resources.RES_DisableMSEC);
                        Trace.WriteLine("*** OPERATION: Disabling VSAPI processing ***", CATEGORY);
                        if (!hlp.WriteVSAPIRegistryEntry(false))
                        {
                            ManageError(Properties.Resources.MSG_InternalError);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This catch sets the status text but shows no dialog, unlike most other steps.
                OpMessage(Properties.Resources.MSG_InternalError);
                Trace.WriteLine(String.Format("Error in VSAPIProcessing: {0}", e.Message), CATEGORY);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ClearLogs()
        {
            try
            {
                // Progress is raised before the flag is checked, so it counts even when nothing is
                // cleared.
                OpProgress();

                if (opt.ClearDebugLogs == true)
                {
                    OpMessage(Properties.Resources.RES_ClearLogs);
                    Trace.WriteLine("*** OPERATION: Clearing debug logs ***", CATEGORY);

                    // A false result from DeleteDebugLogs shows its own error text; an exception
                    // shows the internal error text.
                    if (!hlp.DeleteDebugLogs())
                    {
                        OpMessage(Properties.Resources.MSG_ClearLogs_Error);
                        ManageError(opMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        private void FailedMailsNotify()
        {
            // Writes the failed mails notify option into the Attendant's ASettings.xml when the
            // requested value differs from the loaded one.
            try
            {
                OpProgress();
                // The same test LaunchWork made, repeated so that this method can be called on its
                // own.
                if (opt.FailedMailsNotify != opt.FailedMailsNotifyLoad)
                {
                    if (opt.FailedMailsNotify == true)
                    {
                        Trace.WriteLine("*** OPERATION: Enable Failed Mails Notify option ***", CATEGORY);
                        OpMessage(Properties.Resources.MSG_EnableFailedMailsNotify);
                    }
                    else
                    {
                        Trace.WriteLine("*** OPERATION: Disable Failed Mails Notify option ***", CATEGORY);
                        OpMessage(Properties.Resources.MSG_DisableFailedMailsNotify);
                    }

                    Trace.WriteLine(string.Format("Failed Mails Notify option setting: {0}", opt.FailedMailsNotify), CATEGORY);

                    FailedMailsNotifyOption failedMailsOpt = new FailedMailsNotifyOption();

                    // The settings file path is built from ProductFolderAttendant, for example
                    // "<Attendant folder>\Data\ASettings.xml", and must be set before SetOption.
                    failedMailsOpt.ASettingsFilePath = Path.Combine(hlp.ProductFolderAttendant, @"Data\ASettings.xml");
                    failedMailsOpt.SetOption(opt.FailedMailsNotify);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                // On an exception only the status text changes; no dialog is shown.
                OpMessage(Properties.Resources.MSG_InternalError);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void Debug()
        {
            // Writes the Debug flag into seven product registry keys and switches managed tracing
            // in every .config file under the product folder, then shows one error dialog if any
            // part failed.
            try
            {
                OpProgress();
                bool statusError = false;

                if (opt.EnableDebugLogging != opt.EnableDebugLoggingLoad)
                {
                    // Enable or Disable debug logging.
                    Trace.WriteLine("*** OPERATION: Enabling debug logging ***", CATEGORY);
                    // The trace text says "Enabling" in both directions; the second line logs the
                    // actual target value.
                    Trace.WriteLine(string.Format("Enabling debug logging setting: {0}", opt.EnableDebugLogging), CATEGORY);
                    bool regWrittenSuccess = false;
                    bool configNetXmlSuccess = false;
                    bool regWrittenSuccessAS = false;
                    bool regWrittenSuccessAct = false;
                    bool regWrittenSuccessAtt = false;
                    bool regWrittenSuccessBack = false;
                    bool regWrittenSuccessWww = false;
                    // The flag is written as a DWORD of 1 or 0 to the Debug value under each key's
                    // Config subkey.
                    int dbgFlag = 0;
                    if(opt.EnableDebugLogging)
                        dbgFlag = 1;

                    // Write to the product registry keys
                    regWrittenSuccess = hlp.WriteRegistryEntry(hlp.ProductRegKey, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    // Every write is attempted even if an earlier one fails; the results are
                    // combined below. configNetXmlSuccess holds the result for ProductRegKeyESEC.
                    regWrittenSuccessAS = hlp.WriteRegistryEntry(hlp.ProductRegKeyAS, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    configNetXmlSuccess = hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    regWrittenSuccessAct = hlp.WriteRegistryEntry(hlp.ProductRegKeyActions, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    regWrittenSuccessAtt = hlp.WriteRegistryEntry(hlp.ProductRegKeyAttendant, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    regWrittenSuccessBack = hlp.WriteRegistryEntry(hlp.ProductRegKeyBackend, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    regWrittenSuccessWww = hlp.WriteRegistryEntry(hlp.ProductRegKeyWwwConf, "Config", "Debug", dbgFlag, RegistryValueKind.DWord);
                    
                    // Enable or Disable .Net tracing in the managed code.
                    List<string> filenames = new List<string>();
                    // Collects every *.config file in the product folder and all its subfolders. A
                    // missing folder makes GetFiles throw, which the catch below handles without a
                    // dialog.
                    filenames.AddRange(Directory.GetFiles(hlp.ProductFolder, "*.config", SearchOption.AllDirectories));

                    if (filenames.Count > 0)
                    {
                        foreach (string configFile in filenames)
                        {
                            // A failed file sets statusError, but the loop continues with the
                            // remaining files.
                            if (!hlp.SetManagedTracingSettings(configFile, opt.EnableDebugLogging))
                            {
                                statusError = true;
                            }
                        }
                    }

                    // Check operation status and display message to user.
                    if (!regWrittenSuccess || !regWrittenSuccessAS || !configNetXmlSuccess || !regWrittenSuccessAct || !regWrittenSuccessAtt
                            || !regWrittenSuccessBack || !regWrittenSuccessWww)
                        statusError = true;

                    // A single dialog covers all failures, and its text depends on the direction
                    // of the change.
                    if (statusError)
                    {
                        if (opt.EnableDebugLogging == true)
                        {
                            OpMessage(Properties.Resources.MSG_EnableDebug_Error);
                            ManageError(opMessage);
                        }
                        else
                        {
                            OpMessage(Properties.Resources.MSG_DisableDebug_Error);
                            ManageError(opMessage);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void KeepEmailCopy()
        {
            try
            {
                // The option becomes 1 or 0 and is stored in the product config file or in the
                // registry, depending on the Exchange version.
                OpProgress();
                int configArchiveValue = 0;
                if (opt.KeepEmailCopy == true)
                {
                    // Enable to Keep E-mail Copy.
                    configArchiveValue = 1;
                    Trace.WriteLine("*** OPERATION: Enabling email copy ***", CATEGORY);
                }
                else
                {
                    // Disable to Keep E-mail Copy.
                    configArchiveValue = 0;
                    Trace.WriteLine("*** OPERATION: Disabling email copy ***", CATEGORY);
                }

                OpMessage(Properties.Resources.RES_KeepCopy);

                // For Exchange2007 and later values, SourceArchives is written as the text "1" or
                // "0" to the product config file; for older values it is a DWORD under the Config
                // subkey of ProductRegKey.
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2007)
                {
                    if (!hlp.WriteToProductConfigFile("SourceArchives", configArchiveValue.ToString()))
                    {
                        OpMessage(Properties.Resources.MSG_KeepCopy_Error);
                        ManageError(opMessage);
                    }
                }
                else
                {
                    if (!hlp.WriteRegistryEntry(hlp.ProductRegKey, "Config", "SourceArchives", configArchiveValue, RegistryValueKind.DWord))
                    {
                        OpMessage(Properties.Resources.MSG_KeepCopy_Error);
                        ManageError(opMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ProcessRemotingPorts()
        {
            // Moves the remoting ports in the listed config files and registry URLs from the
            // loaded values to the requested ones. Files are backed up first and restored if
            // anything throws, and the outcome and ports are reported back to the caller.
            OpMessage(Properties.Resources.RES_RPortSwitch);
            OpProgress();
            
            // Parallel lists: the same index holds an original file and its backup. Only files
            // whose backup succeeded are added, so only those are switched and restored.
            List<string> operatedFilesActual = new List<string>();
            List<string> operatedFilesBackup = new List<string>();
            // Becomes true once a port pair actually differs. An exception before that point skips
            // the restore and leaves the caller's RemotingPortSwitchSuccess as it was.
            bool rollbackProcedure = false;

            try
            {
                // In case actions triggered from the CMC
                if (hlp == null)
                {
                    // The new helper gets its Attendant port from this class's
                    // AttendantServicePort property.
                    hlp = new Helpers();
                    hlp.AttendantServicePort = AttendantServicePort;
                }

                RemotingPorts remotingPorts = new RemotingPorts();
                // Load returns the instance used from here on; its ConfigFileList and PortList
                // drive the rest of the switch.
                remotingPorts = remotingPorts.Load();

                // Get list of config files that will be affected by the swithc.
                for (int i = 0; i < remotingPorts.ConfigFileList.Count; i++)
                {
                    // Make absolute path.
                    string configfile = Path.Combine(hlp.ProductFolder, remotingPorts.ConfigFileList[i]);
                    // The backup sits next to the file with ".rpc" added. Example:
                    // "C:\P\app.config" becomes "C:\P\app.config.rpc"; the restore removes those
                    // last four characters again.
                    string configfileBackup = string.Format("{0}{1}", configfile, ".rpc"); // *.rpc backup file.
                    try
                    {
                        // An old backup is overwritten. Read-only is cleared on the copy because
                        // File.Delete fails on read-only files, and the backup is deleted after a
                        // successful switch.
                        System.IO.File.Copy(configfile, configfileBackup, true);
                        FileAttributes fileAttributes = System.IO.File.GetAttributes(configfileBackup);
                        if (fileAttributes.HasFlag(FileAttributes.ReadOnly))
                        {
                            System.IO.File.SetAttributes(configfileBackup, fileAttributes & ~FileAttributes.ReadOnly);
                        }
                        operatedFilesActual.Add(configfile);
                        operatedFilesBackup.Add(configfileBackup);
                    }
                    catch (FileNotFoundException)
                    {
                        // File not found, add to the list and disable.
                        Trace.WriteLine(string.Format("Warning: File [{0}] was NOT found!", configfile), CATEGORY);
                    }
                }

                // RemotingPortsLoad and RemotingPorts are matched by index, over the pairs both
                // hold. Index 0 is the backend port and index 1 is the Attendant port, as shown
                // where they are handed to the caller below.
                for (int i = 0; i < Math.Min(opt.RemotingPortsLoad.Count, opt.RemotingPorts.Count); i++)
                {
                    // Only pairs that differ are switched. Example: loaded [9000, 9001] and
                    // requested [9000, 9101] switch only index 1, from 9001 to 9101. For each pair
                    // the files change first, then the registry, then the PortList entry that is
                    // saved.
                    if (opt.RemotingPortsLoad[i] != opt.RemotingPorts[i])
                    {
                        rollbackProcedure = true;
                        
                        // Both calls throw on failure: RemotingPortSwitch rethrows and the
                        // registry method throws after a failed write. Either one sends control to
                        // the rollback below.
                        RemotingPortSwitch(operatedFilesActual, opt.RemotingPortsLoad[i], opt.RemotingPorts[i]);
                        RemotingPortSwitchRegistry(opt.RemotingPortsLoad[i], opt.RemotingPorts[i]);

                        // Update RemotingPorts.xml (ports and files)
                        remotingPorts.PortList[i].Port = opt.RemotingPorts[i];
                    }
                }

                // Save new Ports to the XML (including the remoting files that were updated.)
                remotingPorts.Save(remotingPorts);

                // Cleaning up backup files if the operations succedded.
                for (int i = 0; i < operatedFilesBackup.Count; i++)
                {
                    // Backups are removed only after every pair has been switched and the port
                    // list has been saved.
                    System.IO.File.Delete(operatedFilesBackup[i]);
                }

                // The caller reads index 0 as the backend port and index 1 as the Attendant port,
                // so RemotingPorts needs at least two entries here.
                caller.RemotingPortBackend = opt.RemotingPorts[0];
                caller.RemotingPortAttendant = opt.RemotingPorts[1];
                
                caller.RemotingPortSwitchSuccess = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Exception encountered during Remoting Port Switch: {0}", e.Message), CATEGORY);

                // Rollback procedures must be executed - need to revert back using backup files.
                Trace.WriteLine("Reverting back using backup files");
                // The restore has its own try so that a failure during rollback still marks the
                // switch as failed on the caller.
                try
                {
                    if (rollbackProcedure == true)
                    {
                        // Deleting configuration operated files, replacing with backup.
                        for (int i = 0; i < operatedFilesBackup.Count; i++)
                        {
                            try
                            {
                                // Each file is restored in its own try, so one failed copy does
                                // not stop the others. Removing the last four characters turns
                                // "app.config.rpc" back into "app.config".
                                System.IO.File.Copy(operatedFilesBackup[i], operatedFilesBackup[i].Remove(operatedFilesBackup[i].Length - 4), true);
                                Trace.WriteLine(string.Format("Rollback from: {0}", operatedFilesBackup[i]), CATEGORY);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(string.Format("Error: Rollback of Remoting Port failed during Backup copy to Original of file: {0} with error: {1}", operatedFilesBackup[i], ex.Message), CATEGORY);
                            }
                        }
                        // Reverting the ports back in the registry.
                        for (int i = 0; i < Math.Min(opt.RemotingPortsLoad.Count, opt.RemotingPorts.Count); i++)
                        {
                            // Calling with the ports swapped rewrites any registry URL now on the
                            // new port back to the loaded port, including entries changed before
                            // the failure.
                            if (opt.RemotingPortsLoad[i] != opt.RemotingPorts[i])
                            {
                                try
                                {
                                    RemotingPortSwitchRegistry(opt.RemotingPorts[i], opt.RemotingPortsLoad[i]);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(string.Format("Error: Rollback of Remoting Port failed during reverting back of registry with error: {0}", ex.Message), CATEGORY);
                                }
                            }
                        }

                        // Return original values to be returned.
                        caller.RemotingPortBackend = opt.RemotingPortsLoad[0];
                        // The caller gets the loaded ports back, so its display matches the
                        // restored state.
                        caller.RemotingPortAttendant = opt.RemotingPortsLoad[1];

                        caller.RemotingPortSwitchSuccess = false;
                    }
                }
                catch (Exception ex)
                {
                    // Reached only if the restore itself throws outside the inner try blocks; the
                    // switch is still marked as failed.
                    caller.RemotingPortSwitchSuccess = false;
                    Trace.WriteLine(string.Format("Error: Exception encountered during Rollback of Remoting Port Switch: {0}", ex.Message), CATEGORY);
                }
            }
            
        }

        /// <summary>
        /// Switch MSEC IPC Ports in the configuration files
        /// </summary>
        private void RemotingPortSwitch(List<string> mecConfigFiles, int currentPort, int targetPort)
        {
            // Rewrites the port in six kinds of nodes in each file: wellknown client URLs, client
            // URLs, two kinds of channel port attributes, namespaced RemotingClientSettings URLs
            // (the only call with the last argument true), and appSettings values.
            try
            {
                OpProgress();
                for (int cfg = 0; cfg < mecConfigFiles.Count; cfg++)
                {
                    RemotingPort rp = new RemotingPort();
                    rp.Switch(mecConfigFiles[cfg], "//system.runtime.remoting/application/client/wellknown[@url]", "url", currentPort, targetPort, false);
                    rp.Switch(mecConfigFiles[cfg], "//system.runtime.remoting/application/client[@url]", "url", currentPort, targetPort, false);
                    rp.Switch(mecConfigFiles[cfg], "//system.runtime.remoting/application/channels/channel[@port]", "port", currentPort, targetPort, false);
                    rp.Switch(mecConfigFiles[cfg], "//system.runtime.remoting/application/client/channels/channel[@port]", "port", currentPort, targetPort, false);
                    rp.Switch(mecConfigFiles[cfg], "xns:RemotingClientSettings/xns:Component/xns:URL", "url", currentPort, targetPort, true);
                    rp.Switch(mecConfigFiles[cfg], "//appSettings/add[@value]", "value", currentPort, targetPort, false);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                // The exception is rethrown after logging so that ProcessRemotingPorts runs its
                // rollback.
                throw;
            }
        }

        /// <summary>
        /// Switch MSEC IPC Ports in MEC registry settings.
        /// </summary>
        private void RemotingPortSwitchRegistry(int currentPort, int targetPort)
        {
            // Checks four URL values under the Config subkey of ProductRegKeyAS and rewrites those
            // whose port equals currentPort. Empty or blank values are skipped.
            OpProgress();
            string[] regKeys = { "pftrainingurl", "pftrainurlews", "tickmanurl", "notifhlpurl" };
            for (int i = 0; i < regKeys.Length; i++)
            {
                // Get MSEC PF Training Configuration URI
                string urlUri = hlp.GetRegistryEntry(hlp.ProductRegKeyAS, "Config", regKeys[i]);
                // new Uri throws on a value that is not an absolute URI; that exception reaches
                // ProcessRemotingPorts and triggers its rollback.
                if (!string.IsNullOrWhiteSpace(urlUri))
                {
                    System.Uri configUri = new Uri(urlUri);
                    int configPort = configUri.Port;
                    if (configPort == currentPort)
                    {
                        // Build new URI with new port; user info, path and query are kept
                        UriBuilder newURI = new UriBuilder(configUri);
                        // Old and new Port
                        newURI.Port = targetPort;

                        // Writing along all the bits and pieces of the Remoting Port switch so that we can roll out all those changes
                        // in case there was a registry write failure, in which case there was a likely chance that config files had
                        // already been switched. We'll need to be able to roll back.
                        bool regWrittenSuccessAS = hlp.WriteRegistryEntry(hlp.ProductRegKeyAS, "Config", regKeys[i], newURI.ToString(), RegistryValueKind.String);
                        if (regWrittenSuccessAS)
                        {
                            Trace.WriteLine(string.Format("Remoting port switch from: {0} to {1} in registry {2}/{3}", configPort, targetPort, hlp.ProductRegKeyAS, "Config"), CATEGORY);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Failed Remoting port switch from: {0} to {1} in registry {2}/{3}", configPort, targetPort, hlp.ProductRegKeyAS, "Config"), CATEGORY);
                            throw new Exception("Remoting Port Switch Registry task failed. Throwing exception to trigger rollback.");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Moves Quarantin Stores to the location chosen by the user, the algorithm will take pairs of Quarantine Stores from each product
        /// For ME:
        ///     Orignal location: %install dir%\Quarantine
        ///     Changed to location -> opt.QuarStorePath \%ME product name%\Quarantine
        ///     Copied into its new location and set in the ME related configuration file.
        /// For MSEC:
        ///     Orignal location: %install dir%\QuarStoreFB
        ///     Changed to location -> opt.QuarStorePath \%MSEC product name%\QuarStoreFB
        ///     Copied into its new location and set in the MSEC related configuration file.
        /// </summary>
        /// <returns></returns>
        private bool QuarStoreMoveUpgrade()
        {
            // The store paths that were loaded are compared with the new root, and each store that
            // is not already under it is copied there. The old data is left in place for
            // LaunchCleanUpWork.
            try
            {
                OpMessage(Properties.Resources.RES_QuarStoreCreate);

                // A plain, case-sensitive substring test after trailing backslashes are trimmed.
                // Example: the target "D:\Q\" becomes "D:\Q", and a loaded path of
                // "D:\Q\Name\QuarStoreFB" contains it, so that store is not moved.
                opt.MoveMSECQuarStore = ! opt.MSECQuarStorePathLoad.Contains(opt.QuarStorePath.TrimEnd('\\'));
                opt.MoveMEQuarStore = !opt.MEQuarStorePathLoad.Contains(opt.QuarStorePath.TrimEnd('\\'));
                
                if( opt.MoveMEQuarStore == true)
                {
                    // Current
                    DirectoryInfo diMeQuarStoreLocation = new DirectoryInfo(opt.MEQuarStorePathLoad);
                    Trace.WriteLine(string.Format("Current ME Quarantine Store Location: {0}", opt.MEQuarStorePathLoad), CATEGORY);
                    // New
                    string meQuarStorePath = Path.Combine(opt.QuarStorePath, hlp.ProductNameAS, "Quarantine");
                    // The ME target is built the same way as the MEQuarStorePath property: new
                    // root, the ProductNameAS folder, then "Quarantine".
                    DirectoryInfo diMeQuarStoreLocationNew = new DirectoryInfo(meQuarStorePath);
                    Trace.WriteLine(string.Format("New ME Quarantine Store Location: {0}", meQuarStorePath), CATEGORY);

                    // The root is created first, then every source subfolder is recreated and
                    // every file copied with overwrite. Each target path is made by replacing the
                    // source root text with the target root, for example
                    // "C:\Old\Quarantine\a\m.eml" becomes "<new ME store>\a\m.eml".
                    if (!Directory.Exists(diMeQuarStoreLocationNew.FullName))
                    {
                        Directory.CreateDirectory(diMeQuarStoreLocationNew.FullName);
                    }

                    //Now Create all of the directories
                    foreach (string dirPath in Directory.GetDirectories(diMeQuarStoreLocation.FullName, @"*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(diMeQuarStoreLocation.FullName, diMeQuarStoreLocationNew.FullName));

                    //Copy all the files & Replaces any files with the same name
                    foreach (string newPath in Directory.GetFiles(diMeQuarStoreLocation.FullName, @"*.*", SearchOption.AllDirectories))
                        File.Copy(newPath, newPath.Replace(diMeQuarStoreLocation.FullName, diMeQuarStoreLocationNew.FullName), true);

                }
                else
                {
                    Trace.WriteLine(string.Format("Current ME Quarantine Store Location does not need to be moved: {0}", opt.MEQuarStorePathLoad), CATEGORY);
                }
                
                if (opt.MoveMSECQuarStore == true)
                {
                    // Current
                    DirectoryInfo diMsecQuarStoreLocation = new DirectoryInfo(opt.MSECQuarStorePathLoad);
                    Trace.WriteLine(string.Format("Current MSEC Quarantine Store Location: {0}", opt.MSECQuarStorePathLoad), CATEGORY);
                    // New
                    DirectoryInfo diMsecQuarStoreLocationNew = new DirectoryInfo(MSECQuarStorePath);
                    Trace.WriteLine(string.Format("New MSEC Quarantine Store Location: {0}", MSECQuarStorePath), CATEGORY);
                    if (!Directory.Exists(diMsecQuarStoreLocationNew.FullName))
                    {
                        Directory.CreateDirectory(diMsecQuarStoreLocationNew.FullName);
                    }

                    //Now Create all of the directories
                    foreach (string dirPath in Directory.GetDirectories(diMsecQuarStoreLocation.FullName, @"*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(diMsecQuarStoreLocation.FullName, diMsecQuarStoreLocationNew.FullName));

                    //Copy all the files & Replaces any files with the same name
                    foreach (string newPath in Directory.GetFiles(diMsecQuarStoreLocation.FullName, @"*.*", SearchOption.AllDirectories))
                        File.Copy(newPath, newPath.Replace(diMsecQuarStoreLocation.FullName, diMsecQuarStoreLocationNew.FullName), true);
                }
                else
                {
                    Trace.WriteLine(string.Format("Current MSEC Quarantine Store Location does not need to be moved: {0}", opt.MSECQuarStorePathLoad), CATEGORY);
                }

                // True only after both stores were handled. An exception returns false, but a Move
                // flag set above keeps its value and a store already copied stays copied.
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Quar Store Location QuarStoreLocMove() encountered exception: {0}", e.Message), CATEGORY);

                return false;
            }
        }
        
        /// <summary>
        /// Quarantine Store Location modification and data copy.
        /// </summary>
        private bool QuarStoreMove()
        {
            // Copies both stores to the folders given by MEQuarStorePath and MSECQuarStorePath,
            // whether or not they are already there. Both Move flags are set only after every copy
            // succeeds; an exception returns false and leaves the flags as they were.
            try
            {
                OpMessage(Properties.Resources.RES_QuarStoreCreate);

                DirectoryInfo diMeQuarStoreLocation = new DirectoryInfo(opt.MEQuarStorePathLoad);
                DirectoryInfo diMsecQuarStoreLocation = new DirectoryInfo(opt.MSECQuarStorePathLoad);

                Trace.WriteLine(string.Format("Current ME Quarantine Store Location: {0}", opt.MEQuarStorePathLoad), CATEGORY);
                Trace.WriteLine(string.Format("Current MSEC Quarantine Store Location: {0}", opt.MSECQuarStorePathLoad), CATEGORY);
   
                DirectoryInfo diMeQuarStoreLocationNew = new DirectoryInfo(MEQuarStorePath);
                DirectoryInfo diMsecQuarStoreLocationNew = new DirectoryInfo(MSECQuarStorePath);

                Trace.WriteLine(string.Format("New ME Quarantine Store Location: {0}", MEQuarStorePath), CATEGORY);
                Trace.WriteLine(string.Format("New MSEC Quarantine Store Location: {0}", MSECQuarStorePath), CATEGORY);

                if (!Directory.Exists(diMeQuarStoreLocationNew.FullName))
                {
                    Directory.CreateDirectory(diMeQuarStoreLocationNew.FullName);
                }
                if (!Directory.Exists(diMsecQuarStoreLocationNew.FullName))
                {
                    Directory.CreateDirectory(diMsecQuarStoreLocationNew.FullName);
                }

                //Now Create all of the directories
                foreach (string dirPath in Directory.GetDirectories(diMeQuarStoreLocation.FullName, @"*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(diMeQuarStoreLocation.FullName, diMeQuarStoreLocationNew.FullName));
                // Folder trees are recreated for both stores before any file is copied, so every
                // target folder exists by the time files arrive.
                foreach (string dirPath in Directory.GetDirectories(diMsecQuarStoreLocation.FullName, @"*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(diMsecQuarStoreLocation.FullName, diMsecQuarStoreLocationNew.FullName));

                //Copy all the files & Replaces any files with the same name
                foreach (string newPath in Directory.GetFiles(diMeQuarStoreLocation.FullName, @"*.*", SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(diMeQuarStoreLocation.FullName, diMeQuarStoreLocationNew.FullName), true);
                // Existing files with the same name in the new location are overwritten.
                foreach (string newPath in Directory.GetFiles(diMsecQuarStoreLocation.FullName, @"*.*", SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(diMsecQuarStoreLocation.FullName, diMsecQuarStoreLocationNew.FullName), true);

                opt.MoveMEQuarStore = true;
                opt.MoveMSECQuarStore = true;
                
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Quar Store Location QuarStoreLocMove() encountered exception: {0}", e.Message), CATEGORY);

                return false;
            }
        }

        /// <summary>
        /// Removing data from the old Quarantine Store Location
        /// </summary>
        private bool QuarStoreRemoveSource()
        {
            try
            {
                // Empties the store folders that were loaded at start and keeps the folders
                // themselves. Each store is handled in its own try, so a failure on one still lets
                // the other be cleared.
                OpProgress();
                OpMessage(Properties.Resources.RES_QuarStoreDelete);

                DirectoryInfo diMeQuarStoreLocation = new DirectoryInfo(opt.MEQuarStorePathLoad);
                DirectoryInfo diMsecQuarStoreLocation = new DirectoryInfo(opt.MSECQuarStorePathLoad);

                if (opt.DeleteMeQuarStore == true)
                {
                    try
                    {
                        // All files in the tree are deleted first, then each top-level subfolder
                        // is removed with its contents.
                        foreach (FileInfo file in diMeQuarStoreLocation.GetFiles("*", SearchOption.AllDirectories))
                            file.Delete();
                        foreach (DirectoryInfo subDirectory in diMeQuarStoreLocation.GetDirectories())
                            subDirectory.Delete(true);

                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("Error: ME Quar Store source remove encountered exception: {0}", e.Message), CATEGORY);
                    }
                }

                if (opt.DeleteMsecQuarStore == true)
                {
                    try
                    {
                        foreach (FileInfo file in diMsecQuarStoreLocation.GetFiles("*", SearchOption.AllDirectories))
                            file.Delete();
                        foreach (DirectoryInfo subDirectory in diMsecQuarStoreLocation.GetDirectories())
                            subDirectory.Delete(true);                        
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("Error: MSEC Quar Store source remove encountered exception: {0}", e.Message), CATEGORY);
                    }
                }

                // True even when a store's removal failed inside its own try; only exceptions
                // outside those blocks return false.
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Quar Store Location QuarStoreLocMoveConfigSave() encountered exception: {0}", e.Message), CATEGORY);
                return false;
            }

        }

        /// <summary>
        /// Modifies UI Mode Configurations - Selects between IIS and Local Profile
        /// If adjusting the Virtual Directory, the Previous Virtual Directory will be removed at first.
        /// </summary>
        private void UIModeConfig()
        {
            try
            {
                // The target comes from opt.UIMode, not from uiSettings. IIS and local mode each
                // have a method that returns false on failure; any other value only writes trace
                // lines.
                OpProgress();

                if (opt.UIMode == MECuiModes.IISMODE)
                {
                    OpMessage(Properties.Resources.RES_EnableUiModeIIS);
                    Trace.WriteLine("*** OPERATION: Enabling IIS UI mode ***", CATEGORY);

                    if (!UIModeConfigIIS())
                    {
                        OpMessage(Properties.Resources.MSG_UIModeIIS_Err);
                        ManageError(opMessage);
                    }
                }
                else if (opt.UIMode == MECuiModes.LOCALMode)
                {
                    OpMessage(Properties.Resources.RES_EnableUiModeLocal);
                    Trace.WriteLine("*** OPERATION: Enabling Local UI mode ***", CATEGORY);
                    if (!UIModeConfigLocal())
                    {
                        OpMessage(Properties.Resources.MSG_UIModeLocal_Err);
                        ManageError(opMessage);
                    }
                }
                else
                {
                    Trace.WriteLine("*** OPERATION: Enabling Local UI mode ***", CATEGORY);
                    Trace.WriteLine("Warning: MEC UI mode was set to NONE", CATEGORY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
            }
        }

        /// <summary>
        /// UIModeConfigLocal
        /// </summary>
        /// <returns></returns>
        private bool UIModeConfigLocal()
        {
            // Switches to the local host. The old configuration virtual directory is removed
            // (failure only logged), the Attendant's Cassini plug-in is enabled, the web.config
            // files are swapped when the mode changed, and the shortcut is set to host 1. status
            // is overwritten at each step; only the Cassini and config file steps can return false
            // early.
            string errorInfo = string.Empty;
            bool status = false;
            OpProgress();


            // Delete IIS Virutal Directory.
            if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad, out errorInfo))
                status = true;
            else
            {
                Trace.WriteLine("Error: " + errorInfo, CATEGORY);
                status = false;
            }

            // Enable Attendant Cassini Host
            OpProgress();
            // A false from SwitchCassiniHost returns false at once, before the config files and
            // the shortcut are touched.
            if (SwitchCassiniHost(hlp.ProductFolderAttendant, true))
                status = true;
            else
            {
                Trace.WriteLine(string.Format("Error: Error whilst modifying {0}", Path.Combine(hlp.ProductFolder, @"Data\asettings.xml")), CATEGORY);
                return false;
            }

            // Configuration files switch.
            OpProgress();
            // web.config is swapped only when the mode itself changed, so a repeated local setting
            // leaves the files as they are.
            if (uiSettings.SettingsChangedUIMode())
            {
                if (SwitchConfigfiles(hlp.ProductFolder, opt.UIMode))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst Switch Configuration files.", CATEGORY);
                    return false;
                }
            }

            UriBuilder newUri = new UriBuilder();
            newUri.Path = Path.Combine(hlp.ProductFolder, "WwwLauncher\\MEC.Cassini.Launcher.exe");
            newUri.Scheme = "file";

            // Update the URL shortcut settings
            ModifyShortcut(hlp.ProductFolder, false);
            // The warning is shown whenever the method gets this far.
            DisplayMsgBox(Properties.Resources.MSG_UIModeLocal_Warn, MessageBoxIcon.Exclamation);

            return status;
        }

        /// <summary>
        /// UIModeConfigIIS
        /// </summary>
        /// <returns></returns>
        private bool UIModeConfigIIS()
        {
            // Sets up IIS mode: virtual directories are recreated when needed, registry settings
            // are written, the Cassini plug-in is disabled, the config files are swapped and the
            // shortcut is set to host 0. status is overwritten by each step, so it reports the
            // last step that set it; only a failed creation of the configuration or services
            // directory, or a failed Cassini or config file step, returns false early.
            string errorInfo = string.Empty;
            bool status = false;
            OpProgress();

            // Deleting the old directory may fail, for example when it is absent, and the flow
            // continues; a failed creation of the new one returns false.
            if ((uiSettings.SettingsChangedVirtualDir() || uiSettings.SettingsChangedUIMode()))
            {
    
                // Delete IIS Virutal Directory.
                Trace.WriteLine(string.Format("Deleting Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                                                    uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad), CATEGORY);

                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad, out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current Virtual Directory: " + errorInfo, CATEGORY);
                    status = false;
                }

                // Create IIS Virtual Directory.
                Trace.WriteLine(string.Format("Creating Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                                                uiSettings.WebSiteNum, uiSettings.VirtualDir, Path.Combine(hlp.ProductFolder, "WwwConf")), CATEGORY);

                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, uiSettings.VirtualDir, Path.Combine(hlp.ProductFolder, "WwwConf"), out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new Virtual Directory: " + errorInfo, CATEGORY);
                    return false;
                }

                #region Create Services Virtual Directory
                // The services directory name is the configuration directory name with "_Services"
                // added. Example: a loaded "Conf" removes "Conf_Services", and a new "Admin"
                // creates "Admin_Services" pointing at the wwwservices folder.
                string prevSeriveVirDirName = uiSettings.VirtualDirLoad + "_Services";

                // Delete IIS Services Virutal Directory.
                Trace.WriteLine(string.Format("Deleting Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                                                    uiSettings.WebSiteNumLoad, prevSeriveVirDirName), CATEGORY);

                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, prevSeriveVirDirName, out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current Virtual Directory: " + errorInfo, CATEGORY);
                    status = false;
                }

                string newServiceVirtDirName = uiSettings.VirtualDir + "_Services";
                Trace.WriteLine(string.Format("Creating Services Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                                                    uiSettings.WebSiteNum, newServiceVirtDirName, Path.Combine(hlp.ProductFolder, "wwwservices")), CATEGORY);

                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, newServiceVirtDirName, @Path.Combine(hlp.ProductFolder, "wwwservices"), out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new Services Virtual Directory: " + errorInfo, CATEGORY);
                    return false;
                }
                #endregion
            }


            // The RSS directory is recreated when either the main or the RSS name changed. A
            // failed creation is only logged and leaves status as it was.
            if (uiSettings.SettingsChangedVirtualDir() || uiSettings.SettingsChangedRSSVirtualDir())
            {

                // Delete IIS Virutal Directory.
                Trace.WriteLine(string.Format("Deleting RSS Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                                                    uiSettings.WebSiteNumLoad, uiSettings.RssVirtualDirLoad), CATEGORY);

                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.RssVirtualDirLoad, out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current RSS Virtual Directory: " + errorInfo, CATEGORY);
                    status = false;
                }

                // Create IIS Virtual Directory.
                Trace.WriteLine(string.Format("Creating RSS Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                                                uiSettings.WebSiteNum, uiSettings.RssVirtualDir, Path.Combine(hlp.ProductFolderESEC, "WwwRss")), CATEGORY);

                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, uiSettings.RssVirtualDir, @Path.Combine(hlp.ProductFolderESEC, "WwwRss"), out errorInfo))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new RSS Virtual Directory: " + errorInfo, CATEGORY);
                }
            }

            // Registry update.
            if (UIModeConfigRegistrySettings())
                status = true;
            else
            {
                // Registry failure sets status false, but the Cassini step below can set it back
                // to true.
                Trace.WriteLine("Error: Error whilst Updating the Registry Keys.", CATEGORY);
                status = false;
            }

            // Disable Attendant Cassini Host
            if (SwitchCassiniHost(hlp.ProductFolderAttendant, false))
                status = true;
            else
            {
                // A failure here stops before the config file swap and the shortcut update.
                Trace.WriteLine(string.Format("Error: Error whilst modifying {0}", Path.Combine(hlp.ProductFolder, @"Data\asettings.xml")), CATEGORY);
                return false;
            }

            OpProgress();

            // Configuration files switch.
            if (uiSettings.SettingsChangedUIMode())
            {
                if (SwitchConfigfiles(hlp.ProductFolder, opt.UIMode))
                    status = true;
                else
                {
                    Trace.WriteLine("Error: Error whilst Switch Configuration files.", CATEGORY);
                    return false;
                }
            }

            // Update the URL shortcut settings
            ModifyShortcut(hlp.ProductFolder, true);
         
            // The public URL warning is shown only when the configuration virtual directory name
            // changed.
            if(uiSettings.SettingsChangedVirtualDir())
                DisplayMsgBox(Properties.Resources.MSG_PublicUrl_Wrn, MessageBoxIcon.Exclamation);

            return status;
        }

        /// <summary>
        /// Virtual Directory Registry Settings.
        /// </summary>
        /// <returns></returns>
        private bool UIModeConfigRegistrySettings()
        {
            // The return values of WriteRegistryEntry are not checked, so this returns false only
            // when one of the writes throws. WebSiteNum goes to the ESEC key as a DWORD and to the
            // Setup subkey of the product key as a string.
            try
            {
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "VirtualDir", uiSettings.VirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "RssVirtualDir", uiSettings.RssVirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebAddress", uiSettings.WebAddress, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "RssWebAddress", uiSettings.RssWebAddress, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebSiteNum", uiSettings.WebSiteNum, RegistryValueKind.DWord);

                hlp.WriteRegistryEntry(hlp.ProductRegKey, "Setup", "ConfigVirtualDir", uiSettings.VirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, "Setup", "IISWebSiteId", uiSettings.WebSiteNum, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, "Setup", "IISWebSiteUrl", uiSettings.WebAddressRoot, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, "Setup", "RssVirtualDir", uiSettings.RssVirtualDir, RegistryValueKind.String);

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Error whilst writing to registry: {0}", e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Switch the Attendant/Configuration/Asettings Cassini UI Host enabled/disabled
        /// </summary>
        /// <param name="path">Product path</param>
        /// <param name="pEnabled">True - Cassini Switched on, False - IIS Mode</param>
        /// <returns>Status</returns>
        private bool SwitchCassiniHost(String path, bool pEnabled)
        {
            // Loads Data\asettings.xml under the given folder. Each PlugIn element whose first
            // child's text contains "MEC.Cassini.Host.dll" gets its Enabled attribute set to
            // "true" or "false", and the document is saved back to the same file.
            XmlTextReader xmlReader = null;
            try
            {
                OpProgress();
                XmlDocument xmlDoc = new XmlDocument();
                xmlReader = new XmlTextReader(Path.Combine(path, "Data\\asettings.xml"));
                // A null resolver stops the reader from fetching any external DTD or entity while
                // loading.
                xmlReader.XmlResolver = null;

                xmlDoc.Load(xmlReader);

                XmlNodeList xmlNodeList = xmlDoc.SelectNodes("//PlugIn");

                foreach (XmlElement node in xmlNodeList)
                {
                    if (node.HasChildNodes && node.FirstChild.InnerText.Contains("MEC.Cassini.Host.dll"))
                    {
                        // bool.ToString gives "True" or "False", and ToLower makes the stored
                        // attribute "true" or "false".
                        node.SetAttribute("Enabled", pEnabled.ToString().ToLower());
                    }
                }

                // The reader still has the file open, so it is closed before Save writes to that
                // same path.
                xmlReader.Close();
                xmlDoc.Save(Path.Combine(path, "Data\\asettings.xml"));

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst modifying ASettings.xml: {0}", e.Message), CATEGORY);
                if (xmlReader != null)
                    xmlReader.Close();
                return false;
            }
        }

        /// <summary>
        /// Configuration Files Switch.
        /// </summary>
        /// <returns></returns>
        private bool SwitchConfigfiles(String path, MECuiModes convertToUiMode)
        {
            // Swaps WwwConf\web.config with its saved variant. For local mode the current file
            // becomes web.config.iis and web.config.cassini becomes web.config; IIS mode does the
            // reverse. Any other mode changes nothing and returns true.
            try
            {
                if (convertToUiMode == MECuiModes.LOCALMode)
                {
                    // A leftover copy with the target name is deleted first because File.Move
                    // fails when the destination exists.
                    if (File.Exists(Path.Combine(path, "WwwConf\\web.config.iis")))
                        File.Delete(Path.Combine(path, "WwwConf\\web.config.iis"));
                    File.Move(Path.Combine(path, "WwwConf\\web.config"), @Path.Combine(path, "WwwConf\\web.config.iis"));
                    File.Move(Path.Combine(path, "WwwConf\\web.config.cassini"), @Path.Combine(path, "WwwConf\\web.config"));
                }
                else if (convertToUiMode == MECuiModes.IISMODE)
                {
                    if (File.Exists(Path.Combine(path, "WwwConf\\web.config.cassini")))
                        File.Delete(Path.Combine(path, "WwwConf\\web.config.cassini"));
                    File.Move(Path.Combine(path, "WwwConf\\web.config"), @Path.Combine(path, "WwwConf\\web.config.cassini"));
                    File.Move(Path.Combine(path, "WwwConf\\web.config.iis"), @Path.Combine(path, "WwwConf\\web.config"));
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst Switching Configuration files: {0}", e.Message), CATEGORY);
                // A failed second move leaves the first one done, so WwwConf can be left without a
                // web.config until the files are put back.
                return false;
            }
        }

        /// <summary>
        /// Modify UI Mode during the deferred Operations.
        /// </summary>
        /// <param name="uimode">UI Mode between IIS - 0 and Cassini 1</param>
        /// <returns></returns>
        private bool SetUIMode(int uimode) 
        {
            // Writes the given mode number as UIMODE into the general rule of the configuration
            // database; the services must be running, which is why this runs only in deferred
            // work.
            string antimalwareConfigServer = string.Empty;

            OpProgress();

            OpMessage(Properties.Resources.RES_UIMode_Config);

            try
            {
                ConfigurationService config = hlp.GetAntiMalwareConfigSrv();

                IRule rule = config.Read("Rule://general/<General>");
                rule.SetValue("UIMODE", uimode);

                // The rule is closed and the service uninitialised only on the success path; an
                // exception goes straight to the catch.
                config.Write(rule, false);
                rule.Close();
                config.UnInit();
                config = null;
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Error whilst Setting UIMode in Configuration Database {0}", e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Update the URL shortcut settings.
        /// </summary>
        /// <param name="productPath"></param>
        /// <param name="isIIS"></param>
        private void ModifyShortcut(string productPath, bool isIIS)
        {
            // HostId 0 marks IIS and 1 marks the local host. The settings are serialized to
            // MEC.ConfigurationShortcut.xml in the product folder, replacing the file's contents;
            // errors are only traced.
            try
            {
                ShortcutSettings shortcutSettings = new ShortcutSettings();
                if (isIIS)
                {
                    shortcutSettings.HostId = 0;
                }
                else
                {
                    shortcutSettings.HostId = 1;
                }

                string shortCutSettingsPath = Path.Combine(productPath, "MEC.ConfigurationShortcut.xml");
                Trace.WriteLine(string.Format("URL Shortcut Update: ShortCutSettingsPath: {0}", shortCutSettingsPath), CATEGORY);
                Trace.WriteLine(string.Format("URL Shortcut Update: shortcutSettings.HostId {0}", shortcutSettings.HostId), CATEGORY);

                using (TextWriter writer = new StreamWriter(shortCutSettingsPath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShortcutSettings));
                    serializer.Serialize(writer, shortcutSettings);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: ModifyShortcut - " + e, CATEGORY);
            }
        }

        /// <summary>
        /// StopServices
        /// This function will stop all the services related to MSEC and ME
        /// </summary>
        private void StopServices()
        {
            // Services are stopped one by one in list order; a failure is logged and the loop
            // continues. StopService shows its own dialog, and each successful stop raises
            // progress twice, once here and once in StopService.
            if (controlServices != null && controlServices.Count > 0)
            {
                try
                {
                    for (int i = 0; i < controlServices.Count; i++)
                    {
                        OpProgress();
                        string sServiceName = controlServices[i];
                        if (!StopService(sServiceName))
                        {
                            Trace.WriteLine(string.Format("Warning: Could not stop service: {0}", sServiceName), CATEGORY);
                        }
                    }
                }
                catch(Exception e)
                {
                    Trace.WriteLine("Error: " + e.Message, CATEGORY);
                    OpMessage(Properties.Resources.MSG_InternalError);
                    ManageError(opMessage);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void StartServices()
        {
            // Services start in the same order as they were stopped, not in reverse. A failure is
            // logged and the loop continues, and the catch shows no dialog.
            if (controlServices != null && controlServices.Count > 0)
            {
                try
                {
                    for (int i = 0; i < controlServices.Count; i++)
                    {
                        OpProgress();
                        string sServiceName = controlServices[i];
                        if (!StartService(sServiceName))
                        {
                            Trace.WriteLine(string.Format("Warning: Counld not start service: {0}", sServiceName), CATEGORY);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Error: {0}", e.Message), CATEGORY);
                    OpMessage(Properties.Resources.MSG_InternalError);
                }
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sServiceName"></param>
        private bool StopService(string sServiceName)
        {
            // The display name is used only for the status and error texts. A false result from
            // the helper shows a dialog and returns false; an exception returns false with no
            // dialog.
            try
            {
                string sServiceDisplayName = svc.GetServiceDisplayName(sServiceName);

                OpMessage(String.Format(Properties.Resources.RES_StopSvc, sServiceDisplayName));

                if(!svc.StopService(sServiceName))
                {
                    OpMessage(String.Format(Properties.Resources.MSG_CannotStopSvc, sServiceDisplayName));
                    ManageError(opMessage);
                    return false;
                }

                OpProgress();
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sServiceName"></param>
        private bool StartService(string sServiceName)
        {
            // Same pattern as StopService, except that an exception here also shows the error
            // dialog.
            try
            {
                string sServiceDisplayName = svc.GetServiceDisplayName(sServiceName);

                OpMessage(String.Format(Properties.Resources.RES_StartSvc, sServiceDisplayName));

                if(!svc.StartService(sServiceName))
                {
                    OpMessage(String.Format(Properties.Resources.MSG_CannotStartSvc, sServiceDisplayName));
                    ManageError(opMessage);
                    return false;
                }

                OpProgress();
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                OpMessage(Properties.Resources.MSG_InternalError);
                ManageError(opMessage);
                return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="msg"></param>
        private void ManageError(string msg)
        {
            // The status display is hidden while the modal error box is open, with the caller as
            // owner, and comes back once the user presses OK. The status text is then set to the
            // recovery message, which replaces opMessage.
            caller.HideStatus();
            DialogResult dlgResult = GFI.Common.Win.Localization.MessageBox.Show(caller, msg, msgWinCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (dlgResult == DialogResult.OK)
                caller.ShowStatus();

            OpMessage(Properties.Resources.RES_Recover);
        }

        /// <summary>
        /// DisplayMsgBox
        /// </summary>
        /// <param name="msg"></param>
        private void DisplayMsgBox(string msg, MessageBoxIcon icon)
        {
            // Shows an informational or warning box with the same caption and owner as the error
            // dialogs, without touching the status display.
            GFI.Common.Win.Localization.MessageBox.Show(caller, msg, msgWinCaption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// 
        /// </summary>
        public bool CheckValues()
        {
            // Validates only the changes that are going to be applied, following the same
            // conditions as LaunchWork and LaunchDeferredWork. It returns false at the first
            // failed check, whose method has already shown a dialog; an exception returns false
            // with only a trace line.
            Trace.WriteLine("Checking values...", CATEGORY);
            try
            {
                // The port check runs even in remoting port switch mode; the checks below are
                // skipped in that mode.
                if (opt.RemotingPortsChanged())
                {
                    if (!RemotingPortEval())
                        return false;
                }

                if (caller.RemotingPortSwitchMode == false)
                {
                    // As in Master, no UI settings means no UI change to check.
                    if (uiSettings != null && uiSettings.SettingsChanged())
                        if (uiSettings.IISUIMode)
                        {
                            // Only a change to IIS mode is validated here; a switch to local mode
                            // has no checks.
                            if (!UIModeEvalIIS())
                                return false;
                        }
                    if (opt.QuarStorePathLoadChanged() || opt.IsUpgradeFromMSEC_ME)
                    {
                        // Location is checked before free space, so a path on the wrong drive is
                        // reported before its size.
                        if (!QuarStoreLocationEval())
                            return false;
                        if (!QuarStoreSizeEval())
                            return false;
                    }
                    if (opt.QuarStorePublicUrlChanged())
                    {
                        // The public URL is checked whenever it changed, independently of the
                        // store location.
                        if (!QuarStorePublicUrlEval())
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Failure while checking values {0}", e.Message), CATEGORY);
                return false;
            }
            Trace.WriteLine("Checking values finished.", CATEGORY);
            return true;
        }

        /// <summary>
        /// UI Mode Eval for IIS
        /// </summary>
        /// <returns></returns>
        private bool UIModeEvalIIS()
        {
            // Checks the IIS settings in order: allowed characters, distinct names, that changed
            // directories do not already exist, and that both addresses are absolute http or https
            // URLs. The first failure shows its dialog and returns false.
            Trace.WriteLine("Checking values for UI IIS Mode...", CATEGORY);
            string pattern = @"^[a-zA-Z0-9_]+$";

            // Validate chars for Virtual Directories
            bool isInvalidVirShort = !System.Text.RegularExpressions.Regex.IsMatch(uiSettings.VirtualDir, pattern);
            // The pattern allows one or more letters, digits or underscores. Example: "Admin_1"
            // passes, while "my-dir" or a name with a space fails. A null name throws inside
            // Regex.IsMatch, and CheckValues catches that.
            bool isInvalidVirRssShort = !System.Text.RegularExpressions.Regex.IsMatch(uiSettings.RssVirtualDir, pattern);
            if (isInvalidVirShort || isInvalidVirRssShort)
            {
                ManageError(Properties.Resources.MSG_UIModeIIS_InvalidChars_Err);
                return false;
            }

            // VirtualDirectory and RssVirtualDirectory shouldn't be the same.
            if (string.Equals(uiSettings.VirtualDir.ToLowerInvariant(), uiSettings.RssVirtualDir.ToLowerInvariant()))
            {
                // Names are compared ignoring case, so "Conf" and "conf" count as the same and are
                // rejected.
                ManageError(Properties.Resources.MSG_UIModeIIS_VDSame_Err);
                return false;
            }

            // Directory check
            if (uiSettings.SettingsChangedVirtualDir())
            {
                // The existence check for the configuration directory is skipped when
                // HostNameCheckFail is set; the RSS check below has no such condition.
                if (!uiSettings.HostNameCheckFail)
                {
                    if (iisVirDir.VirtualDirExists(uiSettings.WebSiteNum, uiSettings.VirtualDir))
                    {
                        ManageError(string.Format(Properties.Resources.MSG_UIModeIIS_VDExists_Err, uiSettings.VirtualDir, uiSettings.WebAddress));
                        return false;
                    }
                }
            }
            if (uiSettings.SettingsChangedRSSVirtualDir())
            {
                if (iisVirDir.VirtualDirExists(uiSettings.WebSiteNum, uiSettings.RssVirtualDir))
                {
                    ManageError(string.Format(Properties.Resources.MSG_UIModeIIS_VDExists_Err, uiSettings.RssVirtualDir, uiSettings.RssWebAddress));
                    return false;
                }
            }

            // Pass the address check
            if (!Uri.IsWellFormedUriString(uiSettings.WebAddress, UriKind.Absolute))
            {
                // The well-formed test comes first and rejects strings Uri would not produce
                // unchanged; the scheme is tested next.
                ManageError(Properties.Resources.MSG_UIModeIIS_AddrFormat_Err);
                return false;
            }
            if (!Uri.IsWellFormedUriString(uiSettings.RssWebAddress, UriKind.Absolute))
            {
                ManageError(Properties.Resources.MSG_UIModeIIS_RssAddrFormat_Err);
                return false;
            }
            Uri uri = null;

            if (!Uri.TryCreate(uiSettings.WebAddress, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp)
            {
                if (!Uri.TryCreate(uiSettings.WebAddress, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttps)
                {
                    ManageError(Properties.Resources.MSG_UIModeIIS_AddrFormat_Err);
                    return false;
                }
            }
            uri = null;

            if (!Uri.TryCreate(uiSettings.RssWebAddress, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp)
            {
                if (!Uri.TryCreate(uiSettings.RssWebAddress, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttps)
                {
                    ManageError(Properties.Resources.MSG_UIModeIIS_RssAddrFormat_Err);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies port validity for the Remoting Ports.
        /// </summary>
        /// <returns></returns>
        private bool RemotingPortEval()
        {
            // Checks the range, duplicates and availability of the requested ports, showing a
            // dialog and returning false at the first failure.
            Trace.WriteLine("Checking values for Remoting Ports Switch...", CATEGORY);

            // Port Range
            for(int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                // The range is 1025 to 65535 inclusive. Example: 1024 is rejected and 1025 is
                // accepted.
                if(opt.RemotingPorts[i] < 1025 || opt.RemotingPorts[i] > 65535)
                {
                    ManageError(Properties.Resources.MSG_RPort_Range_Err);
                    return false;
                }
            }

            // Duplicated Ports
            for (int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                // Every pair of positions is compared. Example: [9000, 9100, 9000] fails at i = 0,
                // j = 2; the same value at the same index is not a duplicate.
                int portToCheck = opt.RemotingPorts[i];
                for (int j = 0; j < opt.RemotingPorts.Count; j++)
                {
                    if (i != j && portToCheck == opt.RemotingPorts[j])
                    {
                        ManageError(Properties.Resources.MSG_RPort_Duplicate_Err);
                        return false;
                    }
                }
            }

            RemotingPort rp = new RemotingPort();
            // Busy Ports
            for (int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                // Only ports that changed are probed, so a port already in use by the product's
                // own services is not reported. RemotingPortsLoad is read at each index of
                // RemotingPorts, so it must be at least as long.
                if (opt.RemotingPorts[i] != opt.RemotingPortsLoad[i])
                {
                    // Available returns a port number; a result other than the one asked for
                    // counts as busy, and the message shows both the requested port and the
                    // returned one.
                    int availablePort = rp.Available(opt.RemotingPorts[i]);
                    if (availablePort != opt.RemotingPorts[i])
                    {
                        ManageError(string.Format(Properties.Resources.MSG_RPort_Avail_Err, opt.RemotingPorts[i], availablePort));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// QuarStoreLocationEval
        /// </summary>
        /// <returns></returns>
        private bool QuarStoreLocationEval()
        {
            // Requires the new quarantine root to sit on a fixed drive, to exist and not to be a
            // drive root. Example: "D:\Quarantine" has root "D:\" and passes if that is a fixed
            // drive and the folder exists.
            Trace.WriteLine("Checking values for Quarantine Store Location Switch...", CATEGORY);

            string rootPath = Path.GetPathRoot(opt.QuarStorePath);
            Trace.WriteLine("Root path is: " + rootPath, CATEGORY);
            try
            {
                DriveInfo userDefinedPath = new DriveInfo(rootPath);
                Trace.WriteLine("Drive info retrieved.", CATEGORY);
                // Removable, network, CD and RAM drives are all rejected by this single test.
                if (userDefinedPath.DriveType != DriveType.Fixed)
                {
                    Trace.WriteLine("1: " + Properties.Resources.MSG_QuarStoreLoc_Drive_Err);
                    ManageError(Properties.Resources.MSG_QuarStoreLoc_Drive_Err);
                    return false;
                }

                if (!Directory.Exists(opt.QuarStorePath))
                {
                    Trace.WriteLine("2: " + Properties.Resources.MSG_QuarStoreLoc_Path_Err);
                    ManageError(Properties.Resources.MSG_QuarStoreLoc_Path_Err);
                    return false;
                }

                // A path equal to its own root, such as "D:\", is rejected; the comparison ignores
                // case.
                if (opt.QuarStorePath.Equals(Directory.GetDirectoryRoot(opt.QuarStorePath), StringComparison.InvariantCultureIgnoreCase))
                {
                    Trace.WriteLine("3: " + Properties.Resources.MSG_QuarStoreLocFolder_Path_Err);
                    ManageError(Properties.Resources.MSG_QuarStoreLocFolder_Path_Err);
                    return false;
                }

            }
            catch
            {
                // A path with no drive, such as a network share, is not on a fixed drive.
                ManageError(Properties.Resources.MSG_QuarStoreLoc_Drive_Err);
                return false;
            }

            Trace.WriteLine("Location Evaluation Done", CATEGORY);

            return true;
        }

        // Verify if there is a free size available
        private bool QuarStoreSizeEval()
        {
            Trace.WriteLine("Checking values for Quarantine Store Size...", CATEGORY);

            // Free space is read for the drive root and kept in opt.QuarStoreFreeSpace for later
            // use.
            string rootPath = Path.GetPathRoot(opt.QuarStorePath);
            opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(rootPath);
            // Free space is multiplied by 1024 before the comparison, so it is in a unit 1024
            // times that of QuarStoreSize. Equality fails. Example: free 2 and size 2048 give 2048
            // <= 2048, so the check fails; size 2047 passes.
            if ((opt.QuarStoreFreeSpace * 1024) <= opt.QuarStoreSize)
            {
                OpMessage(Properties.Resources.MSG_QuarStoreSize_Err);
                ManageError(opMessage);
                return false;
            }

            return true;
        }

        private bool MEQuarStoreSizeEval()
        {
            Trace.WriteLine("Checking values for Quarantine Store Size...", CATEGORY);
          
            // Same test as QuarStoreSizeEval, but it uses the free space already stored in opt
            // instead of reading it again.
            if ((opt.QuarStoreFreeSpace * 1024) <= opt.QuarStoreSize)
            {
                OpMessage(Properties.Resources.MSG_QuarStoreSize_Err);
                ManageError(opMessage);
                return false;
            }

            return true;
        }

        private bool QuarStorePublicUrlEval()
        {
            Trace.WriteLine("Checking values for Quarantine Public URL...", CATEGORY);

            Uri uri = null;

            // Pass the address check
            if (Uri.TryCreate(opt.QuarStorePublicUrl, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttp)
            {
                return true;
            }

            if (Uri.TryCreate(opt.QuarStorePublicUrl, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps)
            {
                return true;
            }

            ManageError(Properties.Resources.MSG_QuarStorePublicUrl_Err);

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        private void OpMessage(String value)
        {
            // Progress is sent only together with a message, so increments from OpProgress appear
            // on the form at the next OpMessage call.
            opMessage = value;
            caller.UpdateStatus(opProgress, opMessage);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OpProgress()
        {
            // Only the counter changes here; the form is not updated until the next OpMessage.
            ++opProgress;
        }

        /// <summary>
        /// 
        /// </summary>
        public int AttendantServicePort { get; set; }
        
        /// <summary>
        /// Computed on every access from the current opt.QuarStorePath. Example: root "D:\Q" gives
        /// "D:\Q\&lt;ProductNameAS&gt;\Quarantine".
        /// </summary>
        private string MEQuarStorePath
        {
            get
            {
                return Path.Combine(opt.QuarStorePath, hlp.ProductNameAS, "Quarantine");
            }
        }

        /// <summary>
        /// Computed on every access. Example: root "D:\Q" gives
        /// "D:\Q\&lt;ProductNameESEC&gt;\QuarStoreFB".
        /// </summary>
        private string MSECQuarStorePath
        {
            get
            {
                return Path.Combine(opt.QuarStorePath, hlp.ProductNameESEC, "QuarStoreFB");
            }
        }

    }
}
