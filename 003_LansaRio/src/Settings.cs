/*
 * Loads product settings from the helpers, the registry, the attendant settings file and the
 * remoting ports file into an Options object, and shows them on the switchboard form. Read later
 * copies the edited form values back into Options and UIModeSettings. Every control write goes
 * through InvokeForUI, which runs a delegate on the form's thread, so the same routines work from
 * the background thread that Load starts. Load must run before Read and the change handlers,
 * because they use the hlp, opt and uiSettings it creates, and it also hands those objects to the
 * form. For Exchange 2010 and later, a background thread checks agents and then waits on
 * rpCheckCompleted until ToggleFunctionsForRemoting(true) signals it; only then does it set the
 * procedures icon and the email-processing group.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Management.Automation;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Text;

using SelraNix.ML.MECS;
using LansaRio.Properties;

namespace LansaRio
{
    /// <summary>
    /// Has no controls of its own: it reads and writes the controls of the SwitchBoardForm passed
    /// to the constructor, and keeps the objects built by Load for Read and the change handlers.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Category passed with every Trace.WriteLine call in this class, so its trace output can
        /// be filtered as one group.
        /// </summary>
        const string CATEGORY = "Switchboard";

        /// <summary>
        /// Created anew on each Load call, and null until then, so the handlers, Read and the
        /// deferred thread all rely on Load having run first.
        /// </summary>
        private Helpers hlp;
        /// <summary>
        /// Replaced by both Load and LoadRemotingPorts with a new, reset Options, which each then
        /// passes to the form's OptionsProp.
        /// </summary>
        private Options opt;
        /// <summary>
        /// Built in Load, used by PopulateWebsites to list sites, and shared with the form through
        /// IISvirDirProp.
        /// </summary>
        private IISVirtualDirectory.IISVirDir iisVirDir;
        /// <summary>
        /// Resolved in Load from hlp; Read writes the chosen mode, directories, site number and
        /// addresses back into it.
        /// </summary>
        private UIModeSettings uiSettings; // Local UI (Cassini) settings.
        /// <summary>
        /// Source of every control touched here; writes reach it only through its Invoke, inside
        /// InvokeForUI.
        /// </summary>
        private SwitchBoardForm caller;

        /// <summary>
        /// Delegate shapes that match the UIupdate… methods, so Control.Invoke can call them with
        /// an object[] of arguments on the form thread.
        /// </summary>
        private delegate void UIDelegateTextBox(TextBox txtBox, string text);
        private delegate void UIDelegateLabel(Label label, string text);
        private delegate void UIDelegateChkBox(CheckBox entry, bool flag);
        private delegate void UIDelegateRadioBtn(RadioButton radiobtn, bool state);
        private delegate void UIDelegateCombo(int index);
        private delegate void UIDelegateComboBox(ComboBox comboBox, List<string> items);
        private delegate void UIDelegateComboBoxTag(ComboBox comboBox, ArrayList items);
        private delegate void UIDelegatePicBox(PictureBox picBox, System.Drawing.Image image);
        private delegate void UIDelegateHideControl(Control control, bool visible);
        private delegate void UIDelegateEnableControl(Control control, bool flag);
        private delegate void UIDelegateControlColor(Control control, System.Drawing.Color color);
        private delegate void UIDelegateTabCtrl(TabControl tabCtrl, bool state);
        /// <summary>
        /// Built once in the constructor and reused by every InvokeForUI call; the combo box and
        /// tab control delegates are created where they are used instead.
        /// </summary>
        private UIDelegateTextBox uiDelegateTxtBox;
        private UIDelegateLabel uiDelegateLabel;
        private UIDelegateChkBox uiDelegateChkBox;
        private UIDelegateRadioBtn uiDelegateRadioBtn;
        private UIDelegatePicBox uiDelegatePicBox;
        private UIDelegateHideControl uiDelegateHideControl;
        private UIDelegateEnableControl uiDelegateEnableControl;
        private UIDelegateControlColor uiDelegateControlColor;

        /// <summary>
        /// Starts as Error to mean not yet queried; the first Load fills it and later Loads reuse
        /// it. DeferredWork reads this field, not the helper's copy.
        /// </summary>
        private MSExchangeInstalled exchangeInstalled = MSExchangeInstalled.Error;
        /// <summary>
        /// Thread started by DeferredLoad at the end of each Load that reaches its last step.
        /// </summary>
        private Thread deferredWorkThread;
        /// <summary>
        /// Created unsignalled; AgentCheck blocks on it and only ToggleFunctionsForRemoting(true)
        /// sets it. Nothing resets it, so once set, any later wait returns at once.
        /// </summary>
        private ManualResetEvent rpCheckCompleted;
        /// <summary>
        /// Written by ToggleFunctionsForRemoting before rpCheckCompleted is set, so AgentCheck reads
        /// the final value only after its wait ends.
        /// </summary>
        private bool rpCheckSuccess;

        /// <summary>
        /// Only stores the form and builds the delegates and the event; no setting is read until
        /// Load runs.
        /// </summary>
        public Settings(SwitchBoardForm caller)
        {
            this.caller = caller;

            // Delegates allow us to use Invoke - which allows cross-thread functions.
            uiDelegateTxtBox = new UIDelegateTextBox(UIupdateTextBox);
            uiDelegateLabel = new UIDelegateLabel(UIupdateLabel);
            uiDelegateChkBox = new UIDelegateChkBox(UIupdateCheckBoxes);
            uiDelegateRadioBtn = new UIDelegateRadioBtn(UIupdateRadioBtn);
            uiDelegatePicBox = new UIDelegatePicBox(UIupdatePicBox);
            uiDelegateHideControl = new UIDelegateHideControl(UIhideControl);
            uiDelegateEnableControl = new UIDelegateEnableControl(UIenableControl);
            uiDelegateControlColor = new UIDelegateControlColor(UIupdateControlColor);

            // Unsignalled at first, so the first AgentCheck waits for the remoting check to report
            // back.
            rpCheckCompleted = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns false at the first required step that fails (Exchange detection, UI mode,
        /// websites in IIS mode, quarantine paths, remoting ports, Move to Exchange credentials) or
        /// on any exception. It returns true only after the deferred agent check has been started.
        /// UI writes made before a failure stay on the form.
        /// </summary>
        internal bool Load()
        {
            try
            {
                // The port comes from AttendantServicePort, so the form must set that property
                // before calling Load.
                hlp = new Helpers();
                hlp.AttendantServicePort = AttendantServicePort;

                Trace.WriteLine(string.Format("Attendant Service remoting port: {0}", hlp.AttendantServicePort), CATEGORY);

                // Only get the exchange version once, since calling SetExchangeInstalled() jumbles up our remoting port and role.
                if (this.exchangeInstalled == MSExchangeInstalled.Error)
                {
                    // The result is kept in the field, so a later Load copies it into the new
                    // Helpers instead of querying again.
                    exchangeInstalled = hlp.SetExchangeInstalled();
                }
                else
                {
                    hlp.ExchangeInstalled = exchangeInstalled;
                }

                // All three reset calls run before any of the *Load values below is filled, so the
                // new Options starts from its reset state.
                opt = new Options();
                iisVirDir = new IISVirtualDirectory.IISVirDir(false);
                opt.ResetLoadValues();
                opt.ResetProcessingValues();
                opt.ResetValues();

                // Builds a newline-separated list of the debug folders for the tracing box; the
                // last entry has no trailing newline.
                StringBuilder locations = new StringBuilder();

                locations.Append(hlp.DebugFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugMEFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugMSECFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugWwwConfFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugActionsFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugAttendantFolder).Append(Environment.NewLine);
                locations.Append(hlp.DebugBackendFolder);

                // Shown before the Exchange check, so the folders appear even when Load then
                // returns false.
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxTracing, locations.ToString() });
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxBackupCopies, hlp.BackupCopiesFolders });

                // We can not do much without an exchange install.
                if (hlp.ExchangeInstalled == MSExchangeInstalled.Error)
                {
                    Trace.WriteLine("Error: Failure to get MS Exchange or IIS Platform. Returning false to Load Settings", CATEGORY);
                    return false;
                }

                // Register has been replaced with the Antispam Configuration Service if we are Exchange 2010.
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2010)
                {
                    // Exchange 2010 and later read SourceArchives from the product config file;
                    // the checkbox is ticked only when the value is exactly "1", otherwise
                    // KeepEmailCopyLoad stays as reset.
                    if (hlp.GetProductConfigFileValue("SourceArchives").Equals("1"))
                    {
                        opt.KeepEmailCopyLoad = true;
                    }
                    InvokeForUI(uiDelegateChkBox, new object[] { caller.chkKeepCopy, opt.KeepEmailCopyLoad });
                }
                // Else: no antispam configuration service, so lets look in the registry.
                else
                {
                    // Older versions read the same SourceArchives value from the Config subkey of
                    // the product registry key, with the same "1" test.
                    if (hlp.GetRegistryEntry(hlp.ProductRegKey, "Config", "SourceArchives").Equals("1"))
                    {
                        opt.KeepEmailCopyLoad = true;
                    }
                    InvokeForUI(uiDelegateChkBox, new object[] { caller.chkKeepCopy, opt.KeepEmailCopyLoad });
                }

                // Debug logging is read from the registry for every Exchange version; any value
                // other than "1" leaves EnableDebugLoggingLoad as reset.
                if (hlp.GetRegistryEntry(hlp.ProductRegKey, "Config", "Debug").Equals("1"))
                {
                    opt.EnableDebugLoggingLoad = true;
                }
                InvokeForUI(uiDelegateChkBox, new object[] { caller.chkEnableDebug, opt.EnableDebugLoggingLoad });

                // Not from the registry, but is enabled/disable in the ASettings.xml
                FailedMailsNotifyOption FMNotifyOP = new FailedMailsNotifyOption();
                // The option file is Data\ASettings.xml under the attendant product folder; a
                // false result leaves the checkbox unticked.
                FMNotifyOP.ASettingsFilePath = Path.Combine(hlp.ProductFolderAttendant, "Data\\ASettings.xml");
                if (FMNotifyOP.GetOption() == true)
                {
                    opt.FailedMailsNotifyLoad = true;
                }
                InvokeForUI(uiDelegateChkBox, new object[] { caller.chkFMNotify, opt.FailedMailsNotifyLoad });

                // A false result from ResolveSettings, or neither mode flag set, ends Load with
                // UIModeLoad set to NONE.
                uiSettings = new UIModeSettings();

                // Resolve the UI settings.
                if (uiSettings.ResolveSettings(hlp))
                {
                    // IIS display mode enabled.
                    if (uiSettings.IISUIModeLoad)
                    {
                        // In IIS mode, a failure to list websites ends Load with false; the
                        // Cassini branch below only logs the same failure.
                        opt.UIModeLoad = MECuiModes.IISMODE;

                        // Populate drop-down list of websites.
                        if (!PopulateWebsites())
                        {
                            Trace.WriteLine("Error: Failure to populate Websites. Returning false to Load Settings", CATEGORY);
                            return false;
                        }

                        InvokeForUI(uiDelegateRadioBtn, new object[] { caller.radioBtnIIS, true });
                        // Recorded so that ToggleFunctionsForRemoting(true) restores the IIS group
                        // to this state instead of always enabling it.
                        this.GroupBxIISConfigState = true; // We are in IIS mode.
                    }
                    // Cassini display mode enabled.
                    else if (uiSettings.LocalUIModeLoad)
                    {
                        // Websites are still listed in Cassini mode, so the combo box is filled if
                        // the user switches to IIS; the IIS group starts disabled.
                        opt.UIModeLoad = MECuiModes.LOCALMode;

                        // Populate drop-down list of websites.
                        if (!PopulateWebsites())
                        {
                            Trace.WriteLine("Error: Failure to populate Websites. Returning false to Load Settings", CATEGORY);
                        }

                        InvokeForUI(uiDelegateRadioBtn, new object[] { caller.radioBtnCassini, true });

                        InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxIISConfig, false });
                        this.GroupBxIISConfigState = false;
                    }
                    // UI Mode not defined (in error).
                    else
                    {
                        Trace.WriteLine("Error: Failure to get UI mode. Returning false to Load Settings.", CATEGORY);
                        opt.UIModeLoad = MECuiModes.NONE;
                        return false;
                    }
                }
                else
                {
                    Trace.WriteLine("Error: Failure to get UI mode. Returning false to Load Settings.", CATEGORY);
                    opt.UIModeLoad = MECuiModes.NONE;
                    return false;
                }

                // Written after the mode branches, so these boxes are filled in both modes.
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxVirtualDir, uiSettings.VirtualDirLoad });
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxRssVirtualDir, uiSettings.RssVirtualDirLoad });
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxIISAddress, uiSettings.WebAddressLoad });

#region Check Known Product Procedures State

                // For Exchange 2010 and later, the procedures state comes later from AgentCheck on
                // the background thread; until then the icon is cleared and the email-processing
                // group disabled.
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2010)
                {
                    // We need to the deferred load before we can determine if Product Procedures are enabled; so just clear the icon.
                    InvokeForUI(uiDelegatePicBox, new object[] { caller.picBoxProductProc, null });

                    InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxEmailProc, false });
                }
                else
                {
                    string m_bridgeHeadSinkJdb;
                    string m_edgeSinkIni;
                    // Both sinkadmin files must report an SMTP binding for the procedures to count
                    // as enabled; the enable and disable buttons are always set to opposite
                    // states.
                    m_bridgeHeadSinkJdb = Path.Combine(hlp.ProductFolderAS, "sinkadmin.exe.jdb");
                    m_edgeSinkIni = Path.Combine(hlp.ProductFolderESEC, "sinkadmin.ini");
                    // Check SMTP binding for each server role sinkadmin. If set, set 'Product Procedures Enable' icon green.
                    if (hlp.CheckSMTPBinding(m_bridgeHeadSinkJdb) && hlp.CheckSMTPBinding(m_edgeSinkIni))
                    {
                        InvokeForUI(uiDelegatePicBox, new object[] { caller.picBoxProductProc, Resources.Green });
                        InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnEnableProductProc, false });
                        InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnDisableProductProc, true });
                    }
                    else
                    {
                        InvokeForUI(uiDelegatePicBox, new object[] { caller.picBoxProductProc, Resources.Red });
                        InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnEnableProductProc, true });
                        InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnDisableProductProc, false });
                    }
                }
#endregion

#region Quarantine Store

                // The helper fills the two store paths, a single store path in dir, and
                // QuarStoreMatch, which chooses between the existing-store tab and the upgrade tab
                // below; a false return ends Load without a trace line.
                string dir = string.Empty;
                string quarStorePath;
                string MSECQuarStorePath;
                string MEQuarStorePath;
                bool QuarStoreMatch;
                if (!hlp.GetQuarantineStorePath(out MSECQuarStorePath, out MEQuarStorePath, out dir, out QuarStoreMatch))
                {
                    return false;
                }
                opt.MSECQuarStorePathLoad = MSECQuarStorePath;
                opt.MEQuarStorePathLoad = MEQuarStorePath;
                opt.QuarStorePathLoad = dir;
                opt.QuarStoreMatch = QuarStoreMatch;

                // A match means no upgrade and no store move is pending, so all three flags are
                // cleared.
                if (QuarStoreMatch == true)
                {
                    opt.IsUpgradeFromMSEC_ME = false;
                    opt.MoveMSECQuarStore = false;
                    opt.MoveMEQuarStore = false;

                    // Always display the quarantine settings so we don't have to differentiate when
                    // using the IIS or Cassini UI detection.
                    if (caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                    {
                        // The pages are removed and re-added so that tabPageOther stays after the
                        // quarantine page; this happens only when the upgrade page is currently
                        // shown.
                        caller.tabcontrol.Controls.Remove(caller.tabPageQuarantineUpgrade);
                        caller.tabcontrol.Controls.Remove(caller.tabPageOther);

                        if (!caller.tabcontrol.Contains(caller.tabPageQuarantine))
                        {
                            caller.tabcontrol.Controls.Add(caller.tabPageQuarantine);
                        }

                        caller.tabcontrol.Controls.Add(caller.tabPageOther);
                    }

                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxQuarStoreLocation, opt.QuarStorePathLoad });

                    // Size and free space are filled only when the directory exists; otherwise
                    // those labels keep their earlier text.
                    if (Directory.Exists(opt.QuarStorePathLoad))
                    {
                        QuarStoreSize();

                        // FileInfo only supplies a full path, and GetPathRoot reduces it to the
                        // drive root; for example, a store at D:\Quar\Store gives D:\.
                        FileInfo localDir = new FileInfo(opt.QuarStorePathLoad);
                        string driveRoot = System.IO.Path.GetPathRoot(localDir.FullName);
                        
                        // Free Space
                        opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(driveRoot);
                        // Free space is labelled in gigabytes; QuarStoreText then picks the label
                        // colour from the stored value.
                        string freeSpace = string.Format("{0} {1}", opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                        InvokeForUI(uiDelegateLabel, new object[] { caller.lblFreeDiskSpaceVal, freeSpace });

                        QuarStoreText();
                    }
                }
                else
                {
                    // Always display the quarantine settings so we don't have to differentiate when
                    // using the IIS or Cassini UI detection.
                    if (caller.tabcontrol.Contains(caller.tabPageQuarantine))
                    {
                        // Mirror of the branch above: the upgrade page replaces the quarantine
                        // page, again keeping tabPageOther last.
                        caller.tabcontrol.Controls.Remove(caller.tabPageQuarantine);
                        caller.tabcontrol.Controls.Remove(caller.tabPageOther);

                        if (!caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                        {
                            caller.tabcontrol.Controls.Add(caller.tabPageQuarantineUpgrade);
                        }
                        
                        caller.tabcontrol.Controls.Add(caller.tabPageOther);
                    }

                    Trace.WriteLine("Product folder is " + hlp.ProductFolder, CATEGORY);

                    // Shows the two store sizes separately and, if the upgrade location box is
                    // empty, fills it with the product folder.
                    LoadQuarDisplayChange();
                }

                // The public URL is loaded either way but written only to the box on whichever
                // quarantine page is shown.
                opt.QuarStorePublicUrlLoad = hlp.GetQuarantinePublicURL();
                if (QuarStoreMatch)
                {
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxQuarPublicURL, opt.QuarStorePublicUrlLoad });
                }
                else
                {
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxQuarPublicURLUpgrade, opt.QuarStorePublicUrlLoad });
                }
                
#endregion

#region Remoting Ports

                try
                {
                    // Load is called on a new instance and its returned object replaces it. The
                    // loop copies every port, but the boxes read indexes 0, 1 and 2 as backend,
                    // attendant and AV updater, so a list of fewer than three ports throws and
                    // ends Load with false.
                    RemotingPorts rPorts = new RemotingPorts();
                    rPorts = rPorts.Load();

                    // Clear the ports, and then reload them since we can not 
                    // rely on the order of ports in the remoting ports file.
                    opt.RemotingPortsLoad.Clear();

                    for (int i = 0; i < rPorts.PortList.Count; i++)
                    {
                        opt.RemotingPortsLoad.Add(rPorts.PortList[i].Port);
                    }

                    // Each port label shows RES_CheckingPorts formatted with that port's Name.
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortBackend, rPorts.PortList[0].Port.ToString() });
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortAttend, rPorts.PortList[1].Port.ToString() });
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortAVUpdater, rPorts.PortList[2].Port.ToString() });

                    InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortBackend, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[0].Name) });
                    InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortAttendant, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[1].Name) });
                    InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortAVUpdater, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[2].Name) });
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failure whilst Loading Remoting Ports. Returning false to Load Settingss: {0}", ex.Message), CATEGORY);
                    return false;
                }

#endregion

#region Move to Exchange

                // Only Exchange 2013 and later read Move to Exchange credentials; only the
                // username is shown, and the label is left as it is when the username is null or
                // empty.
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2013)
                {
                    string mtEUsername, mtEPassword;
                    try
                    {
                        IConfiguration asConfig = hlp.GetAntiSpamConfigSrv();
                        asConfig.GetMoveToExchangeUsernamePassword(out mtEUsername, out mtEPassword);
                        asConfig = null;
                        // populate the username
                        if (false == string.IsNullOrEmpty(mtEUsername))
                        {
                            InvokeForUI(uiDelegateLabel, new object[] { caller.lbMtEUsername, mtEUsername });
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error: Getting Move to Exchange username: " + ex, CATEGORY);
                        // A failing configuration service call ends Load with false, while a
                        // merely empty username does not.
                        return false;
                    }
                }

#endregion                

                // The form receives the objects only when every step above has succeeded.
                caller.HelpersProp = hlp;
                caller.IISvirDirProp = iisVirDir;
                caller.OptionsProp = opt;
                caller.UISettingsProp = uiSettings;

                // Started last, after the form has the objects; Load returns without waiting for
                // the thread.
                this.DeferredLoad();

                return true;

            }
            catch (Exception ex)
            {
                // Any other exception, including one from a UI update, is traced by message only
                // and reported as false.
                Trace.WriteLine(string.Format("Error: Failure during Load Settings: {0}", ex.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Determines the product size and free space remaining.
        /// </summary>
        private void LoadQuarDisplayChange()
        {
            // Both sizes start at zero, so a failure in the first lookup leaves both at zero in
            // the trace and on the form.
            double MSECQuarStoreSize = 0.0;
            double MEQuarStoreSize = 0.0;
            try
            {
                MSECQuarStoreSize = GetQuarSize(opt.MSECQuarStorePathLoad);
                Trace.WriteLine("MSEC Quarantine Store size is: " + MSECQuarStoreSize.ToString(), CATEGORY);
                MEQuarStoreSize = GetQuarSize(opt.MEQuarStorePathLoad);
                Trace.WriteLine("ME Quarantine Store size is " + MEQuarStoreSize.ToString(), CATEGORY);

                // UIhideControl assigns the flag to Visible, so passing true shows these labels.
                InvokeForUI(uiDelegateHideControl, new object[] { caller.lblProductAS, true });
                InvokeForUI(uiDelegateHideControl, new object[] { caller.lblProductASLocation, true });
                InvokeForUI(uiDelegateHideControl, new object[] { caller.lblMEQuarStoreSizeTitle, true });
                InvokeForUI(uiDelegateHideControl, new object[] { caller.lblMEQuarStoreSizeUpgrade, true });

                InvokeForUI(uiDelegateLabel, new object[] { caller.lblProductESECLocation, opt.MSECQuarStorePathLoad });
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblProductASLocation, opt.MEQuarStorePathLoad });

                // Sizes are labelled in megabytes; the same string variable is reused for the
                // second store's text.
                string MSECQuarStoreSizeText = string.Format("{0} {1}", MSECQuarStoreSize, Resources.RES_Megabytes);
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblQuarStoreSizeUpgrade, MSECQuarStoreSizeText });

                MSECQuarStoreSizeText = string.Format("{0} {1}", MEQuarStoreSize, Resources.RES_Megabytes);
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblMEQuarStoreSizeUpgrade, MSECQuarStoreSizeText });

                // Only when no upgrade location has been entered is the box defaulted, and only
                // then are the combined size and the drive free space computed.
                if (string.IsNullOrEmpty(caller.txtBxQuarStoreLocationUpgrade.Text))
                {
                    opt.QuarStoreSize = MEQuarStoreSize + MSECQuarStoreSize;

                    Trace.WriteLine("Entering install path to text box: " + hlp.ProductFolder.TrimEnd(Path.DirectorySeparatorChar), CATEGORY);
                    // The product folder is written without its trailing separator, so C:\Product\
                    // becomes C:\Product. If the text changes and RegisterEvents has run, this
                    // raises TextChanged, which calls QuarStoreUpgradeUpdated and so this method
                    // again; the box is no longer empty, so the nested call skips this block.
                    InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxQuarStoreLocationUpgrade, hlp.ProductFolder.TrimEnd(Path.DirectorySeparatorChar) });
                    Trace.WriteLine("Entering install path to text box: " + caller.txtBxQuarStoreLocationUpgrade.Text, CATEGORY);

                    FileInfo localDir = new FileInfo(hlp.ProductFolder.TrimEnd(Path.DirectorySeparatorChar));
                    string driveRoot = System.IO.Path.GetPathRoot(localDir.FullName);
                    opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(driveRoot);
                    string freeSpace = string.Format("{0} {1}", opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                    InvokeForUI(uiDelegateLabel, new object[] { caller.lblFreeDiskSpaceUpgrade, freeSpace });

                    QuarStoreText();
                }
            }
            // If we have a failure, log the failure and continue so the user can set a location for the quarantine.
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Quarantine Stores size checks failed. LoadQuarDisplayChange() failed with error: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Reloads only the remoting ports: opt becomes a new, reset Options that holds just
        /// RemotingPortsLoad and is handed to the form. Any failure, including fewer than three
        /// ports, returns false with a fixed trace line.
        /// </summary>
        internal bool LoadRemotingPorts()
        {
            bool retVal;

            try
            {
                // Replacing opt here drops the quarantine and UI *Load values that Load had filled
                // in the previous Options.
                opt = new Options();
                opt.ResetLoadValues();
                opt.ResetProcessingValues();
                opt.ResetValues();

                RemotingPorts rPorts = new RemotingPorts();
                rPorts = rPorts.Load();

                // Clear the ports, and then reload them since we can not 
                // rely on the order of ports in the remoting ports file.
                opt.RemotingPortsLoad.Clear();

                for (int i = 0; i < rPorts.PortList.Count; i++)
                {
                    opt.RemotingPortsLoad.Add(rPorts.PortList[i].Port);
                }
                
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortBackend, rPorts.PortList[0].Port.ToString() });
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortAttend, rPorts.PortList[1].Port.ToString() });
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxPortAVUpdater, rPorts.PortList[2].Port.ToString() });

                InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortBackend, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[0].Name) });
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortAttendant, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[1].Name) });
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblPortAVUpdater, String.Format(Resources.RES_CheckingPorts, rPorts.PortList[2].Name) });

                this.caller.OptionsProp = opt;

                retVal = true;
            }
            catch
            {
                Trace.WriteLine("Error: Failure whilst Loading Remoting Ports. Returning false to Load Settings.", CATEGORY);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Each call starts a new thread and overwrites the field; nothing here joins or stops an
        /// earlier thread.
        /// </summary>
        private void DeferredLoad()
        {
            deferredWorkThread = new Thread(new ThreadStart(DeferredWork));
            deferredWorkThread.Start();
        }

        /// <summary>
        /// Reads the cached exchangeInstalled field. Older versions got their procedures state
        /// synchronously in Load, so for them nothing runs here.
        /// </summary>
        private void DeferredWork()
        {
            if (exchangeInstalled >= MSExchangeInstalled.Exchange2010)
            {
                AgentCheck();
            }
        }

        /// <summary>
        /// Runs on the background thread. The PSCall agent check runs first, then the thread blocks
        /// until the remoting check signals, so the icon, the buttons and the email-processing
        /// group are set only once both results are known.
        /// </summary>
        private void AgentCheck()
        {
            PSCall psCall = new PSCall(hlp.ExchangeInstalled);

            bool check = psCall.CheckAgents();

            // Waiting for RP to complete check.
            rpCheckCompleted.WaitOne();

            // No timeout is used for the wait above, so none of these updates happens until
            // ToggleFunctionsForRemoting(true) has run at least once.
            if (check)
            {
                InvokeForUI(uiDelegatePicBox, new object[] { caller.picBoxProductProc, Resources.Green });
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnEnableProductProc, false });
                InvokeForUI(uiDelegateEnableControl, new Object[] { caller.btnDisableProductProc, true });
            }
            else
            {
                InvokeForUI(uiDelegatePicBox, new object[] { caller.picBoxProductProc, Resources.Red });
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnEnableProductProc, true });
                InvokeForUI(uiDelegateEnableControl, new Object[] { caller.btnDisableProductProc, false });
            }

            // rpCheckSuccess is written before the event is set, so this read sees the value from
            // the call that released the wait, or from a later call.
            if (rpCheckSuccess)
            {
                InvokeForUI(uiDelegateEnableControl, new Object[] { caller.groupBxEmailProc, true });
            }
            else
            {
                InvokeForUI(uiDelegateEnableControl, new Object[] { caller.groupBxEmailProc, false });
            }
        }

        /// <summary>
        /// The total shown is the sum of the two folder sizes; for example, 120.5 and 30 give
        /// "150.5" followed by RES_Megabytes. The total is also stored in opt.QuarStoreSize for
        /// later use.
        /// </summary>
        private void QuarStoreSize()
        {
            double MSECQuarStoreSize, MEQuarStoreSize, totalQuarStoreSize;

            MEQuarStoreSize = hlp.GetFolderSize(opt.MEQuarStorePathLoad);
            MSECQuarStoreSize = hlp.GetFolderSize(opt.MSECQuarStorePathLoad);

            totalQuarStoreSize = MEQuarStoreSize + MSECQuarStoreSize;
            opt.QuarStoreSize = totalQuarStoreSize;

            string totalQuarStoreSizeText = string.Format("{0} {1}", totalQuarStoreSize, Resources.RES_Megabytes);
            InvokeForUI(uiDelegateLabel, new object[] { caller.lblQuarStoreSize, totalQuarStoreSizeText });
        }

        /// <summary>
        /// Unlike QuarStoreSize, this neither stores nor displays the value; it only returns the
        /// helper's folder size.
        /// </summary>
        private double GetQuarSize(string path)
        {
            // Quarantine Size in Megabytes
            double QuarStoreSize = hlp.GetFolderSize(path);

            return QuarStoreSize;
        }

        /// <summary>
        /// Fills the site combo box with "name (address)" entries and keeps the site numbers in the
        /// Tag, index for index. When no site number matches the loaded one, the second entry,
        /// index 1, is selected, or the only one when there is a single site.
        /// </summary>
        private bool PopulateWebsites()
        {
            try
            {
                ArrayList webSites = iisVirDir.ListWebSites();
                ArrayList webSitesTag = new ArrayList();
                List<string> webSitesList = new List<string>();

                // Default combo box index.
                int defaultIndex = webSites.Count > 1 ? 1 : 0;

                // Populate web site combo box.
                for (int i = 0; i < webSites.Count; i++)
                {
                    // Each entry is read as a string array of number, name and address. int.Parse
                    // throws on a non-numeric number, and the catch below turns that into a false
                    // return.
                    string[] webSite = (string[])webSites[i];
                    int siteNum = int.Parse(webSite[0]);

                    if (siteNum == this.uiSettings.WebSiteNumLoad)
                    {
                        defaultIndex = i;

                        // As we need the IIS site address for RSS, cache it away here.
                        this.uiSettings.WebAddressIISLoad = webSite[2];
                    }

                    // Tag and display lists are filled together, so combo index i maps to
                    // webSitesTag[i]; Read depends on this when it picks the site number.
                    webSitesTag.Add(siteNum);
                    // Shown as "name (address)"; Read and UIupdated recover the address from the
                    // last pair of parentheses.
                    webSitesList.Add(webSite[1] + " (" + webSite[2] + ")");
                }

                // Delegate function calls.
                UIDelegateComboBox uiDelegateComboBox = new UIDelegateComboBox(UIupdateComboBox);
                // Items, then Tag, then index are set in that order. Setting the Tag also selects
                // index 0, which the last call then replaces. With no sites, selecting index 0
                // throws, Invoke passes the exception back, and the method returns false.
                InvokeForUI(uiDelegateComboBox, new object[] { caller.cmbWebsites, webSitesList });

                UIDelegateComboBoxTag uiDelegateComboBoxTag = new UIDelegateComboBoxTag(UIupdateComboBoxTag);
                InvokeForUI(uiDelegateComboBoxTag, new object[] { caller.cmbWebsites, webSitesTag });

                // Set drop-down list to select the default website.
                UIDelegateCombo uiDelegateCombo = new UIDelegateCombo(UIupdateComboBoxIndex);
                InvokeForUI(uiDelegateCombo, new object[] { defaultIndex });

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: Populate websites failed: " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Copies the form's current values into opt and uiSettings after opt.ResetValues; the
        /// *Load values are not touched here. It needs the objects created by Load.
        /// </summary>
        internal void Read()
        {
            opt.ResetValues();

            try
            {
                // Each port is parsed separately, and text that does not convert to Int32 adds -1,
                // so every call adds exactly three entries in backend, attendant, AV updater
                // order.
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortBackend.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }

            try
            {
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortAttend.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }
            
            try
            {
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortAVUpdater.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }

            // We don't want the UIModes to be changed, or default back to IIS, if we
            // are attempting to reconnect to a different remoting port.
            if (this.caller.RemotingPortSwitchMode == false)
            {
                opt.EnableDebugLogging = caller.chkEnableDebug.Checked ? true : false;
                opt.KeepEmailCopy = caller.chkKeepCopy.Checked ? true : false;
                opt.FailedMailsNotify = caller.chkFMNotify.Checked ? true : false;

                // Only the IIS branch copies the directories, the site and the addresses; in
                // Cassini mode those uiSettings values keep what they held.
                if (caller.radioBtnCassini.Checked)
                {
                    opt.UIMode = MECuiModes.LOCALMode;
                    uiSettings.LocalUIMode = true;
                    uiSettings.IISUIMode = false;
                }
                else
                {
                    opt.UIMode = MECuiModes.IISMODE;
                    uiSettings.LocalUIMode = false;
                    uiSettings.IISUIMode = true;
                    uiSettings.VirtualDir = caller.txtBxVirtualDir.Text;
                    uiSettings.RssVirtualDir = caller.txtBxRssVirtualDir.Text;

                    // The site number is looked up in the Tag list by SelectedIndex, so a site
                    // must be selected for this line to succeed.
                    uiSettings.WebSiteNum = Convert.ToInt32(((ArrayList)caller.cmbWebsites.Tag)[caller.cmbWebsites.SelectedIndex]);
                    uiSettings.WebAddress = caller.txtBxIISAddress.Text;
                    // The root is the text between the last "(" and the last ")" of the combo
                    // text, plus a slash; for example, "Site A (host1)" gives "host1/".
                    // RssWebAddress adds the RSS directory to the same root.
                    uiSettings.WebAddressRoot = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1) + "/";
                    uiSettings.RssWebAddress = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1) + "/" + caller.txtBxRssVirtualDir.Text;
                }

                // Migrating non-upgrade quar store / no existing quar store.
                if (caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                {
                    // Whether the upgrade page is present decides which pair of boxes is read,
                    // matching the page chosen in Load; the upgrade flag is read only in this
                    // case.
                    opt.IsUpgradeFromMSEC_ME = caller.chkUpgradeFromMe_Msec.Checked;
                    opt.QuarStorePath = caller.txtBxQuarStoreLocationUpgrade.Text;
                    opt.QuarStorePublicUrl = caller.txtBxQuarPublicURLUpgrade.Text;
                }
                // Quarantine Store exists.
                else
                {
                    opt.QuarStorePath = caller.txtBxQuarStoreLocation.Text;
                    opt.QuarStorePublicUrl = caller.txtBxQuarPublicURL.Text;
                }
            }
        }

        /// <summary>
        /// Safely invokes any function pointer on the UI thread.
        /// 
        /// Avoid "System.Reflection.TargetInvocationException was unhandled" as we have a background thread.
        /// </summary>
        /// <param name="method">The function to invoke (Delegate class to pass to the method that we new'd up at the start of this class).</param>
        /// <param name="objects">Variables to pass to the invoked function.</param>
        private void InvokeForUI(Delegate method, params object[] objects)
        {
            // Used to stop the error 3098 Cannot call Invoke or BeginInvoke on a control until the window handle has been created.
            // This occurs on shutdown.
            if (!caller.formClosing)
            {
                // Invoke blocks until the delegate has run on the form thread and rethrows its
                // exceptions here. Only ObjectDisposedException is caught; any other exception
                // goes to the caller. While formClosing is set, updates are skipped without a
                // trace line.
                try
                {
                    caller.Invoke(method, objects);
                }
                catch (ObjectDisposedException ex)
                {
                    // We will abandon the attempt to update the UI thread.
                    Trace.WriteLine("Warning: InvokeForUI: MainForm was disposed: " + ex.Message, CATEGORY);
                }
            }

        }

        private void UIupdateCheckBoxes(CheckBox chkBox, bool flag)
        {
            chkBox.Checked = flag;
        }

        private void UIupdateRadioBtn(RadioButton radioBtn, bool state)
        {
            radioBtn.Checked = state;
        }

        private void UIupdateTextBox(TextBox txtBox, string text)
        {
            txtBox.Text = text;
        }

        /// <summary>
        /// Overload taking a Label. uiDelegateTxtBox has a TextBox signature, so the constructor
        /// binds it to the TextBox overload, not this one.
        /// </summary>
        private void UIupdateTextBox(Label label, string text)
        {
            label.Text = text;
        }

        private void UIupdateTSLabel(ToolStripStatusLabel tsStatusLabel, string text)
        {
            tsStatusLabel.Text = text;
        }

        private void UIupdateTSBar(ToolStripProgressBar bar, int progress)
        {
            bar.Value = progress;
        }

        private void UIupdateLabel(Label label, string text)
        {
            label.Text = text;
        }

        private void UIhideControl(Control control, bool visible)
        {
            control.Visible = visible;
        }

        private void UIenableControl(Control control, bool flag)
        {
            control.Enabled = flag;
        }

        private void UIupdateControlColor(Control control, System.Drawing.Color color)
        {
            control.ForeColor = color;
        }

        private void UIupdateComboBox(ComboBox comboBox, List<string> items)
        {
            comboBox.Items.Clear();

            for (int i = 0; i < items.Count; i++)
            {
                comboBox.Items.Add(items[i]);
            }
        }

        /// <summary>
        /// Also selects the first item; once events are registered, this raises
        /// SelectedIndexChanged and therefore UIupdated.
        /// </summary>
        private void UIupdateComboBoxTag(ComboBox comboBox, ArrayList items)
        {
            comboBox.Tag = items;
            comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Always targets cmbWebsites, which is why its delegate carries only an index.
        /// </summary>
        private void UIupdateComboBoxIndex(int selectedIndex)
        {
            caller.cmbWebsites.SelectedIndex = selectedIndex;
        }

        private void UIupdateGroupBox(GroupBox groupBox, bool state)
        {
            groupBox.Enabled = state;
        }

        private void UIupdatePicBox(PictureBox picBox, System.Drawing.Image image)
        {
            picBox.Image = image;
        }

        private void UIbuttonState(Button button, bool state)
        {
            button.Enabled = state;
        }

        private void UITabControlState(TabControl tabCtrl, bool state)
        {
            tabCtrl.Enabled = state;
        }

        /// <summary>
        /// Enables the IIS configuration group only while the IIS button is checked. Both radio
        /// buttons are wired to it, so it runs for each button whose Checked state changes.
        /// </summary>
        private void RadioBtnUIModeCheckedChanged(object sender, EventArgs e)
        {
            bool state = false;

            if (caller.radioBtnIIS.Checked)
            {
                state = true;
            }
            
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxIISConfig, state });
        }

        /// <summary>
        /// Shared handler for the checkboxes, port boxes and URL boxes: any edit only enables
        /// Apply.
        /// </summary>
        private void SettingsUpdated(object sender, EventArgs e)
        {
            try
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnApply, true });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: SettingsUpdated: Exception during Settings Updated: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Rebuilds the IIS address from the site address in the combo text, a slash and the
        /// virtual directory; for example, "Site A (host1)" with directory "app" gives "host1/app".
        /// Combo text without parentheses makes Substring throw, which results only in a trace
        /// line.
        /// </summary>
        internal void UIupdated(object sender, EventArgs e)
        {
            try
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnApply, true });

                string iisWebAddress = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1) + "/" + caller.txtBxVirtualDir.Text;

                UIDelegateTextBox uiDelegateTxtBox = new UIDelegateTextBox(UIupdateTextBox);
                InvokeForUI(uiDelegateTxtBox, new object[] { caller.txtBxIISAddress, iisWebAddress });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: UIupdated: Exception during UI Update: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Marks a store for moving when its loaded path does not contain the typed text. For
        /// example, a loaded D:\Quar\Store with D:\Quar typed stays in place, while E:\Quar marks
        /// it to move. An empty box is contained in any path, so nothing is marked.
        /// </summary>
        private void QuarStoreUpdated(object sender, EventArgs e)
        {
            try
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnApply, true });

                string dir = caller.txtBxQuarStoreLocation.Text;
                // The first flag is tested against QuarStorePathLoad and the second against
                // MEQuarStorePathLoad.
                opt.MoveMSECQuarStore = opt.QuarStorePathLoad.Contains(dir) ? false : true;
                opt.MoveMEQuarStore = opt.MEQuarStorePathLoad.Contains(dir) ? false : true;

                FileInfo localDir = new FileInfo(caller.txtBxQuarStoreLocation.Text);
                string driveRoot = System.IO.Path.GetPathRoot(localDir.FullName);
                opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(driveRoot);
                string freeSpace = string.Format("{0} {1}", hlp.GetDriveFreeSpace(driveRoot), Resources.RES_Gigabytes);
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblFreeDiskSpaceVal, freeSpace });

                QuarStoreText();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: QuarStoreUpdated: Exception during Quar Store Location change: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Runs the same move test on the upgrade box but does not enable Apply itself. It then
        /// reruns LoadQuarDisplayChange, which writes the product folder back into the box only if
        /// the user has cleared it.
        /// </summary>
        private void QuarStoreUpgradeUpdated(object sender, EventArgs e)
        {
            try
            {
                string dir = caller.txtBxQuarStoreLocationUpgrade.Text;
                opt.MoveMSECQuarStore = opt.QuarStorePathLoad.Contains(dir) ? false : true;
                opt.MoveMEQuarStore = opt.MEQuarStorePathLoad.Contains(dir) ? false : true;

                // Runs before the free-space lookup, so the lookup below, based on the typed path,
                // sets the free space that stays in opt and on the label.
                LoadQuarDisplayChange();

                FileInfo localDir = new FileInfo(dir);
                string driveRoot = System.IO.Path.GetPathRoot(localDir.FullName);
                opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(driveRoot);
                string freeSpace = string.Format("{0} {1}", opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                InvokeForUI(uiDelegateLabel, new object[] { caller.lblFreeDiskSpaceUpgrade, freeSpace });

                QuarStoreText();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: QuarStoreUpgradeUpdated: Exception during Quar Store Location change: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Uses the free space last stored in opt, in gigabytes. Below 0.5 (for example 0.4) both
        /// labels turn red, and 0.5 or more restores the normal control text colour. Only
        /// lblFreeDiskSpace and lblFreeDiskSpaceVal are recoloured, also when the upgrade page is
        /// shown.
        /// </summary>
        private void QuarStoreText()
        {
            if (opt.QuarStoreFreeSpace < .5)
            {
                InvokeForUI(uiDelegateControlColor, new object[] { caller.lblFreeDiskSpace, System.Drawing.Color.Red });
                InvokeForUI(uiDelegateControlColor, new object[] { caller.lblFreeDiskSpaceVal, System.Drawing.Color.Red });
            }
            else
            {
                InvokeForUI(uiDelegateControlColor, new object[] { caller.lblFreeDiskSpace, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText) });
                InvokeForUI(uiDelegateControlColor, new object[] { caller.lblFreeDiskSpaceVal, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText) });
            }
        }

        /// <summary>
        /// Wired to the checkbox's Click event rather than CheckedChanged in RegisterEvents; it
        /// only enables Apply.
        /// </summary>
        private void UpgradeCheckBoxChanged(object sender, EventArgs e)
        {
            try
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnApply, true });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: QuarStoreUpdated: Exception during Quar Store Location change: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Each call adds every handler again, and changes made to the controls before this runs
        /// raise no handler from here.
        /// </summary>
        internal void RegisterEvents()
        {
            caller.chkFMNotify.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.chkKeepCopy.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.chkEnableDebug.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortBackend.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortAttend.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortAVUpdater.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxQuarPublicURL.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxQuarPublicURLUpgrade.TextChanged += new EventHandler(SettingsUpdated);

            // The radio buttons raise both UIupdated and RadioBtnUIModeCheckedChanged, in the
            // order they are added here.
            caller.radioBtnCassini.CheckedChanged += new EventHandler(UIupdated);
            caller.radioBtnIIS.CheckedChanged += new EventHandler(UIupdated);
            caller.cmbWebsites.SelectedIndexChanged += new EventHandler(UIupdated);
            caller.txtBxVirtualDir.TextChanged += new EventHandler(UIupdated);
            caller.txtBxRssVirtualDir.TextChanged += new EventHandler(UIupdated);
            caller.radioBtnCassini.CheckedChanged += new EventHandler(RadioBtnUIModeCheckedChanged);
            caller.radioBtnIIS.CheckedChanged += new EventHandler(RadioBtnUIModeCheckedChanged);

            caller.txtBxQuarStoreLocation.TextChanged += new EventHandler(QuarStoreUpdated);
            caller.txtBxQuarStoreLocationUpgrade.TextChanged += new EventHandler(QuarStoreUpgradeUpdated);
            caller.chkUpgradeFromMe_Msec.Click += new EventHandler(UpgradeCheckBoxChanged);
            
        }

        /// <summary>
        /// Re-enables OK, Cancel and the tabs but leaves Apply as it is; DisableFunctions also
        /// disables Apply, so Apply returns only through an edit handler.
        /// </summary>
        internal void EnableFunctions()
        {
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnOK, true });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnCancel, true });

            UIDelegateTabCtrl uiDelegateTabCtrl = new UIDelegateTabCtrl(UITabControlState);
            InvokeForUI(uiDelegateTabCtrl, new object[] { caller.tabcontrol, true });
        }

        internal void DisableFunctions()
        {
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnOK, false });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnCancel, false });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnApply, false });

            UIDelegateTabCtrl uiDelegateTabCtrl = new UIDelegateTabCtrl(UITabControlState);
            InvokeForUI(uiDelegateTabCtrl, new object[] { caller.tabcontrol, false });
        }

        /// <summary>
        /// When RemotingPortSwitchMode is true, we disable quite a few controls as we are 
        /// attempting to connect to another remoting port and don't want to then apply any
        /// configuration to that server.
        /// </summary>
        /// <param name="state"></param>
        internal void ToggleFunctionsForRemoting(bool state)
        {
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxUIMode, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxEmailBackup, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxTracing, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxClearTracing, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxQuar, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxQuarUrl, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxQuarUpg, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxQuarUrlUpg, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxFMNotify, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnOK, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.btnMteSpecifyUserAccount, state });
            InvokeForUI(uiDelegateEnableControl, new object[] { caller.panelMTEF, state });
            
            // On re-enable, the IIS group returns to the state recorded in Load (false in Cassini
            // mode); on disable it is always turned off.
            if (state)
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxIISConfig, this.GroupBxIISConfigState });
            }
            else
            {
                InvokeForUI(uiDelegateEnableControl, new object[] { caller.groupBxIISConfig, false });
            }

            this.rpCheckSuccess = state;
            // Turning the functions back on ends the check and releases the AgentCheck thread
            // waiting in WaitOne; turning them off before the check must not. Since the event is
            // never reset, later calls only update rpCheckSuccess.
            if (state)
            {
                this.rpCheckCompleted.Set();
            }

        }

        /// <summary>
        /// Entry points that let the form update a label, a picture box or a control's enabled
        /// state through the same form-thread path as this class.
        /// </summary>
        internal void InvokeUpdateLabel(Label label, string labelText)
        {
            InvokeForUI(uiDelegateLabel, new object[] { label, labelText });
        }

        internal void InvokeUpdatePicBox(PictureBox picBox, System.Drawing.Image image)
        {
            InvokeForUI(uiDelegatePicBox, new object[] { picBox, image });
        }

        internal void InvokeEnableControl(Control control, bool flag)
        {
            InvokeForUI(uiDelegateEnableControl, new object[] { control, flag });
        }

        #region Properties

        /// <summary>
        /// Must be set before Load, which copies it into the new Helpers and traces it.
        /// </summary>
        public Int32 AttendantServicePort { get; set; }
        /// <summary>
        /// Set by Load to true in IIS mode and false in Cassini mode; read by
        /// ToggleFunctionsForRemoting when it turns the controls back on.
        /// </summary>
        public bool GroupBxIISConfigState { get; set; }

        #endregion

    }
}
