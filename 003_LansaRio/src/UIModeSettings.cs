/*
 * Keeps two copies of the UI web settings: the loaded values and the current values.
 * ResolveSettings fills the loaded values from registry entries, from the UIMODE value read
 * through the configuration service, and from which web.config files exist under the product
 * folder. The current values are set from outside through the properties. SettingsChanged then
 * compares the current values with the loaded ones. ResolveSettings must run first, because it
 * stores the Helpers instance that the file checks and the configuration read use.
 */
using System;
using System.Linq;
using LansaRio.Properties;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using MEC.ConfigurationServices;

namespace LansaRio
{
  /// <summary>
  /// Class: UIModeSettings
  /// Description: Encapsulates all UI Mode settings associated with ESEC
  /// </summary>
  public class UIModeSettings
  {
    public UIModeSettings()
    {
 
    }

    /// <summary>
    /// UIMODE 1 selects local mode and 0 selects IIS mode; either one also needs web.config plus
    /// that mode's marker file. Example: UIMODE 0 with web.config and web.config.cassini present
    /// sets iisUIModeLoad true, localUIModeLoad false, and returns true. If web.config.cassini is
    /// missing, it returns false with iisUIModeLoad false.
    /// </summary>
    public bool ResolveSettings(Helpers hlp)
    {
      try
      {
        this.hlp = hlp;

        virtualDirLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, String.Empty, "VirtualDir");
        rssVirtualDirLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, String.Empty, "RssVirtualDir");
        webAddressLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, String.Empty, "WebAddress");
        rssWebAddressLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, String.Empty, "RssWebAddress");
        // Convert.ToInt32 throws on text that is not a number, which sends control to the catch
        // and makes the method return false after the string values have already been stored.
        webSiteNumLoad = Convert.ToInt32(hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, String.Empty, "WebSiteNum"));

        iisUIModeLoad = IsIISMode();
        localUIModeLoad = IsLocalMode();

        int uiModeSetting = UIModefromCS();
        bool webconfig = WebConfig();

        // -1 is the value UIModefromCS returns when the configuration service read fails.
        if (uiModeSetting == -1)
        {
          Trace.WriteLine(string.Format("Error: Could not read MailSecurity Configuration Services to get UI Mode"), CATEGORY);
          localUIModeLoad = false;
          iisUIModeLoad = false;
          return false;
        }

        if (uiModeSetting == 1)
        {
          if ((webconfig == false) || (localUIModeLoad == false))
          {
            Trace.WriteLine(string.Format("Error: Could not read UI Settings: web.config {0}", WebConfig()), CATEGORY);
            Trace.WriteLine(string.Format("Error: Could not read UI Settings: localUIModeLoad {0}", localUIModeLoad), CATEGORY);
            localUIModeLoad = false;
            return false;
          }
          localUIModeLoad = true;
          iisUIModeLoad = false;
        }
        else if (uiModeSetting == 0)
        {
          if ((webconfig == false) || (iisUIModeLoad == false))
          {
            Trace.WriteLine(string.Format("Error: Could not read UI Settings: web.config {0}", WebConfig()), CATEGORY);
            Trace.WriteLine(string.Format("Error: Could not read UI Settings: iisUIModeLoad {0}", iisUIModeLoad), CATEGORY);

            iisUIModeLoad = false;
            return false;
          }
          iisUIModeLoad = true;
          localUIModeLoad = false;
        }
        else
        {
          Trace.WriteLine("Error: Could not read UI Settings: Unspecified Error", CATEGORY);
          localUIModeLoad = false;
          iisUIModeLoad = false;
          return false;
        }

        Trace.WriteLine(string.Format("IIS Settings loaded: VirtualDir {0}", virtualDirLoad), CATEGORY);
        Trace.WriteLine(string.Format("IIS Settings loaded: RssVirtualDir  {0}", rssVirtualDirLoad), CATEGORY);
        Trace.WriteLine(string.Format("IIS Settings loaded: WebAddress  {0}", webAddressLoad), CATEGORY);
        Trace.WriteLine(string.Format("IIS Settings loaded: RssWebAddress  {0}", rssWebAddressLoad), CATEGORY);
        Trace.WriteLine(string.Format("IIS Settings loaded: WebSiteNum  {0}", webSiteNumLoad), CATEGORY);

        return true;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("Error: Exception whilst resolving IIS settings: {0}", ex.Message), CATEGORY);
        return false;
      }
    }

    /// <summary>
    /// The UI mode is compared first. The virtual directory, RSS directory and site number are only
    /// checked when the current mode is IIS, so those differences count for nothing in local mode.
    /// </summary>
    public bool SettingsChanged()
    {
      bool result = false;

      if (SettingsChangedUIMode()) { return true; }

      if (IISUIMode)
      {
          if (SettingsChangedVirtualDir()) { return true; }
          if (SettingsChangedRSSVirtualDir()) { return true; }
          if (webSiteNum != webSiteNumLoad) { return true; }
      }

      return result;
    }

    /// <summary>
    /// Compares the current and loaded web addresses without regard to case, so "Site" and "site"
    /// count as equal; a null assigned through either property makes ToLowerInvariant throw.
    /// </summary>
    public bool SettingsChangedVirtualDir()
    {
      //If the opening and current settings differ, return true
      if(!string.Equals(webAddress.ToLowerInvariant() , webAddressLoad.ToLowerInvariant()))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool SettingsChangedRSSVirtualDir()
    {
      //If the opening and current settings differ, return true
      if (!string.Equals(rssVirtualDir.ToLowerInvariant() ,rssVirtualDirLoad.ToLowerInvariant() ))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Only the local flag is compared, because a successful ResolveSettings always sets the two
    /// flags as opposites.
    /// </summary>
    public bool SettingsChangedUIMode()
    {
      //If the opening and current settings differ, return true
      if (localUIMode != localUIModeLoad)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Reads UIMODE from the general rule and converts it to an int; any exception, including a
    /// value that is not a number, yields -1. UnInit is only reached on success, while the rule is
    /// closed in every case where it was obtained.
    /// </summary>
    int UIModefromCS()
    {
      int uiModeSetting = -1;
      IRule GeneralRule = null;

      try
      {
        ConfigurationService configSrv = hlp.GetAntiMalwareConfigSrv();
        GeneralRule = configSrv.Read("Rule://general/<General>");

        uiModeSetting = Convert.ToInt32(GeneralRule.GetValue("UIMODE"));
        configSrv.UnInit();
        configSrv = null;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("Error: During UI Mode read from Configuration Services: {0}",ex.Message));
        uiModeSetting = -1;
      }
      finally
      {
          if (GeneralRule != null)
          {
              GeneralRule.Close();
          }
      }
      return uiModeSetting;
    }

    /// <summary>
    /// Local mode is reported when web.config.iis is present under WwwConf.
    /// </summary>
    bool IsLocalMode()
    {
      return File.Exists(Path.Combine(hlp.ProductFolder,
        @"WwwConf\web.config.iis"));
    }

    /// <summary>
    /// IIS mode is reported when web.config.cassini is present under WwwConf.
    /// </summary>
    bool IsIISMode()
    {
      return File.Exists(Path.Combine(hlp.ProductFolder,
        @"WwwConf\web.config.cassini"));
    }

    bool WebConfig()
    {
      return File.Exists(Path.Combine(hlp.ProductFolder,
        @"WwwConf\web.config"));
    }

    #region private

        const string CATEGORY = "Switchboard";
        private Helpers hlp;
        /// <summary>
        /// Fields without the Load suffix hold the values currently being edited; they start empty
        /// (or 0 and false) until set through the properties.
        /// </summary>
        string virtualDir = string.Empty;
        string rssVirtualDir = string.Empty;

        string webAddress = string.Empty;
        string webAddressRoot = string.Empty;
        string rssWebAddress = string.Empty;
        int webSiteNum;

        bool localUIMode;
        bool iisUIMode;

        /// <summary>
        /// Snapshot taken by ResolveSettings, against which SettingsChanged and its helpers compare
        /// the current values.
        /// </summary>
        string virtualDirLoad = string.Empty;
        string rssVirtualDirLoad = string.Empty;
        string webAddressLoad = string.Empty;
        string rssWebAddressLoad = string.Empty;
        string webAddressIISLoad = string.Empty;

        int webSiteNumLoad;

        bool localUIModeLoad;
        bool iisUIModeLoad;
    #endregion

    public string VirtualDir
    {
      get { return virtualDir; }
      set { virtualDir = value; }
    }

    public string RssVirtualDir
    {
      get { return rssVirtualDir; }
      set { rssVirtualDir = value; }
    }

    public string WebAddressRoot
    {
      get { return webAddressRoot; }
      set { webAddressRoot = value; }
    }
    
    public string WebAddress
    {
      get { return webAddress; }
      set { webAddress = value; }
    }

    public string RssWebAddress
    {
      get { return rssWebAddress; }
      set { rssWebAddress = value; }
    }

    public int WebSiteNum
    {
      get { return webSiteNum;; }
      set { webSiteNum = value; }
    }

    public bool LocalUIMode
    {
      get { return localUIMode; }
      set { localUIMode = value; }
    }

    public bool IISUIMode
    {
      get { return iisUIMode; }
      set { iisUIMode = value; }
    }
  #region open settings

    /// <summary>
    /// The Load properties expose the snapshot so that callers can seed the current values from it
    /// or overwrite it.
    /// </summary>
    public string VirtualDirLoad
    {
        get { return virtualDirLoad; }
        set { virtualDirLoad = value; }
    }

    public string RssVirtualDirLoad
    {
        get { return rssVirtualDirLoad; }
        set { rssVirtualDirLoad = value; }
    }

    public string WebAddressLoad
    {
        get { return webAddressLoad; }
        set { webAddressLoad = value; }
    }

    public string RssWebAddressLoad
    {
        get { return rssWebAddressLoad; }
        set { rssWebAddressLoad = value; }
    }

    public int WebSiteNumLoad
    {
        get { return webSiteNumLoad; }
        set { webSiteNumLoad = value; }
    }

    public bool LocalUIModeLoad
    {
        get { return localUIModeLoad; }
        set { localUIModeLoad = value; }
    }

    public bool IISUIModeLoad
    {
        get { return iisUIModeLoad; }
        set { iisUIModeLoad = value; }
    }

    public string WebAddressIISLoad
    {
        get { return webAddressIISLoad; }
        set { webAddressIISLoad = value; }
    }

    public bool HostNameCheckComplete { get; set; }
    public bool HostNameCheckFail { get; set; }
 }
  #endregion
}
