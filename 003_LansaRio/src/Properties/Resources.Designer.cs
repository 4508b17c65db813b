namespace LansaRio.Properties {
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resources {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources() {
		}
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LansaRio.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		internal static System.Drawing.Bitmap AccessControl {
			get {
				object obj = ResourceManager.GetObject("AccessControl", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Authentication {
			get {
				object obj = ResourceManager.GetObject("Authentication", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Icon Debug_Logging_32 {
			get {
				object obj = ResourceManager.GetObject("Debug_Logging_32", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		internal static string DL_StatusLoad {
			get {
				return ResourceManager.GetString("DL_StatusLoad", resourceCulture);
			}
		}

		internal static string DL_StatusLoad_Error {
			get {
				return ResourceManager.GetString("DL_StatusLoad_Error", resourceCulture);
			}
		}

		internal static System.Drawing.Icon Email_Filtering_32 {
			get {
				object obj = ResourceManager.GetObject("Email_Filtering_32", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		internal static System.Drawing.Bitmap Green {
			get {
				object obj = ResourceManager.GetObject("Green", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Group {
			get {
				object obj = ResourceManager.GetObject("Group", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Icon LansaRio {
			get {
				object obj = ResourceManager.GetObject("LansaRio", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		internal static System.Drawing.Bitmap MoveToExchange {
			get {
				object obj = ResourceManager.GetObject("MoveToExchange", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static string MSG_ACL_Reset {
			get {
				return ResourceManager.GetString("MSG_ACL_Reset", resourceCulture);
			}
		}

		internal static string MSG_ACLRoles_Wrn {
			get {
				return ResourceManager.GetString("MSG_ACLRoles_Wrn", resourceCulture);
			}
		}

		internal static string MSG_ACLUsers_Wrn {
			get {
				return ResourceManager.GetString("MSG_ACLUsers_Wrn", resourceCulture);
			}
		}

		internal static string MSG_AppExit {
			get {
				return ResourceManager.GetString("MSG_AppExit", resourceCulture);
			}
		}

		internal static string MSG_CannotStartSvc {
			get {
				return ResourceManager.GetString("MSG_CannotStartSvc", resourceCulture);
			}
		}

		internal static string MSG_CannotStopSvc {
			get {
				return ResourceManager.GetString("MSG_CannotStopSvc", resourceCulture);
			}
		}

		internal static string MSG_Caption_LansaRio {
			get {
				return ResourceManager.GetString("MSG_Caption_LansaRio", resourceCulture);
			}
		}

		internal static string MSG_CaptionError {
			get {
				return ResourceManager.GetString("MSG_CaptionError", resourceCulture);
			}
		}

		internal static string MSG_ClearLogs_Error {
			get {
				return ResourceManager.GetString("MSG_ClearLogs_Error", resourceCulture);
			}
		}

		internal static string MSG_Continue {
			get {
				return ResourceManager.GetString("MSG_Continue", resourceCulture);
			}
		}

		internal static string MSG_DisableDebug_Error {
			get {
				return ResourceManager.GetString("MSG_DisableDebug_Error", resourceCulture);
			}
		}

		internal static string MSG_DisableFailedMailsNotify {
			get {
				return ResourceManager.GetString("MSG_DisableFailedMailsNotify", resourceCulture);
			}
		}

		internal static string MSG_DisableME_Error {
			get {
				return ResourceManager.GetString("MSG_DisableME_Error", resourceCulture);
			}
		}

		internal static string MSG_DisableMSEC_Error {
			get {
				return ResourceManager.GetString("MSG_DisableMSEC_Error", resourceCulture);
			}
		}

		internal static string MSG_E2K7Wizard_Load_Err {
			get {
				return ResourceManager.GetString("MSG_E2K7Wizard_Load_Err", resourceCulture);
			}
		}

		internal static string MSG_EnableDebug_Error {
			get {
				return ResourceManager.GetString("MSG_EnableDebug_Error", resourceCulture);
			}
		}

		internal static string MSG_EnableFailedMailsNotify {
			get {
				return ResourceManager.GetString("MSG_EnableFailedMailsNotify", resourceCulture);
			}
		}

		internal static string MSG_EnableME_Error {
			get {
				return ResourceManager.GetString("MSG_EnableME_Error", resourceCulture);
			}
		}

		internal static string MSG_EnableMSEC_Error {
			get {
				return ResourceManager.GetString("MSG_EnableMSEC_Error", resourceCulture);
			}
		}

		internal static string MSG_FailedLoadSettings {
			get {
				return ResourceManager.GetString("MSG_FailedLoadSettings", resourceCulture);
			}
		}

		internal static string MSG_InitFailed {
			get {
				return ResourceManager.GetString("MSG_InitFailed", resourceCulture);
			}
		}

		internal static string MSG_InternalError {
			get {
				return ResourceManager.GetString("MSG_InternalError", resourceCulture);
			}
		}

		internal static string MSG_KeepCopy_Error {
			get {
				return ResourceManager.GetString("MSG_KeepCopy_Error", resourceCulture);
			}
		}

		internal static string MSG_NoKeepCopy_Error {
			get {
				return ResourceManager.GetString("MSG_NoKeepCopy_Error", resourceCulture);
			}
		}

		internal static string MSG_ProcessRunOtherSession {
			get {
				return ResourceManager.GetString("MSG_ProcessRunOtherSession", resourceCulture);
			}
		}

		internal static string MSG_PublicUrl_Wrn {
			get {
				return ResourceManager.GetString("MSG_PublicUrl_Wrn", resourceCulture);
			}
		}

		internal static string MSG_QuarStoreLoc_Drive_Err {
			get {
				return ResourceManager.GetString("MSG_QuarStoreLoc_Drive_Err", resourceCulture);
			}
		}

		internal static string MSG_QuarStoreLoc_Path_Err {
			get {
				return ResourceManager.GetString("MSG_QuarStoreLoc_Path_Err", resourceCulture);
			}
		}

		internal static string MSG_QuarStoreLocFolder_Path_Err {
			get {
				return ResourceManager.GetString("MSG_QuarStoreLocFolder_Path_Err", resourceCulture);
			}
		}

		internal static string MSG_QuarStorePublicUrl_Err {
			get {
				return ResourceManager.GetString("MSG_QuarStorePublicUrl_Err", resourceCulture);
			}
		}

		internal static string MSG_QuarStoreSize_Err {
			get {
				return ResourceManager.GetString("MSG_QuarStoreSize_Err", resourceCulture);
			}
		}

		internal static string MSG_RestartSvc {
			get {
				return ResourceManager.GetString("MSG_RestartSvc", resourceCulture);
			}
		}

		internal static string MSG_RestartSvc_E2K3_Wrn {
			get {
				return ResourceManager.GetString("MSG_RestartSvc_E2K3_Wrn", resourceCulture);
			}
		}

		internal static string MSG_RestartSvc_E2K7_Wrn {
			get {
				return ResourceManager.GetString("MSG_RestartSvc_E2K7_Wrn", resourceCulture);
			}
		}

		internal static string MSG_RPort_Avail_Err {
			get {
				return ResourceManager.GetString("MSG_RPort_Avail_Err", resourceCulture);
			}
		}

		internal static string MSG_RPort_Complete_Fail {
			get {
				return ResourceManager.GetString("MSG_RPort_Complete_Fail", resourceCulture);
			}
		}

		internal static string MSG_RPort_Duplicate_Err {
			get {
				return ResourceManager.GetString("MSG_RPort_Duplicate_Err", resourceCulture);
			}
		}

		internal static string MSG_RPort_Range_Err {
			get {
				return ResourceManager.GetString("MSG_RPort_Range_Err", resourceCulture);
			}
		}

		internal static string MSG_RPortSrv_Restart_Err {
			get {
				return ResourceManager.GetString("MSG_RPortSrv_Restart_Err", resourceCulture);
			}
		}

		internal static string MSG_ServiceFail_Err {
			get {
				return ResourceManager.GetString("MSG_ServiceFail_Err", resourceCulture);
			}
		}

		internal static string MSG_ServiceRestart {
			get {
				return ResourceManager.GetString("MSG_ServiceRestart", resourceCulture);
			}
		}

		internal static string MSG_ServiceRunPortFail_Err {
			get {
				return ResourceManager.GetString("MSG_ServiceRunPortFail_Err", resourceCulture);
			}
		}

		internal static string MSG_ServiceRunPortRefused_Err {
			get {
				return ResourceManager.GetString("MSG_ServiceRunPortRefused_Err", resourceCulture);
			}
		}

		internal static string MSG_ServiceRunPortRefused_LoadErr {
			get {
				return ResourceManager.GetString("MSG_ServiceRunPortRefused_LoadErr", resourceCulture);
			}
		}

		internal static string MSG_ServiceRunPortRefused_RollbackErr {
			get {
				return ResourceManager.GetString("MSG_ServiceRunPortRefused_RollbackErr", resourceCulture);
			}
		}

		internal static string MSG_UIModeHostNameChange_Warn {
			get {
				return ResourceManager.GetString("MSG_UIModeHostNameChange_Warn", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_AddrFormat_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_AddrFormat_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_InvalidChars_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_InvalidChars_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_RssAddrFormat_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_RssAddrFormat_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_VDExists_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_VDExists_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeIIS_VDSame_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeIIS_VDSame_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeLocal_Err {
			get {
				return ResourceManager.GetString("MSG_UIModeLocal_Err", resourceCulture);
			}
		}

		internal static string MSG_UIModeLocal_Warn {
			get {
				return ResourceManager.GetString("MSG_UIModeLocal_Warn", resourceCulture);
			}
		}

		internal static System.Drawing.Bitmap Other {
			get {
				object obj = ResourceManager.GetObject("Other", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Quarantine {
			get {
				object obj = ResourceManager.GetObject("Quarantine", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap QuarantineUpgrade {
			get {
				object obj = ResourceManager.GetObject("QuarantineUpgrade", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Red {
			get {
				object obj = ResourceManager.GetObject("Red", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static string RES_AliasCol {
			get {
				return ResourceManager.GetString("RES_AliasCol", resourceCulture);
			}
		}

		internal static string RES_ChangesApplied {
			get {
				return ResourceManager.GetString("RES_ChangesApplied", resourceCulture);
			}
		}

		internal static string RES_CheckingPorts {
			get {
				return ResourceManager.GetString("RES_CheckingPorts", resourceCulture);
			}
		}

		internal static string RES_ClearLogs {
			get {
				return ResourceManager.GetString("RES_ClearLogs", resourceCulture);
			}
		}

		internal static string RES_DisableDebug {
			get {
				return ResourceManager.GetString("RES_DisableDebug", resourceCulture);
			}
		}

		internal static string RES_DisableME {
			get {
				return ResourceManager.GetString("RES_DisableME", resourceCulture);
			}
		}

		internal static string RES_DisableMSEC {
			get {
				return ResourceManager.GetString("RES_DisableMSEC", resourceCulture);
			}
		}

		internal static string RES_DisplayNameCol {
			get {
				return ResourceManager.GetString("RES_DisplayNameCol", resourceCulture);
			}
		}

		internal static string RES_EmailCol {
			get {
				return ResourceManager.GetString("RES_EmailCol", resourceCulture);
			}
		}

		internal static string RES_EnableDebug {
			get {
				return ResourceManager.GetString("RES_EnableDebug", resourceCulture);
			}
		}

		internal static string RES_EnableME {
			get {
				return ResourceManager.GetString("RES_EnableME", resourceCulture);
			}
		}

		internal static string RES_EnableMSEC {
			get {
				return ResourceManager.GetString("RES_EnableMSEC", resourceCulture);
			}
		}

		internal static string RES_EnableUiModeIIS {
			get {
				return ResourceManager.GetString("RES_EnableUiModeIIS", resourceCulture);
			}
		}

		internal static string RES_EnableUiModeLocal {
			get {
				return ResourceManager.GetString("RES_EnableUiModeLocal", resourceCulture);
			}
		}

		internal static string RES_FullAccessCol {
			get {
				return ResourceManager.GetString("RES_FullAccessCol", resourceCulture);
			}
		}

		internal static string RES_Gigabytes {
			get {
				return ResourceManager.GetString("RES_Gigabytes", resourceCulture);
			}
		}

		internal static string RES_KeepCopy {
			get {
				return ResourceManager.GetString("RES_KeepCopy", resourceCulture);
			}
		}

		internal static string RES_LoadUsers_Err {
			get {
				return ResourceManager.GetString("RES_LoadUsers_Err", resourceCulture);
			}
		}

		internal static string RES_Megabytes {
			get {
				return ResourceManager.GetString("RES_Megabytes", resourceCulture);
			}
		}

		internal static string RES_NoAlias {
			get {
				return ResourceManager.GetString("RES_NoAlias", resourceCulture);
			}
		}

		internal static string RES_NoKeepCopy {
			get {
				return ResourceManager.GetString("RES_NoKeepCopy", resourceCulture);
			}
		}

		internal static string RES_NotAllChangesApplied {
			get {
				return ResourceManager.GetString("RES_NotAllChangesApplied", resourceCulture);
			}
		}

		internal static string RES_QuarAccessCol {
			get {
				return ResourceManager.GetString("RES_QuarAccessCol", resourceCulture);
			}
		}

		internal static string RES_QuarPubicUrl_Config {
			get {
				return ResourceManager.GetString("RES_QuarPubicUrl_Config", resourceCulture);
			}
		}

		internal static string RES_QuarStoreCreate {
			get {
				return ResourceManager.GetString("RES_QuarStoreCreate", resourceCulture);
			}
		}

		internal static string RES_QuarStoreDelete {
			get {
				return ResourceManager.GetString("RES_QuarStoreDelete", resourceCulture);
			}
		}

		internal static string RES_Recover {
			get {
				return ResourceManager.GetString("RES_Recover", resourceCulture);
			}
		}

		internal static string RES_ReportingAccessCol {
			get {
				return ResourceManager.GetString("RES_ReportingAccessCol", resourceCulture);
			}
		}

		internal static string RES_RPort_Retrieved_Err {
			get {
				return ResourceManager.GetString("RES_RPort_Retrieved_Err", resourceCulture);
			}
		}

		internal static string RES_RPortSwitch {
			get {
				return ResourceManager.GetString("RES_RPortSwitch", resourceCulture);
			}
		}

		internal static string RES_RssAccessCol {
			get {
				return ResourceManager.GetString("RES_RssAccessCol", resourceCulture);
			}
		}

		internal static string RES_SaveUsers_Err {
			get {
				return ResourceManager.GetString("RES_SaveUsers_Err", resourceCulture);
			}
		}

		internal static string RES_Settings {
			get {
				return ResourceManager.GetString("RES_Settings", resourceCulture);
			}
		}

		internal static string RES_StartSvc {
			get {
				return ResourceManager.GetString("RES_StartSvc", resourceCulture);
			}
		}

		internal static string RES_StopSvc {
			get {
				return ResourceManager.GetString("RES_StopSvc", resourceCulture);
			}
		}

		internal static string RES_UIMode_Config {
			get {
				return ResourceManager.GetString("RES_UIMode_Config", resourceCulture);
			}
		}

		internal static string RES_WaitingPorts {
			get {
				return ResourceManager.GetString("RES_WaitingPorts", resourceCulture);
			}
		}

		internal static System.Drawing.Bitmap Tracing {
			get {
				object obj = ResourceManager.GetObject("Tracing", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Troubleshooting {
			get {
				object obj = ResourceManager.GetObject("Troubleshooting", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap UIMode {
			get {
				object obj = ResourceManager.GetObject("UIMode", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap User {
			get {
				object obj = ResourceManager.GetObject("User", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Icon Warning {
			get {
				object obj = ResourceManager.GetObject("Warning", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		internal static System.Drawing.Bitmap WarningSmall {
			get {
				object obj = ResourceManager.GetObject("WarningSmall", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
	}
}
