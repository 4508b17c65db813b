/*
 * Runs the settings switchboard: on load it reads the saved settings, checks the remoting ports
 * and, when asked, the web host name, using background workers that chain into each other. On
 * Apply or OK it compares the edited options with their load-time values and shows a restart
 * warning for the affected services. It then runs an Operations work order on the worker while a
 * separate thread pushes progress into a StatusForm. The parent must assign hlp, opt, uiSettings
 * and iisVirDir through the internal setters before the form loads, because the load path and
 * every button handler use them. ShowRestartServicesWarning fills controlServices, which StartWork
 * then hands to Operations, so a warning must be shown before a save. After each save the settings
 * are reloaded and the port check runs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.DirectoryServices;
using MEC.ConfigurationServices;
using SelraNix.ML.MECS;
using LansaRio.Properties;
using GFI.Common.Win.Localization;
using MessageBox = GFI.Common.Win.Localization.MessageBox;

/*
    LansaRio.SwitchBoardForm: 
    ---------------
    A wrapper user interface for all actions using MEC.ConfigurationServices.Options
    
*/
namespace LansaRio
{
    public partial class SwitchBoardForm : Form
    {
        /// <summary>
        /// The const informational category use for debug logging.  E.g.  Internal.Debug( CATEGORY )
        /// </summary>
        private const string CATEGORY = "Switchboard";

        /// <summary>
        /// Assigned only through HelpersProp. It supplies the Exchange version, the user mode and
        /// the anti-spam configuration service, so RemoveUIComponents, BtnACL_Click and
        /// ShowRestartServicesWarning would throw if it were still null.
        /// </summary>
        internal Helpers hlp;
        /// <summary>
        /// Assigned only through OptionsProp. Apply compares each option with its matching
        /// "...Load" value to decide what changed, and the button handlers set flags on it before
        /// StartWork.
        /// </summary>
        private Options opt;
        #region Ellipsis painting data members & function
        /// <summary>
        /// Both strings are copied from the two hidden location labels on every paint of the
        /// upgrade group box, then drawn in their place.
        /// </summary>
        private string quarLocationESEC = string.Empty;
        private string quarLocationAS = string.Empty;
        #endregion

        /// <summary>
        /// Holds the UI mode and web address settings: Apply asks it whether anything changed, and
        /// the web host check reads and writes its host name fields.
        /// </summary>
        private UIModeSettings uiSettings;

        /// <summary>
        /// Passed straight to each new Operations in StartWork; this class does nothing else with
        /// it.
        /// </summary>
        private IISVirtualDirectory.IISVirDir iisVirDir;
        /// <summary>
        /// Replaced on every StartWork, so Worker_DoWork always runs Master on the instance built
        /// for the current save.
        /// </summary>
        private Operations op;

        // Form operators and thread references for status control.
        private Settings settings;
        /// <summary>
        /// Created unsignalled in Load; DisplayStatus keeps polling until this event is signalled,
        /// waking every 500 ms.
        /// </summary>
        private ManualResetEvent stopEvent;
        /// <summary>
        /// Started by RunStatus and stopped in Worker_RunWorkerCompleted with Abort followed by a
        /// Join of up to 5 seconds.
        /// </summary>
        private Thread statusThread;
        /// <summary>
        /// Written by UpdateStatus and read by the status thread, which forwards it to the status
        /// form every 500 ms.
        /// </summary>
        private int progress;
        /// <summary>
        /// Status text paired with progress; it is reset to empty only when a new status form is
        /// created.
        /// </summary>
        private string status;
        /// <summary>
        /// Rebuilt from scratch by every ShowRestartServicesWarning call, even when the user
        /// answers No. It holds service names, not display names, and no duplicate check is made
        /// when dependent services are appended.
        /// </summary>
        private List<string> controlServices;

        // Form status dialogs.
        private StatusForm statusForm;
        /// <summary>
        /// While false, FormClosing cancels any close. The worker and BtnACL_Click clear it, and
        /// Worker_RunWorkerCompleted or the EnableFormClose setter sets it back.
        /// </summary>
        private volatile bool enableFormClose = true;
        /// <summary>
        /// Replaced by a new non-modal instance on each BtnACL_Click.
        /// </summary>
        private UsersManagementForm usersManagementForm;
        
        // Used to keep user informed why the application is quiting. 
        private string msgWinCaption = Resources.MSG_Caption_LansaRio;

        // A signal the form is being closed by the user clicking the X button. The parent container 
        // class does not have a reference to the instance of this form to know if the user is calling
        // Application.Exit or clicking on the X, therefore when the application check the status it will
        // always be sees as requireding the closing confirmation.
        internal volatile bool formClosing;

        // A signal the form is being closed by the user clicking the OK button. The parent container 
        // class does not have a reference to the instance of this form to know if the user is calling
        // Application.Exit or clicking on the OK button we need to prevent asking confirmation message box.
        private volatile bool okBtnFormClose;

        /// <summary>
        /// Replaced on each port check. IsFailedStatus and the ports-check completion handler read
        /// it, so both must run after WorkerRemotingPortsChk_DoWork has run at least once.
        /// </summary>
        private RemotingPortsCheck rpc;

        /// <summary>
        /// The culture is applied before InitializeComponent, so it is already in place when the
        /// resource manager fills in the control texts.
        /// </summary>
        public SwitchBoardForm()
        {
            LocalizationProvider localizationProvider = new LocalizationProvider();
            localizationProvider.ApplyCulture( "MailEssentials", "en-EN", LocalizationOrder.Explicit );
            InitializeComponent();
        }

        // Remoting Ports Check
        #region Remoting Ports Check, Backend, Attendant, AVUpdater
        internal void SwitchBoardForm_Load( object sender, EventArgs e )
        {
            // Load has two paths, chosen by the value settings.Load returns. If it returns true,
            // the UI is trimmed and the host name check runs in the background, and that check
            // starts the port check when it finishes. If it returns false, the port check runs
            // synchronously on this thread and the form enters port switch mode.
            this.Icon = Resources.LansaRio;
            // Remoting is configured from the application's config file before any remote service
            // is reached. The false argument turns off remoting security enforcement.
            System.Runtime.Remoting.RemotingConfiguration.Configure( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false );
            // Starts as true. Worker_RunWorkerCompleted uses it to decide whether to leave port
            // switch mode or to show the rollback error.
            this.RemotingPortSwitchSuccess = true;

            this.settings                       = new Settings( this );
            this.stopEvent                      = new ManualResetEvent( false );
            // Remoting-dependent functions stay disabled until one of the worker completion
            // handlers turns them back on.
            settings.ToggleFunctionsForRemoting( false );

            Boolean needDoubleCheck = this.settings.Load();
            // Events are registered only after Load has filled the controls.
            this.settings.RegisterEvents();
            if( needDoubleCheck )
            {
                // remove the UIComponents can get the hosname for later use.
                RemoveUIComponents();
                // WorkerWebHostChk_RunWorkerCompleted starts the port check only when the host
                // names match.
                this.workerWebHostChk.RunWorkerAsync();
            }
            else
            {
                this.settings.LoadRemotingPorts();
                // The two handlers are called directly with null arguments, so the check runs on
                // the UI thread and rpc is set before IsFailedStatus reads it.
                this.WorkerRemotingPortsChk_DoWork( null, null );
                this.WorkerRemotingPortsChk_RunWorkerCompleted( null, null );
                // If the attendant port state counts as failed, the message box exits the
                // application. Otherwise port switch mode is set, so a later Apply considers only
                // the remoting port change.
                if( this.IsFailedStatus() )
                    this.DisplayMsgBox( Resources.MSG_FailedLoadSettings, true );
                else
                    this.RemotingPortSwitchMode = true;
            }      
        }

        private bool IsFailedStatus()
        {
            // Only the attendant port decides this. ServiceRunPortInUse and ServiceRunPortFail
            // return false; every other state returns true, including ServiceRunPortConn and
            // ServiceRunPortFree.
            switch( rpc.PortStateAttendant )
                {
                    case RemotingPortState.ServiceRunPortInUse:
                    case RemotingPortState.ServiceRunPortFail:
                        return false;
                    default:
                        return true;
                }
        }

        /// <summary>
        /// When true, Apply skips every comparison except the remoting ports, and the restart
        /// warning lists both Exchange services that are installed instead of one chosen by
        /// version.
        /// </summary>
        public bool RemotingPortSwitchMode { set; get; }
        public int RemotingPortBackend { set; get; }
        /// <summary>
        /// Copied into settings.AttendantServicePort after each worker run.
        /// </summary>
        public int RemotingPortAttendant { set; get; }
        /// <summary>
        /// Read in Worker_RunWorkerCompleted: if it is true, switch mode ends; if it is false, a
        /// rollback error is shown, and that error exits the application when the form is in switch
        /// mode.
        /// </summary>
        public bool RemotingPortSwitchSuccess { set; get; }

        #endregion

        /// <summary>
        /// Decides whether the Move to Exchange tab stays. Exchange 2010 keeps it only with the
        /// mailbox role and without the edge role. Exchange 2013 keeps it only with the mailbox
        /// role. Every other version loses it. A removed tab is never added back by this class.
        /// </summary>
        private void RemoveUIComponents()
        {
            try
            {
                bool shouldRemoveMTEF = false;
                bool edgeRolePresent = false;
                bool mailBoxServerRolePresent = false;

                // Hides or Disables UI components depending if ME is installed on Edge or Mailbox.
                try
                	{
	                    // The hub transport, client access and unified messaging role values are
	                    // read here but not used after this point.
	                    SelraNix.ML.MECS.IConfiguration antispamcfgsrv = hlp.GetAntiSpamConfigSrv();
	                    edgeRolePresent = antispamcfgsrv.GetIsEdgeServer();
	
	                    // In the future, we may utilize when we implement new MTEF 
	                    bool hubTransRolePresent = antispamcfgsrv.GetIsHubTransportServer();
	                    bool clientAccessRolePresent = antispamcfgsrv.GetIsClientAccessServer();
	
	                    mailBoxServerRolePresent = antispamcfgsrv.GetIsMailboxServer();
	
	                    // In the future, we may utilize when we implement new MTEF
	                    bool unifiedMsgRolePresent = antispamcfgsrv.GetIsUnifiedMessagingServer();
	
	                    //you need to unmanage the COM object antispamcfgsrv
	                    antispamcfgsrv = null;
                	}
                	catch( Exception ex )
                	{
			    // If the service cannot be reached, the tab is removed at once. The role flags
			    // also keep their false defaults, so the version checks below remove it again for
			    // 2010 and 2013.
			    Trace.WriteLine( string.Format( "Error: Error during Remove UI Components process. " 
				    + "Remoting service could not be reached: {0}", ex.Message ), CATEGORY );
                        tabcontrol.TabPages.Remove( tabPageMoveToExchange );
                	}

                #region logging
                Trace.WriteLine( "If any Condition is TRUE, the MTEF tab is REMOVED:", CATEGORY );

                // The trace records each removal condition before the decision is made.
                Trace.WriteLine( string.Format( "Not running on Exchange 2010 or Exchange 2013: {0}", 
                    ( ( hlp.ExchangeInstalled != MSExchangeInstalled.Exchange2010 ) && ( hlp.ExchangeInstalled != MSExchangeInstalled.Exchange2013 ) ) ), CATEGORY );

                Trace.WriteLine( string.Format( "The Exchange 2010 has the Edge Server Role present: {0}", edgeRolePresent ), CATEGORY );

                Trace.WriteLine( string.Format( "The Exchange 2010 or Exchange 2013 has the Mail Box Server Role not present: {0}", !mailBoxServerRolePresent ), CATEGORY );
                #endregion

                // Example: Exchange 2010 with the mailbox role and no edge role keeps the tab;
                // adding the edge role removes it.
                if( hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2010  )
		    {
			  if( edgeRolePresent || ( !mailBoxServerRolePresent ) )
                        tabcontrol.TabPages.Remove( tabPageMoveToExchange );
		    }

		    // The else branch runs for every version except 2013, but its own condition excludes
		    // 2010, so Exchange 2010 is handled only by the block above.
		    if( hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2013 )
		    {
			  if( !mailBoxServerRolePresent )
				tabcontrol.TabPages.Remove( tabPageMoveToExchange );
		    }
		    else
		    {
			    if( ( hlp.ExchangeInstalled != MSExchangeInstalled.Exchange2013 ) && ( hlp.ExchangeInstalled != MSExchangeInstalled.Exchange2010 ) )
				tabcontrol.TabPages.Remove( tabPageMoveToExchange ); 
		    }
            }
            catch ( Exception e )
            {
                // Any failure is traced and swallowed, and the tab is left in whatever state it
                // had reached.
                Trace.WriteLine( string.Format ("Error: Error during Remove UI Components process: {0}",e.Message), CATEGORY );
		    return;
            }
        }
        private void SwitchBoardForm_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Closing is refused while a save or the user management form is running. An allowed
            // close sets formClosing so the parent can tell this form started the exit.
            e.Cancel = !enableFormClose;
            if( enableFormClose )
            {
                formClosing = true;
            }
        }

        private void BtnCancel_Click( object sender, EventArgs e )
        {
            // Exits without saving and without any confirmation.
            Application.Exit();
        }

        /**************** Buttons pressed ****************/

        private void BtnBrowse_Click( object sender, EventArgs e )
        {
            using( FolderBrowserDialog fBD = new FolderBrowserDialog() )
            {
                fBD.ShowNewFolderButton = true;
                // The location box is read-only, so this dialog is the only way the user can
                // change the quarantine store path.
                DialogResult result = fBD.ShowDialog();

                if( result == DialogResult.OK )
                    this.txtBxQuarStoreLocation.Text = fBD.SelectedPath;
            }
        }

        /// <summary>
        /// With applicationExit true, the message gets the exit notice appended and
        /// Application.Exit is called after the user dismisses it.
        /// </summary>
        private void DisplayMsgBox( string msg, bool applicationExit )
        {
            if( applicationExit )
            {
                // Inform the caller and then exit, since form can't be created and/or successfully loaded.
                MessageBox.Show( this, msg + " " + Resources.MSG_AppExit,
                    this.msgWinCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand );
                Application.Exit();
            }
            else
            {
                MessageBox.Show( this, msg,
                    this.msgWinCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand );
            }
        }

        private void BtnACL_Click( object sender, EventArgs e ) 
        {
            try
            {
                // Closing is blocked and the main controls are disabled while the non-modal user
                // management form is open. The child receives this instance, and the
                // EnableFormClose and EnableACLBtn setters are the way to undo these two settings.
                this.enableFormClose = false;
                this.EnableACLBtn = false;
                usersManagementForm = new UsersManagementForm( this, this.hlp );

                // The comparison ignores case, so any casing of ADO turns on SMTP mode in the
                // child form.
                if( string.Equals( hlp.UserMode, "ADO", StringComparison.InvariantCultureIgnoreCase ) )
                    usersManagementForm.SmtpMode = true;

                usersManagementForm.Show();
            }
            catch( Exception ex )
            {
                // Failures are only traced; the controls stay in the state set above.
                Trace.WriteLine( string.Format( "Error: Error during User Management process: {0}", ex.Message ), CATEGORY );
            }
        }

        /// <summary>
        /// Handles both Apply and OK and tells them apart by the Name of the sending button. A
        /// change to logging, keep-copy or remoting ports warns about server and MEC services. Any
        /// other detected change warns about MEC managed services only. If nothing changed, OK
        /// exits immediately and Apply does nothing.
        /// </summary>
        private void Apply( object sender, EventArgs e )
        {
            try
            {
                // Read runs first, and every change check below compares against the load-time
                // values.
                this.settings.Read();

                Boolean bSaveChanged = false;

                Boolean logChanged = false;
                Boolean keepCopyChanged = false;
                Boolean failedMailChanged = false;
                Boolean quarURLChanged = false;
                Boolean uiChanged = false;
                Boolean isUpgradeFromMSEC_ME = false;
                Boolean quarStorePathLoadChanged = false;
                Boolean remotingPortsChanged = false;

                // The port comparison runs in every mode; the comparisons inside the block below
                // run only outside port switch mode.
                remotingPortsChanged = opt.RemotingPortsChanged();

                if( !RemotingPortSwitchMode )
                {
                    quarURLChanged = opt.QuarStorePublicUrlChanged();
                    uiChanged = uiSettings.SettingsChanged();
                    isUpgradeFromMSEC_ME = opt.IsUpgradeFromMSEC_ME;
                    quarStorePathLoadChanged = opt.QuarStorePathLoadChanged();

                    if( opt.EnableDebugLogging != opt.EnableDebugLoggingLoad )
                        logChanged = true;
                    if( opt.KeepEmailCopy != opt.KeepEmailCopyLoad )
                        keepCopyChanged = true;
                    if( opt.FailedMailsNotify != opt.FailedMailsNotifyLoad )
                        failedMailChanged = true;
                }

                // Determine if OK button was clicked.

                Button button = (Button)sender;

                // Example: OK sets okBtnFormClose, so a successful save ends in Application.Exit
                // inside Worker_RunWorkerCompleted instead of reloading the form.
                if(button.Name.CompareTo("btnOK") == 0)
                {
                    okBtnFormClose = true;
                }
                else
                {
                    // An Apply after an OK whose values were refused keeps the form open.
                    okBtnFormClose = false;
                }

                // Warn user of change of state, some changes 
                // require restart of dependent services.
                if( logChanged || keepCopyChanged || remotingPortsChanged )
                {
                    // Example: changing only the debug logging checkbox lists the server service,
                    // the MEC services and their dependents.
                    if( this.ShowRestartServicesWarning( true, true, false ) == true )
                        bSaveChanged = true;
                }
                else if( failedMailChanged || uiChanged || isUpgradeFromMSEC_ME || quarStorePathLoadChanged
                        || quarURLChanged )
                {
                    if( !logChanged && !keepCopyChanged )
                    {
                        // Example: changing only the public quarantine URL lists just the MEC
                        // managed services and their dependents.
                        if( this.ShowRestartServicesWarning( false, false, true ) == true )
                        bSaveChanged = true;
                    }
                }
                else
                {
                    // This trace line has no category, unlike the other traces in this class.
                    Trace.WriteLine( "No new settings were found." );
                    bSaveChanged = false;
                }

                // Bring up progress form if data changes are to be saved for real.
                if( bSaveChanged )
                {
                    // StartWork(true) first runs Operations.CheckValues; if the values are
                    // refused, no work starts and the form stays open.
                    this.StartWork( true );
                }
                else
                {
                    // No changes made.

                    if( okBtnFormClose == true )
                    {
                        Application.Exit();
                    }
                }
            }
            catch( Exception ex )
            {
                // A sender that is not a Button also ends up here, because of the cast above.
                Trace.WriteLine( string.Format( "Error: Exception whilst applying changes: {0}", ex.Message ), CATEGORY );
            }
        }

        private void EnableProductProc( object sender, EventArgs e )
        {
            // The processing flags are reset before the prompt, so only the pair chosen below is
            // set, and the reset happens even if the user answers No.
            opt.ResetProcessingValues();

            Button button = (Button)sender;

            // Only the server service and its dependents are listed for this action.
            bool proceed = this.ShowRestartServicesWarning( true, false, false );

            if( proceed == true )
            {
                if( button.Name.CompareTo("btnEnableProductProc") == 0 )
	            {
                    opt.EnableMEProcessing = true;
                    opt.EnableMSECProcessing = true;
	            }
                else
	            {
                    opt.DisableMEProcessing = true;
                    opt.DisableMSECProcessing = true;
	            }

                // The false argument skips CheckValues; this action does not depend on the edited
                // field values.
                this.StartWork( false );
            }
        }

        private void BtnClearLogs_Click( object sender, EventArgs e )
        {
            // Clearing logs needs the server service and the MEC services restarted, the same set
            // as a logging change.
            bool proceed = this.ShowRestartServicesWarning( true, true, false );

            if( proceed == true )
            {
                opt.ClearDebugLogs = true;
                this.StartWork( false );
            }
        }
        /**************** End Buttons pressed ****************/

        /**************** 'Move to exchange' ****************/

        private void BtnMteSpecifyUserAccount_Click( object sender, EventArgs e )
        {
            // Starts the wizard with "movetoexch". MteExisting reads the stored account when the
            // wizard exits; disposing the process here would stop its Exited event.
            Process proc = System.Diagnostics.Process.Start( "e2k7wiz.exe", "movetoexch" );
            // Without EnableRaisingEvents the Exited event would never fire, and MteExisting would
            // not run when the wizard closes.
            proc.EnableRaisingEvents = true;
            proc.Exited += new EventHandler( MteExisting );
        }

        /// <summary>
        /// Reads the account the wizard stored through the anti-spam configuration service and
        /// shows the user name. An empty name leaves the label unchanged, and any failure is only
        /// traced.
        /// </summary>
        private void MteExisting(object sender, EventArgs e)
        {
            try
            {
                // Could potentially have written the username and password to the registry, but decided that when 
                // the value of default action url property is changed the old values may not exist at the 
                // new registry key anymore, since the registry path is different.

                string userName;
                string password;

                    // Note: GetMoveToExchangeUsernamePassword is a synchronous group policy enforced process.
                    var antispamcfgsrv = hlp.GetAntiSpamConfigSrv();
                    antispamcfgsrv.GetMoveToExchangeUsernamePassword( out userName, out password );
                    //you need to unmanage the COM object antispamcfgsrv
                    antispamcfgsrv = null;

                // Update the username label.
                if( !String.IsNullOrEmpty(userName) )
                {
                    lbMtEUsername.Text = userName;
                }                
            }
            catch( Exception exchExisting )
            {
                Trace.WriteLine( "Error: Getting Move to Exchange username failed: " + exchExisting, CATEGORY );
            }
        }

        /**************** End 'Move to exchange' ****************/

        // Services dependent are listed in the 'Restart Services' warning dialog.
        private bool ShowRestartServicesWarning( bool bServerServices, bool bMECServices, bool bMECManagedServices )
        {
            // Builds the warning text and controlServices in the same pass, so the list always
            // matches what the user was shown. Each flag adds one group of services together with
            // their dependents. The method returns true only on Yes.
            ServicesHelper sH = new ServicesHelper( true );
            this.controlServices = new List<string>();

            // 150 is only the initial capacity; the builder grows as service names are appended.
            StringBuilder sBuilder = new StringBuilder(150);
            sBuilder.Append( Resources.MSG_RestartSvc );
            sBuilder.Append( "\r\n\r\n" );

            string tempServiceName;
            string tempServiceDisplayName;

            if( bServerServices )
            {
                tempServiceName = string.Empty;

                // In switch mode, both Exchange services are listed, each only when its display
                // name is not blank.
                if( this.RemotingPortSwitchMode )
                {
                    tempServiceName = sH.ExchServices[0];
                    tempServiceDisplayName = sH.GetServiceDisplayName( tempServiceName );
                    if( !string.IsNullOrWhiteSpace( tempServiceDisplayName ) )
                    {
                        sBuilder.Append( tempServiceDisplayName );
                        this.controlServices.Add( tempServiceName );
                            AddDependentServices( tempServiceName );
                        sBuilder.Append( "\r\n" );
                    }

                    tempServiceName = sH.ExchServices[1];
                    tempServiceDisplayName = sH.GetServiceDisplayName( tempServiceName );
                    if( !string.IsNullOrWhiteSpace( tempServiceDisplayName ) )
                    {
                        sBuilder.Append( sH.GetServiceDisplayName( tempServiceName ) );
                        this.controlServices.Add( tempServiceName );
                            AddDependentServices( tempServiceName );
                        sBuilder.Append( "\r\n" );
                    }               
                }
                else
                {
                    // This relies on the MSExchangeInstalled values being ordered by version:
                    // Exchange 2000 and 2003 sort below 2007 and select index 0, and every later
                    // version selects index 1. This branch does not check for a blank display
                    // name.
                    if (hlp.ExchangeInstalled < MSExchangeInstalled.Exchange2007)
                        // E2000 or E2003.
                        tempServiceName = sH.ExchServices[0];
                    else
                        // E2007 or later.
                        tempServiceName = sH.ExchServices[1];

                    sBuilder.Append( sH.GetServiceDisplayName( tempServiceName ) );
                    this.controlServices.Add( tempServiceName );
                        AddDependentServices( tempServiceName );
                    sBuilder.Append( "\r\n" );
                }
            }
            if( bMECServices )
            {
                // MEC and managed services are prefixed with " - "; the server services above are
                // listed without a prefix.
                for ( int i = 0; i < sH.MECServicesCount; i++ )
                {
                    sBuilder.Append( " - " );
                    sBuilder.Append( sH.GetServiceDisplayName( sH.MECServices[i] ) );
                    this.controlServices.Add( sH.MECServices[i] );
                        AddDependentServices( sH.MECServices[i] );
                    sBuilder.Append( "\r\n" );
                }
            }

            if( bMECManagedServices )
            {
                for ( int i = 0; i < sH.MECManagedServicesCount; i++ )
                {
                    sBuilder.Append( " - " );
                    sBuilder.Append( sH.GetServiceDisplayName( sH.MECManagedServices[i] ) );
                    this.controlServices.Add(sH.MECManagedServices[i]);
                        AddDependentServices( sH.MECManagedServices[i] );
                    sBuilder.Append( "\r\n" );
                }
            }
            
            sBuilder.Append( "\r\n" );
            sBuilder.Append( Resources.MSG_Continue );

            DialogResult result = MessageBox.Show( this, sBuilder.ToString(), Resources.MSG_ServiceRestart,
                MessageBoxButtons.YesNo , MessageBoxIcon.Warning  );
            
            // Any answer other than Yes, including closing the box, counts as No.
            if( result == DialogResult.Yes )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the names of the services that depend on serviceName. If the service is not
        /// installed, DependentServices throws; the error is traced, and the list keeps whatever
        /// was added before.
        /// </summary>
        private void AddDependentServices( string serviceName )
        {
            try
            {
                using( ServiceController sCntrl = new ServiceController() )
                {
                    sCntrl.ServiceName = serviceName;

                    if( sCntrl.DependentServices.Length > 0 )
                    {
                        for ( int i = 0; i < sCntrl.DependentServices.Length; i++ )
                        {
                           this.controlServices.Add( sCntrl.DependentServices[i].ServiceName );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Trace.WriteLine( string.Format("Error: Add Dependent Services failed: {0}", ex.Message ), CATEGORY );
            }
        }

        private void BtnBrowseUpgrade_Click( object sender, EventArgs e )
        {
            using( FolderBrowserDialog fBDU = new FolderBrowserDialog() )
            {
                fBDU.ShowNewFolderButton = true;
                // Same as BtnBrowse_Click, but it fills the upgrade location box.
                DialogResult result = fBDU.ShowDialog();

                if( result == DialogResult.OK )
                    this.txtBxQuarStoreLocationUpgrade.Text = fBDU.SelectedPath;
            }
        }

        /// <summary>
        /// Paints both product quarantine paths in fixed rectangles, 270 by 13 pixels at x 127 and
        /// y 44 or 63, with path ellipsis trimming. A long path keeps its start and its last folder
        /// and replaces the middle with an ellipsis. The real labels are then hidden, so only the
        /// drawn text shows.
        /// </summary>
        private void QuarStoreLocation_Paint( object sender, PaintEventArgs e )
        {
            // The hidden labels still hold the text, so code that updates these labels changes
            // what is painted on the next repaint.
            this.quarLocationESEC = lblProductESECLocation.Text;
            this.quarLocationAS = lblProductASLocation.Text;

            // Define layout.
            Rectangle r1 = new Rectangle( new Point(127,44), new Size(270,13) );
            Rectangle r2 = new Rectangle( new Point(127,63), new Size(270,13) );

            // Apply trimmer to graphic.
            StringFormat trimmer = new StringFormat();
            trimmer.Trimming = System.Drawing.StringTrimming.EllipsisPath;

            // Paint text instead of label.
            e.Graphics.DrawString( this.quarLocationESEC, this.Font, Brushes.Black,r1,trimmer);
            e.Graphics.DrawString( this.quarLocationAS, this.Font, Brushes.Black,r2,trimmer);
            trimmer.Dispose();
            lblProductESECLocation.Visible = false;
            lblProductASLocation.Visible = false;
        }

        /**************** Properties for mediation between child forms ****************/

        internal Helpers HelpersProp
        {
            // This and the other setters have no getter; the parent assigns them before the form
            // loads.
            set{ hlp = value; }
        }

        internal Options OptionsProp
        {
            set{ opt = value; }
        }

        internal UIModeSettings UISettingsProp
        {
            set{ uiSettings = value; }
        }

        internal IISVirtualDirectory.IISVirDir IISvirDirProp
        {
            set{ iisVirDir = value; }
        }

        internal bool EnableFormClose
        {
            // Lets a child form allow closing again once it is done.
            set{ enableFormClose = value; }
        }

        internal bool EnableACLBtn
        {
            set
            {
                // The ACL, OK and Cancel buttons and the whole tab control are always toggled
                // together. Apply is not included.
                btnACL.Enabled = value;
                btnOK.Enabled = value;
                btnCancel.Enabled = value;
                tabcontrol.Enabled = value;
            }
        }
        /**************** Private methods ****************/
        /**************** Thread methods ****************/

        // PERFORMING A MASTER WORK ORDER
        private void StartWork( Boolean checkValues )
        {
            // Each run gets a new Operations that holds the controlServices list from the most
            // recent restart warning.
            this.op = new Operations( this.opt, this.hlp, 
                this.controlServices, this.uiSettings, this.iisVirDir, this );

            if( checkValues )
            {
                // When CheckValues returns false, no status form or worker is started.
                if( op.CheckValues())
                {
                    this.RunStatus();
                    // RunStatus runs first so the status form exists before the worker can report
                    // progress. The flag is passed through to Master.
                    this.worker.RunWorkerAsync( true );
                }
            }
            else
            {
                this.RunStatus();
                this.worker.RunWorkerAsync( false );
            }
        }

        private void Worker_DoWork( object sender, DoWorkEventArgs e )
        {
            // Runs on the worker thread. Closing stays blocked until Worker_RunWorkerCompleted
            // sets enableFormClose back to true.
            this.settings.DisableFunctions();
            enableFormClose = false;

            op.Master( (bool)e.Argument );
        }

        private void RunStatus()
        {
            // A status form is created only if none exists, and progress and status are reset only
            // then. A new polling thread is started on every call.
            if( this.statusForm == null )
            {
                this.progress = 0;
                this.status = string.Empty;
                this.statusForm = new StatusForm();
                this.statusForm.Show();
            }
            this.statusThread = new Thread( new ThreadStart( DisplayStatus ) );
            this.statusThread.Start();
        }

        internal void HideStatus()
        {
            if( this.statusForm != null )
            {
                // Hiding keeps the instance, so ShowStatus can make the same form visible again.
                this.statusForm.Hide();
            }
        }

        internal void ShowStatus()
        {
            if( this.statusForm != null && !this.statusForm.Visible )
            {
                this.statusForm.Visible = true;
            }
        }

        internal void UpdateStatus( int progress, string status )
        {
            if( this.statusForm != null )
            {
                // A value equal to or above the bar's Maximum is ignored. Example: with Maximum
                // 100, a report of 100 keeps the previous progress but still updates the text.
                // Nothing is stored when there is no status form.
                if( progress < statusForm.progressBar.Maximum )
                {
                    this.progress = progress;
                }
                this.status = status;
            }
        }

        private void DisplayStatus()
        {
            // WaitOne returns false on each 500 ms timeout, so the loop forwards the latest values
            // twice a second until the stop event is signalled.
            while( !stopEvent.WaitOne( 500, false ) )
            {
                this.statusForm.TriggerUpdate( progress, status );
            }
        }

        private void Worker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // Example: a failed port switch while in switch mode shows the rollback error and
            // exits the application; outside switch mode the same error is shown and the form
            // stays open.
            if( this.RemotingPortSwitchSuccess )
                RemotingPortSwitchMode = false;
            else if( this.RemotingPortSwitchMode )
                    DisplayMsgBox( Resources.MSG_ServiceRunPortRefused_RollbackErr, true );
            else
                DisplayMsgBox( Resources.MSG_ServiceRunPortRefused_RollbackErr, false );

            this.settings.AttendantServicePort = this.RemotingPortAttendant;

            // The functions disabled when the save started are turned back on, along with the
            // remoting-dependent ones.
            this.settings.EnableFunctions();
            this.settings.ToggleFunctionsForRemoting( true );
            enableFormClose = true;

            // The status thread is stopped before the status form is disposed, so it stops calling
            // TriggerUpdate before the form goes away.
            if( statusThread.IsAlive )
            {
                statusThread.Abort();
                statusThread.Join( 5000 );
                this.statusThread = null;
            }
            if( statusForm != null )
            {
                this.statusForm.Dispose();
                this.statusForm = null;
            }

            // Determine if OK button was clicked.
            if( okBtnFormClose == true )
            {
                // An OK save ends the application here, without reloading or rechecking.
                Application.Exit();
            }
            else
            {
                // Re-load the setting from the registry after save.
                if( this.settings.Load() )
                {
                    // A reload that returns true trims the tabs again and runs the port check in
                    // the background. A false result shows the load failure and exits. This is not
                    // the same meaning Load gives the same return value.
                    RemoveUIComponents();
                    this.workerRemotingPortsChk.RunWorkerAsync();
                }
                else
                {
                    this.DisplayMsgBox( Resources.MSG_FailedLoadSettings, true );
                }
            }
        }

        private void WorkerRemotingPortsChk_DoWork( object sender, DoWorkEventArgs e )
        {
            // A new checker is created on every run. Only a trace records the outcome here; the
            // per-port results are read by the completion handler.
            this.rpc = new RemotingPortsCheck();

            if( rpc.CheckState() )
                Trace.WriteLine( "Remoting Ports Check State complete successfully", CATEGORY );
            else
                Trace.WriteLine( "Warning: Remoting Ports Check State failed", CATEGORY );
        }

        private void WorkerRemotingPortsChk_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // The three port boxes are enabled and their labels given the service names before any
            // port state is evaluated.
            this.settings.InvokeEnableControl(this.txtBxPortBackend, true );
            this.settings.InvokeEnableControl(this.txtBxPortAttend, true );
            this.settings.InvokeEnableControl(this.txtBxPortAVUpdater, true );

            this.settings.InvokeUpdateLabel( this.lblPortBackend, rpc.ServiceNameBackend );
            this.settings.InvokeUpdateLabel( this.lblPortAttendant, rpc.ServiceNameAttendant );
            this.settings.InvokeUpdateLabel( this.lblPortAVUpdater, rpc.ServiceNameAVUpdater );

            // If the check did not complete, one general message is shown and the icons are left
            // unchanged.
            if( rpc.CheckStateCompleted )
            {
                // Backend Port
                switch( rpc.PortStateBackend )
                {
                    // Connected or free counts as healthy and shows green. Any other state shows
                    // red and is reported through ReportRemotingPortsFail.
                    case RemotingPortState.ServiceRunPortConn:
                    case RemotingPortState.ServiceRunPortFree:
                        this.settings.InvokeUpdatePicBox( this.picBoxBackend, Resources.Green );
                        break;
                    default:
                        this.settings.InvokeUpdatePicBox( this.picBoxBackend, Resources.Red );
                        ReportRemotingPortsFail( rpc.PortStateBackend, rpc.ServiceNameBackend, rpc.PortBackend );
                        break;
                }

                // Attendant Port
                switch( rpc.PortStateAttendant )
                {
                    case RemotingPortState.ServiceRunPortConn:
                    case RemotingPortState.ServiceRunPortFree:
                        this.settings.InvokeUpdatePicBox( this.picBoxAttendant, Resources.Green );
                        break;
                    default:
                        this.settings.InvokeUpdatePicBox( this.picBoxAttendant, Resources.Red );
                        ReportRemotingPortsFail( rpc.PortStateAttendant, rpc.ServiceNameAttendant, rpc.PortAttendant );
                        break;
                }

                // AVUpdater Port
                switch( rpc.PortStateAVUpdater )
                {
                    case RemotingPortState.ServiceRunPortConn:
                    case RemotingPortState.ServiceRunPortFree:
                        this.settings.InvokeUpdatePicBox( this.picBoxAVUpdater, Resources.Green );
                        break;
                    default:
                    	    this.settings.InvokeUpdatePicBox( this.picBoxAVUpdater, Resources.Red );
                        ReportRemotingPortsFail( rpc.PortStateAVUpdater, rpc.ServiceNameAVUpdater, rpc.PortAVUpdater );
                        break;
                }
                
            }
            else
            {
                DisplayMsgBox( Resources.MSG_RPort_Complete_Fail, false );
            }
        }

        /// <summary>
        /// Switches to the last tab, which holds the port settings. A state not matched below shows
        /// no message, so only the red icon marks it.
        /// </summary>
        private void ReportRemotingPortsFail( RemotingPortState state, string serviceName, int port )
        {
            // tabPageOther is added to the tab control last, so it stays last even after the Move
            // to Exchange tab is removed.
            this.tabcontrol.SelectTab( this.tabcontrol.TabCount - 1 );

            switch( state )
            {
                case RemotingPortState.ServiceFail:
                    DisplayMsgBox( string.Format( Resources.MSG_ServiceFail_Err, serviceName ), false );
                    break;
                case RemotingPortState.ServiceRunPortFail:
                    // The format arguments are the service name and then the port; the port-in-use
                    // messages below take them in the opposite order.
                    DisplayMsgBox( string.Format( Resources.MSG_ServiceRunPortFail_Err, serviceName, port ), false );
                    break;
                case RemotingPortState.ServiceRunPortInUse:
                    // In switch mode the load-time variant of the refusal message is used.
                    if( this.RemotingPortSwitchMode )
                        DisplayMsgBox( string.Format( Resources.MSG_ServiceRunPortRefused_LoadErr, port, serviceName ), false );
                    else
                        DisplayMsgBox( string.Format( Resources.MSG_ServiceRunPortRefused_Err, port, serviceName ), false );
                    break;
            }
        }


        #region Web Address Compare

        private void WorkerWebHostChk_DoWork( object sender, DoWorkEventArgs e )
        {
            // Only the host parts of the two addresses are compared, without regard to case. Two
            // addresses whose hosts differ only in letter case match, and their ports and paths
            // are not compared.
            Uri oldUri = new Uri( uiSettings.WebAddressLoad );
            Uri newUri = new Uri( uiSettings.WebAddressIISLoad );

            if( newUri.Host.Equals( oldUri.Host, StringComparison.InvariantCultureIgnoreCase ) )
            {
                Trace.WriteLine( "Hostnames do match!", CATEGORY );
                uiSettings.HostNameCheckFail = false;
            }
            else
            {
                uiSettings.HostNameCheckFail = true;
                Trace.WriteLine( "Warning: Hostnames do not match!", CATEGORY );
                Trace.WriteLine( string.Format( "Hostname from registry: {0}",oldUri.Host), CATEGORY );
                Trace.WriteLine( string.Format( "Hostname from IIS: {0}",newUri.Host), CATEGORY );
            }
            // The check is marked complete whichever way the comparison came out.
            uiSettings.HostNameCheckComplete = true;
        }

        private void WorkerWebHostChk_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // The remoting-dependent functions are turned back on whatever the result of the host
            // check.
            this.settings.ToggleFunctionsForRemoting(true);

            if( uiSettings.HostNameCheckFail )
            {
                // When the host names do not match, the UI update runs and a warning is shown, and
                // the port check is not started from here.
                this.settings.UIupdated(null,null);
                DisplayMsgBox( Resources.MSG_UIModeHostNameChange_Warn, false );
            }
            else
            {
                // When the host names match, the port check runs next, which completes the load
                // sequence.
                this.workerRemotingPortsChk.RunWorkerAsync();
            }
        }

        #endregion

    }
}
