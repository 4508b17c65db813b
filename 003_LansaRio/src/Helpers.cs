using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Configuration;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Forms;
using MEC.Sid;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using System.Runtime.Remoting;

namespace LansaRio
{
    public class Helpers
    {
        private const string CATEGORY = "Switchboard";

        private const string REGKEY_INIFILE = "registrykey.ini";

        #region DLL Imports
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        #endregion

        #region Constants
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        #endregion
        private string regKeyIni = string.Empty; //eg: Software\LANDETRO\MailSecurityForExchange\9.0
        private string productFolder = string.Empty; //eg: C:\Program Files\LANDETRO\MailSecurity
        private string debugFolder = string.Empty; //eg: C:\Program Files\LANDETRO\MailSecurity\logs
        private string antiSpamkeyIni = string.Empty; //eg: Software\LANDETRO\MailSecurityForExchange\9.0\Antispam
        private string emailSecurityKeyIni = string.Empty; // eg: Software\LANDETRO\MailSecurityForExchange\9.0\EmailSecurity
        private string productFolderAS = string.Empty; //eg: C:\Program Files\LANDETRO\MailSecurity\Antispam\
        private string productFolderESEC = string.Empty; //eg: C:\Program Files\LANDETRO\MailSecurity\EmailSecurity\
        private string productNameESEC = "EmailSecurity";
        private string productNameAS = "Antispam";
        private string productFolderBackend = String.Empty;
        private string productNameBackend = "Backend";
        private string productFolderAttendant = String.Empty;
        private string productNameAttendant = "Attendant";
        private bool m_bSetProcessExitCode = false;
        /// <summary>
        /// A string literal used as the lock is interned and shared with any other code locking on
        /// the same literal.
        /// </summary>
        private static object objLock = "LansaRioLock";
        
        private int m_iMSExchangeInstalled = -1;
        private MSExchangeInstalled exchangeInstalled = MSExchangeInstalled.Error;
        private bool isWindows2008 = false;

        private ConfigurationService antiMalwareConfigSrv;
        private SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv;

        private int msecConfigServicePort = -1;
        private int attendantServicePort = -1;        

        #region Constructor/Destructor
        public Helpers()
        {
            Trace.WriteLine("Reading ResistyKeyIni...", CATEGORY);
            ReadRegistryKeyIni();
        }
        #endregion


        #region family methods
        /// <summary>
        /// Gets a registry entry
        /// </summary>
        /// <param name="rKey">The registry key. The 32-bit view is read first; if the key is not found there, the 64-bit view is used.</param>
        /// <param name="rSubKey">The Sub Registry key</param>
        /// <param name="rValueName">The registry value name</param>
        /// <returns>Returns a single registry entry</returns>
        internal string GetRegistryEntry(string rKey, string rSubKey, string rValueName)
        {
            string value = string.Empty;
            try
            {
                // The 32-bit view is tried first, and the 64-bit view is used only when the key is
                // missing there, not when just the value is missing.
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (!string.IsNullOrEmpty(rSubKey))
                        rKey = string.Format(@"{0}\{1}", rKey, rSubKey);
                    using (RegistryKey regKey = localKey.OpenSubKey(rKey))
                    {
                        if (regKey == null)
                        {
                            Trace.WriteLine("Warning: Registry key on the 32 Bit Hive NOT found", CATEGORY);
                            using (RegistryKey localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                                using (RegistryKey regKey64 = localKey64.OpenSubKey(rKey))
                                {
                                    if (regKey64 == null)
                                        Trace.WriteLine(string.Format("Error: Registry key NOT found: {0}", rKey), CATEGORY);
                                    else
                                        value = Convert.ToString(regKey64.GetValue(rValueName));
                                }
                        }
                        else
                            value = Convert.ToString(regKey.GetValue(rValueName));
                    }
                }
                Trace.WriteLine(string.Format("Reading regkey: {0}[{1}]={2}", rKey, rValueName, value), CATEGORY);
                return value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Get Registry Entry failed: {0}", ex.Message), CATEGORY);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes a registry entry (creates if it does not exists)
        /// </summary>
        /// <param name="rKey">The registry key</param>
        /// <param name="rSubKey">The registry sub key</param>
        /// <param name="rValueName">The registry value name</param>
        /// <param name="rValue">The value to write</param>
        /// <param name="rValueKind">The registry data type</param>
        /// <returns></returns>
        internal bool WriteRegistryEntry(string rKey, string rSubKey, string rValueName, object rValue, RegistryValueKind rValueKind)
        {
            try
            {
                // Writes always go to the 32-bit view, while reads may fall back to the 64-bit
                // view, so a value read from there is written back to a different place.
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (!string.IsNullOrEmpty(rSubKey))
                    {
                        rKey = string.Format(@"{0}\{1}", rKey, rSubKey);
                    }
                    using (RegistryKey regKey = localKey.CreateSubKey(rKey))
                    {
                        regKey.SetValue(rValueName, rValue, rValueKind);
                    }
                }
                Trace.WriteLine(string.Format("Writing regkey: {0}[{1}]={2}", rKey, rValueName, rValue), CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Manages the registry settings for the MSEC VSAPI interface for virus scanning.
        /// This function will add, configure or remove the prescribed keys from the registry to match
        /// the VSAPI scanning requirements.
        /// </summary>
        /// <param name="enabled">If true will add or configure the VSAPI settings to the registry;
        /// if false will remove the settings, effectively disabling the VSAPI interface.</param>
        /// <returns>true if successful, false if unsuccessful.</returns>
        internal bool WriteVSAPIRegistryEntry(bool enabled)
        {
            try
            {
                // ALways ensure to 'clean' the registry from the old VirusScan keys
                // This prevents duplicate registetration issues when the MES configuration
                // has changed over time.
                try
                {
                    // DeleteSubKey throws when the key is absent or has subkeys; both cases are
                    // swallowed here so a missing key never stops the re-registration below.
                    Registry.LocalMachine.DeleteSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS\\VirusScan");
                }
                catch
                {
                    // The key doesn't exist, fine and continue.
                }

                // When disabled, nothing is written after the delete, so the scanning hook stays
                // unregistered and the method still returns true.
                if(enabled)
                {
                    string vespaDLLFileName = "vespa.dll";
                    Platform platform = this.GetPlatform();
                    // IA64 also maps to X64 in GetPlatform, so it gets the x64 library as well.
                    if (platform == Platform.X64)
                    {
                        vespaDLLFileName = "vespa_x64.dll";
                    }

                    string driverFileName = Path.Combine(ProductFolderESEC, vespaDLLFileName);

                    // Because the key was just deleted above, this normally returns null and the
                    // create branch runs; the existing-key path is reached only when the delete
                    // failed.
                    RegistryKey Key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS\\VirusScan", true);
                    if (Key == null)
                    {
                        // The Virus scan key doesn't exist, let's add,

                        using (RegistryKey storeKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS", true))
                        {
                            Key = storeKey.CreateSubKey("VirusScan");
                        }
                        Key.SetValue("EnableScanDeletion", 1);
                        Key.SetValue("ScanningThreads", 3);
                        // The value name carries a trailing space, so it is stored as a distinct
                        // name from one written without it.
                        Key.SetValue("ScanRtf ", 1);
                        Key.SetValue("ScanTimeout", 180);
                    }


                    // Write the configuration for VSAPI,
                    Key.SetValue("Library", driverFileName);
                    Key.SetValue("Enabled", Convert.ToInt32(true));
                    Key.SetValue("BackgroundScanning", Convert.ToInt32(false));
                    Key.SetValue("ProactiveScanning", Convert.ToInt32(true));
                    Key.SetValue("", "LANDETRO AV scanner for Microsoft Exchange Information Store");

                    // Setting ReloadNow makes the store pick up the new Library and flags; it is
                    // written last so the reload sees every value set above it.
                    Key.SetValue("ReloadNow", 1);
                    Key.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Writes a value to Product configuration file
        /// </summary>
        /// <param name="sKey">The key to be written</param>
        /// <param name="sNewValue">The value to be written as a string</param>
        /// <returns>True if successful</returns>
        internal bool WriteToProductConfigFile(string sKey, string sNewValue)
        {
            try
            {
                string filePath = Path.Combine(ProductFolder, @"Data\product.config");
                Trace.WriteLine(string.Format("Product.config: {0}", filePath), CATEGORY);
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.Load(filePath);
                // The document element itself must be appSettings, because this is a relative path
                // from the document node.
                XmlNode xn = xd.SelectSingleNode("appSettings");
                // The key is put into the XPath unescaped, so a key containing a quote breaks the
                // query.
                XmlNode xnOldNode = xd.SelectSingleNode(string.Format("appSettings/add[@key='{0}']", sKey));
                XmlNode xnReplaceWith = xd.CreateNode(XmlNodeType.Element, "add", "");
                XmlAttribute xaKey = xd.CreateAttribute("key");
                xaKey.Value = sKey;
                XmlAttribute xaNewValue = xd.CreateAttribute("value");
                xaNewValue.Value = sNewValue;
                xnReplaceWith.Attributes.Append(xaKey);
                xnReplaceWith.Attributes.Append(xaNewValue);
                // ReplaceChild needs an existing node; when the key is absent the call throws, so
                // this method can only change keys that already exist.
                xn.ReplaceChild(xnReplaceWith, xnOldNode);
                xd.Save(filePath);
                Trace.WriteLine(string.Format("Written <add key={0} value={1}> to product.config", sKey, sNewValue), CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Deletes all debug logs
        /// </summary>
        /// <returns></returns>
        internal bool DeleteDebugLogs()
        {
            List<string> logFiles;
            try
            {
                Trace.WriteLine("Deleting debug logs...", CATEGORY);
                logFiles = new List<string>();
                // A folder that is missing, or whose registry value is, gives no files, so the
                // other folders are still emptied.
                logFiles.AddRange(GetLogFiles(this.DebugFolder));
                logFiles.AddRange(GetLogFiles(this.DebugMEFolder));
                logFiles.AddRange(GetLogFiles(this.DebugMSECFolder));
                logFiles.AddRange(GetLogFiles(this.DebugWwwConfFolder));
                logFiles.AddRange(GetLogFiles(this.DebugActionsFolder));
                logFiles.AddRange(GetLogFiles(this.DebugAttendantFolder));
                logFiles.AddRange(GetLogFiles(this.DebugBackendFolder));

                foreach (string log in logFiles)
                {
                    try
                    {
                        // Only top-level files are listed; sub folders and their contents are
                        // kept. A file that fails to delete is traced and the rest carry on.
                        File.Delete(log);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error: {0} : {1}", ex.Message, log), CATEGORY);
                    }
                }
                Trace.WriteLine("Debug logs deleted successfully", CATEGORY);

                return true;
            }

            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// The files of a debug log folder, or none when the folder or its registry value is
        /// missing.
        /// </summary>
        private string[] GetLogFiles(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                Trace.WriteLine(string.Format("Warning: Debug log folder not found: {0}", folder), CATEGORY);
                return new string[0];
            }
            return Directory.GetFiles(folder);
        }

        /// <summary>
        /// Checks whether SMTP binding exist
        /// </summary>
        /// <param name="filePath">the SMTPEventsFile.dat file path read from <ProductName>\SwitchBoard\registrykey.ini</param>
        /// <returns>returns true if SMTP binding exist else return false upon creation error.</returns>
        internal bool CheckSMTPBinding(string filePath)
        {
            IniFile iniFile = new IniFile(filePath);
            string[] saSectionNames = iniFile.GetSectionNames();
            string bindingGUID = string.Empty;
            string eventGUID = string.Empty;
            string bindingPath = string.Empty;

            // A file with no sections counts as having all bindings present and returns true.
            if (saSectionNames.Length > 0)
            {
                //during creation of SMTP Bindings in the Bindings and EventTypes of SmtpSvc it registered multiple bindings due to repeated creation of binds whilst an entry already exists
                //this function loops through the .dat file and detects whether the Eventype GUID and Binding GUID have been already registered and if so it returns error
                //thus before creation we check if we have already any bindings registered as this indicates a failure signal. If we return false we delete the smtpeventsfile.dat and 
                //return error so that we can continue creating normal bindings
                for (int i = 0; i < saSectionNames.Length; i++)
                {
                    bindingGUID = iniFile.Read(saSectionNames[i], "BindingGUID");
                    eventGUID = iniFile.Read(saSectionNames[i], "EventGUID");
                    bindingPath = string.Format("IIS://localhost/SmtpSvc/1/EventManager/EventTypes/{0}/bindings/{1}", eventGUID, bindingGUID);
                    Trace.WriteLine(string.Format("Checking SMTP Binding: {0}", bindingPath), CATEGORY);
                    try
                    {
                        using (DirectoryEntry de = new DirectoryEntry(bindingPath))
                        {
                            // The first binding whose entry name differs, or that cannot be bound,
                            // ends the check with false; true needs every listed binding to exist.
                            if (de.Name.CompareTo(bindingGUID) != 0)
                            {
                                return false;
                            }
                            else
                                Trace.WriteLine("SMTP Binding Exists", CATEGORY);
                        }
                    }

                    catch //no such binding
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the Microsoft Windows Platform architecture
        /// </summary>
        /// <returns></returns>
        internal Platform GetPlatform()
        {
            SYSTEM_INFO sysInfo = new SYSTEM_INFO();

            // Major version 6 or higher is reported as Windows 2008, so every later Windows
            // release also sets this flag.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    isWindows2008 = true;
                }
            }

            // GetNativeSystemInfo exists from version 5.1 on and reports the real architecture to
            // a 32-bit process under WOW64; older systems fall back to GetSystemInfo.
            if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
            {
                GetNativeSystemInfo(ref sysInfo);
            }
            else
            {
                GetSystemInfo(ref sysInfo);
            }
            switch (sysInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                case PROCESSOR_ARCHITECTURE_IA64:
                    return Platform.X64;

                case PROCESSOR_ARCHITECTURE_INTEL: //32bit
                    return Platform.X86;

                default:
                    return Platform.Unknown;
            }
        }

        /// <summary>
        /// determines Exchange server type
        /// </summary>
        /// <param name="iModExch">iModExch value</param>
        /// <returns>server type as defined in <see cref="MSExchangeInstalled"></see></returns>
        private MSExchangeInstalled GetServerType(int iModExch)
        {

            MSExchangeInstalled ret;

            // MSExchange is backwards compatible, thus Exchange 2010 and above would be considered Exchange 2007 unless we keep them separate
            // in the following case switches.
            switch (iModExch)
            {
                case -1:
                    ret = MSExchangeInstalled.Error;
                    break;

                case 0:                    
                    ret = MSExchangeInstalled.IIS;
                    break;

                case 1:
                    ret = MSExchangeInstalled.Exchange2000;
                    break;

                case 2:
                    ret = MSExchangeInstalled.Exchange2003;
                    break;

                case 3:
                    ret = MSExchangeInstalled.Exchange2007;
                    break;
                
                case 4:
                    ret = MSExchangeInstalled.Exchange2010;
                    break;


                case 5:
                    ret = MSExchangeInstalled.Exchange2013;
                    break;

                default:
                    // Unknown values above 5 are treated as Exchange 2010, and values below -1 as
                    // IIS; a warning is traced for both.
                    if (iModExch > 2) // if value is above the known versions, we just default it to Exchange 2010 as backwards compatibility.
                        ret = MSExchangeInstalled.Exchange2010;
                    else
                        ret = MSExchangeInstalled.IIS;
                    Trace.WriteLine(string.Format("Warning: modexch was defaulted {0} [{1}]", iModExch, ret), CATEGORY);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Set the Exchange installed on machine
        /// </summary>
        /// <returns>server type as defined in <see cref="MSExchangeInstalled"></see></returns>
        internal MSExchangeInstalled SetExchangeInstalled()
        {          
            // MODEXCH is read once and cached; -1 doubles as "not read yet" and "read failed", so
            // a failed read is retried on the next call.
            if (m_iMSExchangeInstalled == -1)
            {
                IRule rule = null;
                try
                {
                    ConfigurationService attendantService = GetAntiMalwareConfigSrv();

                    // The field is read here rather than the local, which is the same object
                    // because GetAntiMalwareConfigSrv stored it in the field.
                    rule = antiMalwareConfigSrv.Read("Rule://exchenv/exchenv");

                    m_iMSExchangeInstalled = Convert.ToInt32(rule.GetValue("MODEXCH"));

                    // UnInit runs only after a successful read; on an exception the connection is
                    // left open.
                    attendantService.UnInit(); //close connection    
                    attendantService = null;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                    m_iMSExchangeInstalled = -1;
                }
                finally
                {
                    if (rule != null)
                        rule.Close();
                }
            }

            // The mapping is redone on each call, so a value assigned through the
            // ExchangeInstalled setter is overwritten here.
            exchangeInstalled = GetServerType(m_iMSExchangeInstalled);
            Trace.WriteLine(string.Format("modexch: {0} [{1}]", m_iMSExchangeInstalled, exchangeInstalled), CATEGORY);
            return exchangeInstalled;
        }

        /// <summary>
        /// Executes a windows process with hidden windows
        /// </summary>
        /// <param name="fileName">name of process</param>
        /// <param name="arguments">process arguments</param>
        /// <param name="workingDirectory">Optional working directory</param>
        /// <returns>Returns false if any error occurs else return true if successful</returns>
        internal bool CreateProcess(string fileName, string arguments, string workingDirectory)
        {
            string args = string.Empty;
            Process process = null;
            try
            {
                // The flag is shared through a static lock but stored per instance; it is reset
                // before Start so an earlier exit cannot end this wait at once.
                this.SetProcessExitCode = false;
                process = new Process();
                process.StartInfo.FileName = fileName;                
                args = Environment.ExpandEnvironmentVariables(arguments);
                process.StartInfo.Arguments = args;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // With shell execute on, fileName may also be a document or URL; output cannot be
                // redirected.
                process.StartInfo.UseShellExecute = true;
                
                // Only an empty string is skipped; a null working directory is still assigned.
                if (workingDirectory != string.Empty)
                {
                    process.StartInfo.WorkingDirectory = workingDirectory;
                }

                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(Process_Exited);
                process.Start();

                // The Exited handler sets the flag on another thread; DoEvents keeps the UI
                // responsive while waiting, and there is no timeout, so a process that never exits
                // blocks here.
                while (!this.SetProcessExitCode)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }

                string exitMsg = "Process <{0} {1}> exited with ExitCode [{2}]";
                // Only negative exit codes count as failure; positive codes are reported as
                // success.
                if (process.ExitCode < 0)
                    exitMsg = "Error: " + exitMsg;

                Trace.WriteLine(
                    string.Format(exitMsg,
                    process.StartInfo.FileName,
                    process.StartInfo.Arguments,
                    process.ExitCode),
                CATEGORY);

                if (process.ExitCode < 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: {0} <{1} {2}>", ex.Message, fileName, args), CATEGORY);
                return false;
            }
            finally
            {
                if (process != null)
                    process.Close();
            }
        }

        /// <summary>
        /// Reads the regkey ini
        /// </summary>
        /// <returns>Returns true if successful else return false upon reading errors</returns>
        private bool ReadRegistryKeyIni()
        {
            bool ret = true;
            // The ini is checked relative to the current directory and then opened by a full path
            // built from it, so the process must start from the folder holding registrykey.ini.
            if (File.Exists(REGKEY_INIFILE))
            {
                IniFile iniReg = new IniFile(Path.Combine(Environment.CurrentDirectory, REGKEY_INIFILE));
                string section = "registrykey";
                string useKey = iniReg.Read(section, "usekey");
                string antispamKey = iniReg.Read(section, "antispamkey");
                string emailSecurityKey = iniReg.Read(section, "emailsecuritykey");
                    
                if (string.IsNullOrEmpty(useKey))
                {
                    ret = false;
                    Trace.WriteLine("ERROR: Reading useKey registry from registry.ini failed", CATEGORY);
                }
                else
                {
                    using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (RegistryKey regKey = localKey.OpenSubKey(useKey))
                    {
                        // A missing key is only traced; regKeyIni and productFolder are still set
                        // from useKey below.
                        if (regKey == null)
                        {
                            Trace.WriteLine("ERROR: Cannot obtain registry entry " + useKey, CATEGORY);
                            // Closing here is redundant with the using block, which disposes
                            // localKey anyway.
                            localKey.Close();
                            ret = false;
                        }
                    }

                    regKeyIni = useKey;
                    Trace.WriteLine("RegKeyIni: " + regKeyIni, CATEGORY);

                    productFolder = GetRegistryEntry(regKeyIni, string.Empty, "Path");
                    Trace.WriteLine("Product folder: " + productFolder, CATEGORY);
                }

                if (string.IsNullOrEmpty(antispamKey))
                {                   
                    Trace.WriteLine("Error: Reading antispamKey from registry.ini failed. Reverting to default.", CATEGORY);
                    // The default antispam location is the "Antispam" folder under the product
                    // folder, with its key below the product key.
                    productFolderAS = Path.Combine(productFolder, productNameAS + Path.DirectorySeparatorChar);
                    antiSpamkeyIni = string.Format(@"{0}{1}{2}", regKeyIni, @"\", productNameAS);                    
                }
                else
                {
                    antiSpamkeyIni = antispamKey;                    
                    productFolderAS = GetRegistryEntry(antispamKey, string.Empty, "Path");                    
                }

                // As all products don't use the same build version number in the build number, Do not trust the prod config value
                productNameAS = new FileInfo(productFolderAS).Directory.Name;

                if (string.IsNullOrEmpty(emailSecurityKey))
                {
                    Trace.WriteLine("Error: Reading emailsecuritykey from registry.ini failed. Reverting to default.", CATEGORY);
                    productFolderESEC = Path.Combine(productFolder, productNameESEC + Path.DirectorySeparatorChar);
                    emailSecurityKeyIni = string.Format(@"{0}{1}{2}", regKeyIni, @"\", productNameESEC);
                }
                else
                {
                    emailSecurityKeyIni = emailSecurityKey;
                    productFolderESEC = GetRegistryEntry(emailSecurityKey, string.Empty, "Path");
                    Trace.WriteLine("EmailSecurity (MSEC) Product folder: " + productFolderESEC, CATEGORY);
                }

                // An empty productFolderESEC makes FileInfo throw here; there is no catch, so the
                // exception reaches the constructor.
                productNameESEC = new FileInfo(productFolderESEC).Directory.Name;

                // Backend and Attendant always sit directly under the product folder;
                // registrykey.ini has no key for them.
                productFolderBackend = Path.Combine(productFolder, productNameBackend + Path.DirectorySeparatorChar);
                productNameBackend = new FileInfo(productFolderBackend).Directory.Name;

                productFolderAttendant = Path.Combine(productFolder, productNameAttendant + Path.DirectorySeparatorChar);
                productNameAttendant = new FileInfo(productFolderAttendant).Directory.Name;
                Trace.WriteLine("AntiSpam (ME) Product Folder: " + productFolderAS, CATEGORY);
                Trace.WriteLine("AntiSpam (ME) Product Name: " + productNameAS, CATEGORY);
                Trace.WriteLine("AntiSpam (ME) registrykey.ini entry: " + antiSpamkeyIni, CATEGORY);                   

                
                Trace.WriteLine("EmailSecurity (MSEC) Product Folder: " + productFolderESEC, CATEGORY);
                Trace.WriteLine("EmailSecurity (MSEC) Product Name: " + productNameESEC, CATEGORY);
                Trace.WriteLine("EmailSecurity (MSEC) registrykey.ini entry: " + emailSecurityKeyIni, CATEGORY);

                Trace.WriteLine("Backend folder Name: " + productFolderBackend, CATEGORY);
            }
            else
            {
                ret = false;
                Trace.WriteLine(string.Format("ERROR: Registry.ini file [{0}] failed", REGKEY_INIFILE), CATEGORY);
            }

            return ret;
        }

        /// <summary>
        /// Reads a value from the Product configuration file
        /// </summary>
        /// <param name="sKey">The key to be read</param>
        /// <returns>The value as a string, or empty if it could not be read</returns>
        internal string GetProductConfigFileValue(string sKey)
        {
            try
            {
                string filePath = Path.Combine(productFolder, @"Data\product.config");
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.Load(filePath);
                XmlNode xn = xd.SelectSingleNode(string.Format("appSettings/add[@key='{0}']", sKey));
                string sValue = xn.Attributes["value"].Value;
                Trace.WriteLine(string.Format("Reading <add key={0} value={1}> from product.config", sKey, sValue), CATEGORY);
                return sValue;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: GetProductConfigFileValue() failed whilst reading {0} with {1}", sKey, ex.Message), CATEGORY);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the size of a folder, including its sub folders
        /// </summary>
        /// <param name="folderPath">The folder, or a file within it</param>
        /// <returns>The size in MB, rounded to one decimal</returns>
        internal double GetFolderSize(string folderPath)
        {
            double folderSize = 0d;
            try
            {
                folderPath = Path.GetFullPath(folderPath);
                FileAttributes attributes = File.GetAttributes(folderPath);
                // A file path is reduced to its folder, so the size counts everything beside and
                // below that file.
                if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    folderPath = Path.GetDirectoryName(folderPath);
                }
                Trace.WriteLine(string.Format("Getting the size of directory: {0}", folderPath), CATEGORY);
                foreach (string file in Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    folderSize += fileInfo.Length;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: GetFolderSize failed to get directory size: {0}", ex), CATEGORY);
            }
            if (folderSize > 0d)
            {
                // The byte total is shown in MB, e.g. 3,145,728 bytes gives 3.0; a failure part
                // way keeps the sum counted so far.
                folderSize = folderSize / 1024d / 1024d;
            }
            return Math.Round(folderSize, 1);
        }

        /// <summary>
        /// Gets the free space of a drive
        /// </summary>
        /// <param name="drive">The drive to check</param>
        /// <returns>The free space in GB, rounded to one decimal</returns>
        internal double GetDriveFreeSpace(string drive)
        {
            double freeSpace = 0d;
            try
            {
                DriveInfo driveInfo = new DriveInfo(drive);
                // The result is in GB: 5,368,709,120 free bytes gives 5.0. An invalid drive is
                // traced and gives 0.
                freeSpace = driveInfo.TotalFreeSpace / 1024d / 1024d / 1024d;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: GetDriveFreeSpace failed to get available free space: {0}", ex), CATEGORY);
            }
            return Math.Round(freeSpace, 1);
        }

        /// <summary>
        /// Computes the MD5 hash of a file
        /// </summary>
        /// <param name="filePath">The file to hash</param>
        /// <returns>The hash as a lower case hex string, or empty upon errors</returns>
        internal string GetMD5Hash(string filePath)
        {
            byte[] hash = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                // The file is opened for reading only, so a read-only file can be hashed. The
                // default share mode fails on a file another process holds for writing; the error
                // leaves the result empty.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    hash = md5.ComputeHash(fs);
                    fs.Close();
                }
                for (int i = 0; i < hash.Length; i++)
                {
                    // Two lower case hex digits per byte, so the 16-byte MD5 gives a 32-character
                    // string.
                    sb.Append(hash[i].ToString("x2"));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: GetMD5Hash failed: {0}", ex), CATEGORY);
            }
            return sb.ToString();
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            SetProcessExitCode = true;
        }

        #endregion

        #region Read/Write Properties

        /// <summary>
        /// Gets the debug folder
        /// <example>example: C:\Program Files\LANDETRO\MailSecurity\logs\</example>
        /// </summary>
        public string DebugFolder
        {
            get
            {
                return GetRegistryEntry(regKeyIni, "Config", "LogDir");
            }
        }

        public string DebugMEFolder
        {
            get
            {
                return GetRegistryEntry(antiSpamkeyIni, "Config", "LogDir");
            }
        }

        public string DebugMSECFolder
        {
            get
            {
                return GetRegistryEntry(emailSecurityKeyIni, "Config", "LogDir");
            }
        }

        public string DebugWwwConfFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, @"WwwConf\Config", "LogDir");
            }
        }

        public string DebugBackendFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, @"Backend\Config", "LogDir");
            }
        }

        public string DebugAttendantFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, @"Attendant\Config", "LogDir");
            }
        }
       
        public string DebugActionsFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, @"ActionServices\Config", "LogDir");
            }
        }        

        public string ProductFolder
        {
            get { return productFolder; }
        }

        public string ProductFolderAS
        {
            get { return productFolderAS; }
        }

        public string ProductFolderESEC
        {
            get { return productFolderESEC; }
        }

        public string ProductFolderBackend
        {
            get { return productFolderBackend; }
        }
        
        public string ProductFolderAttendant
        {
            get { return productFolderAttendant; }
        }

        public string ProductFolderWWWConf
        {
            get { return Path.Combine(productFolder, "WwwConf"); }
        }


        /// <summary>
        /// returns the ProductNameAS
        /// </summary>
        public string ProductNameAS
        {
            get { return productNameAS; }
        }

        /// <summary>
        /// returns the ProductNameESEC
        /// </summary>
        public string ProductNameESEC
        {
            get { return productNameESEC; }
        }

        public string ProductNameBackend
        {
            get { return productNameBackend; }
        }

        public string ProductRegKey
        {
            get { return regKeyIni; }
        }

        public string ProductRegKeyAS
        {
            get { return antiSpamkeyIni; }
        }

        public string ProductRegKeyESEC
        {
            get { return emailSecurityKeyIni; }
        }

        public string ProductRegKeyWwwConf
        {
            get { return string.Format(@"{0}\{1}", ProductRegKey, "WwwConf"); }
        }

        public string ProductRegKeyBackend
        {
            get { return string.Format(@"{0}\{1}", ProductRegKey, "Backend"); }
        }

        public string ProductRegKeyAttendant
        {
            get { return string.Format(@"{0}\{1}", ProductRegKey, "Attendant"); }
        }

        public string ProductRegKeyActions
        {
            get { return string.Format(@"{0}\{1}", ProductRegKey, "ActionServices"); }
        }

        /// <summary>
        /// Gets or sets SetProcessExitCode
        /// </summary>
        public bool SetProcessExitCode
        {
            // Both accessors take the same static lock, so every instance is serialised on one
            // object.
            get
            {
                bool bRet = false;
                lock (objLock)
                {
                bRet = m_bSetProcessExitCode;
                }
                return bRet;
            }
            set
            {
                lock (objLock)
                {
                m_bSetProcessExitCode = value;
                }
            }
        }

        /// <summary>
        /// Gets MailEssentials usermode
        /// <example><value>external</value><value>internal</value></example>
        /// </summary>
        public string UserMode
        {
            get
            {
                return GetRegistryEntry(antiSpamkeyIni, "Config", "usermode");
            }
        }

        /// <summary>
        /// The Sourcearchives folders of SMTP scanning modules seperated
        /// by a carriage return
        /// </summary>
        public string BackupCopiesFolders
        {
            get
            {
                string SourceArchivesFolderAS = string.Empty;
                string SourceArchivesFolder = string.Empty;

                SourceArchivesFolderAS = Path.Combine(ProductFolderAS, "SourceArchives");
                SourceArchivesFolder = Path.Combine(ProductFolderESEC, "SourceArchives");

                // The two folders are joined with CRLF for display, antispam first.
                return SourceArchivesFolderAS + "\r\n" + SourceArchivesFolder;
    
            }
        }

        /// <summary>
        /// Gets and sets the MailSecurity server setting
        /// <see cref="MSExchangeInstalled"></see>
        /// </summary>
        public MSExchangeInstalled ExchangeInstalled
        {
            get { return exchangeInstalled; }
            set { exchangeInstalled = value; }
        }        

        /// <summary>
        /// the attendant service port
        /// </summary>
        public int AttendantServicePort
        {
            get { return attendantServicePort; }
            set { attendantServicePort = value; }
        }

        /// <summary>
        /// Returns true if server is Windows 2008
        /// </summary>
        public bool IsWindows2008
        {
            get { return isWindows2008; }
            set { isWindows2008 = value; }
        }       
       
        #endregion
       

        #region Service Retrievers

        /// <summary>
        /// gets the antimalware configuration services used by windows services
        /// Call this if connection was lost with configuration service
        /// UnInit() must be called on disconnection
        /// </summary>
        /// <returns></returns>
        internal ConfigurationService GetAntiMalwareConfigSrv()
        {
            if (antiMalwareConfigSrv == null)
            {
                antiMalwareConfigSrv = new ConfigurationService();
            }
            // Reconfigurage GetObject to return the configuration service across named ports
            if (AttendantServicePort > 0)
            {
                // The existing proxy's URI is reused with only the port replaced, so the object
                // name and host stay as the proxy reported them.
                string objectUri = RemotingServices.GetObjectUri(antiMalwareConfigSrv);

                UriBuilder builder = new UriBuilder(objectUri);
                builder.Port = AttendantServicePort;
                // The cached field is replaced by the redirected proxy, so every later call,
                // including the read in SetExchangeInstalled, goes to the attendant port.
                antiMalwareConfigSrv = (ConfigurationService)RemotingServices.Connect(typeof(ConfigurationService), builder.ToString());
            }

            return antiMalwareConfigSrv;
        }

        /// <summary>
        /// gets the antispam configuration service
        /// </summary>
        /// <returns></returns>
        internal SelraNix.ML.MECS.IConfiguration GetAntiSpamConfigSrv()
        {
            if (antiSpamConfigSrv == null)
            {
                antiSpamConfigSrv = SelraNix.ML.MECS.Configuration.CreateInstance();
            }
            // Reconfigurage GetObject to return the configuration service across named ports
            if (AttendantServicePort > 0)
            {
                // The as-cast gives null if the created instance is not the concrete Configuration
                // type.
                string objectUri = RemotingServices.GetObjectUri(antiSpamConfigSrv as SelraNix.ML.MECS.Configuration);

                UriBuilder builder = new UriBuilder(objectUri);
                // This uses the backing field, not the property as in GetAntiMalwareConfigSrv;
                // both read the same value.
                builder.Port = attendantServicePort;
                antiSpamConfigSrv = (SelraNix.ML.MECS.IConfiguration)RemotingServices.Connect(typeof(SelraNix.ML.MECS.Configuration), builder.ToString());
            }

            return antiSpamConfigSrv;
        }

        #endregion
       

        #region Exchange Stores

        /// <summary>
        /// Retrieve the Quarantine Store path for the Mail Essenstials config.mdb
        /// Also check and split if quarantine store path includes /LANDETRO/MailEssentials/MailSecurity
        /// for main QuarantineStoreDir paths for ME and ME.
        /// This function now only reads the Quarantine path from the respective ME and MSEC 
        /// config files. The alignment of the two paths is done by the SwitchBoard sliders.
        /// </summary>
        /// <param name="msecQuarStoreDir">Output parameter for MSEC quarantine store path.</param>
        /// <param name="meQuarStoreDir">Output parameter for ME quarantine store path.</param>
        /// <param name="quarStoreRootDir">The new quarantine store root. Just so it is clear what the slider displays.</param>
        /// <param name="quarStoreMatch">true if the ME and MSEC quarantine store roots match.</param>
        /// <returns></returns>
        internal bool GetQuarantineStorePath(out string msecQuarStoreDir, out string meQuarStoreDir, out string quarStoreRootDir, out bool quarStoreMatch)
        {
            msecQuarStoreDir = string.Empty;
            meQuarStoreDir = string.Empty;
            quarStoreRootDir = string.Empty;
            quarStoreMatch = false;

            try
            {
                string msecStoreRoot = string.Empty;
                string backendConfigFile = Path.Combine(ProductFolderBackend, @"Bin", "MailEssentials.Backend.Service.exe");

                Trace.WriteLine(String.Format(
                    "Path to MailEssentials.Backend.Service.exe: [{0}]",
                    backendConfigFile), CATEGORY);

                // OpenExeConfiguration is given the exe path and loads the .config that sits next
                // to it; if that file is absent, AppSettings is empty and the default path below
                // is used.
                System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(backendConfigFile);

                KeyValueConfigurationElement msecQuarConf = cfg.AppSettings.Settings["QuarStorePath"];

                if (msecQuarConf == null)
                {
                    // Without a QuarStorePath setting, MSEC is taken to use its QuarStoreFB
                    // folder, rooted at the product folder.
                    msecStoreRoot = ProductFolder;
                    msecQuarStoreDir = Path.Combine(ProductFolderESEC, "QuarStoreFB");
                }
                else
                {
                    msecQuarStoreDir = msecQuarConf.Value;

                    // A plain substring test: any stored path that contains the product folder
                    // anywhere counts as living under it, and its root is the product folder.
                    if (msecQuarStoreDir.Contains(ProductFolder))
                    {
                        msecStoreRoot = ProductFolder;
                    }
                    else
                    {
                        msecStoreRoot = SplitPaths(msecQuarConf.Value, productNameESEC, "MailSecurity");
                    }
                }

                Trace.WriteLine(string.Format("Get Quarantine Store Path from Backend\\Data\\prod.config: [{0}]", msecQuarStoreDir), CATEGORY);
                string meStoreRoot = string.Empty;

                SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv = GetAntiSpamConfigSrv();
                meQuarStoreDir = antiSpamConfigSrv.GetQuarantinePath();
                antiSpamConfigSrv = null;

                // An empty path from the antispam service is replaced by the product folder, so
                // normalizing below never works on an empty string.
                if (string.IsNullOrEmpty(meQuarStoreDir))
                {
                    // Fallback should never really occur...
                    meQuarStoreDir = ProductFolder;
                    meStoreRoot = ProductFolder;
                }
                else if (meQuarStoreDir.Contains(ProductFolder))
                {
                    meStoreRoot = ProductFolder;
                }
                else
                {
                    meStoreRoot = SplitPaths(meQuarStoreDir, productNameAS, "MailEssentials");
                }

                Trace.WriteLine(string.Format("Get Quarantine Store Path from MailEssentials config.mdb: [{0}]", meQuarStoreDir), CATEGORY);

                // Normalize the two paths
                meQuarStoreDir = Path.GetFullPath(meQuarStoreDir);
                msecQuarStoreDir = Path.GetFullPath(msecQuarStoreDir);
                meQuarStoreDir = meQuarStoreDir.TrimEnd(Path.DirectorySeparatorChar);
                msecQuarStoreDir = msecQuarStoreDir.TrimEnd(Path.DirectorySeparatorChar);

                // Only the derived roots are compared, not the full store paths, so ME and MSEC
                // may use different sub folders and still count as matching.
                if (String.Equals(msecStoreRoot, meStoreRoot, StringComparison.InvariantCultureIgnoreCase))
                {
                    quarStoreMatch = true;
                    quarStoreRootDir = msecStoreRoot;
                    Trace.WriteLine("ME and MSEC Quarantine Store paths match.", CATEGORY);
                }
                else
                {
                    quarStoreMatch = false;

                    // Fall back to default
                    quarStoreRootDir = ProductFolder;
                    Trace.WriteLine(
                        string.Format("ME and MSEC Quarantine Store paths do not match. ME path: [{0}]    MSEC path: [{1}]",
                            meQuarStoreDir, msecQuarStoreDir), CATEGORY);
                }

                Trace.WriteLine("Get Quarantine Store Path completed.", CATEGORY);

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: GetQuarantineStorePath(): {0}", e.Message), CATEGORY);
                quarStoreMatch = false;
                return false;
            }
        }

        /// <summary>
        /// Gets the Quarantine Public URL from EmailSecurity
        /// </summary>
        /// <returns>Returns the Quarantine URL as a string</returns>
        internal string GetQuarantinePublicURL()
        {
            string Result = string.Empty;
            try
            {
                SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv = GetAntiSpamConfigSrv();

                Result = antiSpamConfigSrv.GetQuarantineURL();

                antiSpamConfigSrv = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
            }
            Trace.WriteLine(string.Format("Get Quarantine Public URL: [{0}]", Result), CATEGORY);
            return Result;
        }

        private string SplitPaths(string path, string product, string altProduct)
        {
            string ret = string.Empty;
            string[] pathParts = path.Split(Path.DirectorySeparatorChar);
            int upToIndex = -1;
            for (int i = 0; i < pathParts.Length; i++)
            {
                if (string.Equals(pathParts[i], product, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(pathParts[i], altProduct, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The root is everything before the product folder segment; for
                    // "D:\Data\MailSecurity\Quar" the match is at index 2, giving upToIndex 1 and
                    // the root "D:\Data".
                    upToIndex = i - 1;
                    break;
                }
            }

            // -1 means no segment matched, and the whole path is kept instead. A match at index 1
            // (for example "D:\MailSecurity") gives the drive root.
            if (upToIndex == -1)
                upToIndex = pathParts.Length - 1;

            for (int i = 0; i <= upToIndex; i++)
            {
                ret = Path.Combine(ret, pathParts[i]);
                // Path.Combine("", "D:") gives "D:", so the separator is appended to make the
                // drive root "D:\" rather than a drive-relative path.
                if (i == 0)
                    ret += Path.DirectorySeparatorChar;
            }

            return ret;
        }


        #endregion

        #region Managed Tracing Logging

        /// <summary>
        /// get all the .dll.xml files
        /// </summary>
        /// <param name="sFolder">the folder to search app config files for</param>
        /// <param name="sFileTypes">the file type to search for</param>
        /// <param name="saFiles">Output array of files</param>
        /// <returns>true if successful else return false upon listing errors</returns>
        internal bool GetAppConfigFiles(string sFolder, string sFileTypes, out string[] saFiles)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(sFolder);
                FileInfo[] files = directory.GetFiles(sFileTypes);
                // An empty folder gives null files with a true result, so callers must check for
                // null as well as for false.
                if (files.Length > 0)
                {
                    saFiles = new string[files.Length];
                    for (int i = 0; i < saFiles.Length; i++)
                    {
                        saFiles[i] = files[i].Name;
                    }
                }
                else
                {
                    saFiles = null;
                }
                return true;

            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: " + ex.Message, CATEGORY);
                saFiles = null;
                return false;
            }
        }

        /// <summary>
        /// Sets managed tracing settings
        /// </summary>
        /// <param name="sAppConfigFile">the app config file the change enable managed tracing </param>
        /// <param name="bEnableTracing">true to enable, else false to disable managed tracing</param>
        /// <returns>true if successful else false upon XML errors</returns>
        internal bool SetManagedTracingSettings(string sAppConfigFile, bool bEnableTracing)
        {
            string sXPath = @"//configuration/system.diagnostics/trace/listeners";
            XmlTextReader xReader = null;
            try
            {

                if (bEnableTracing)
                {
                    Trace.WriteLine("Enabling trace settings for " + sAppConfigFile, CATEGORY);
                }
                else
                {
                    Trace.WriteLine("Disabling trace settings for " + sAppConfigFile, CATEGORY);
                }

                XmlDocument xDoc = new XmlDocument();
                // The reader holds the file open until Close; it is always closed before Save,
                // which writes back to the same path, and on an error.
                xReader = new XmlTextReader(sAppConfigFile);
                xReader.XmlResolver = null;
                xDoc.Load(xReader);

                XmlNodeList xNodes = xDoc.SelectNodes(sXPath);
                if (xNodes == null)
                {
                    Trace.WriteLine("No trace settings found for " + sAppConfigFile, CATEGORY);
                    xReader.Close();
                    return true;
                }
                if (xNodes.Count == 0)
                {
                    Trace.WriteLine("No trace settings found for " + sAppConfigFile, CATEGORY);                    
                    xReader.Close();
                    return true;
                }

                // The listeners are walked in a copy of the child list: removing the node being
                // enumerated would end the walk at the first listener changed.
                foreach (XmlNode xnTrace in xNodes[0].ChildNodes.Cast<XmlNode>().ToList())
                {
                    switch (xnTrace.NodeType)
                    {
                        case XmlNodeType.Element:                            
                            // Disabling turns each add listener into a comment holding its XML;
                            // enabling parses such comments back into elements, so toggling keeps
                            // the listener text.
                            if (xnTrace.OuterXml.Trim().StartsWith("<add") && !bEnableTracing)
                            {
                                XmlNode xnCommentTrace = xDoc.CreateNode(XmlNodeType.Comment, "add", "");
                                xnCommentTrace.Value = xnTrace.OuterXml;
                                xNodes[0].RemoveChild(xnTrace);
                                xNodes[0].AppendChild(xnCommentTrace);
                               
                            }
                            break;
                        case XmlNodeType.Comment:                            
                            // Only comments whose text starts with "<add" are restored, so
                            // ordinary comments stay.
                            if (xnTrace.Value.Trim().StartsWith("<add") && bEnableTracing)
                            {
                                XmlDocument newNode = new XmlDocument();
                                newNode.XmlResolver = null;
                                newNode.LoadXml(xnTrace.Value.Trim());
                                XmlNode xn = newNode.ChildNodes[0];
                                xNodes[0].RemoveChild(xnTrace);
                                xNodes[0].AppendChild(xDoc.ImportNode(xn, true));
                            }
                            break;
                        default:
                            break;
                    }
                }
                xReader.Close();
                xDoc.Save(sAppConfigFile);
                Trace.WriteLine("Trace settings successfully adjusted for " + sAppConfigFile, CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                if (xReader != null)
                    xReader.Close();
                return false;
            }
        }

        #endregion

        #region Update Quarantine and URL settings (SwitchBoard -R/-B)

        /// <summary>
        /// Modifies the MSEC setting for the Quarantine Store path entry in app.config/product.config
        /// </summary>
        /// <param name="quarantineStorePath">The path to the new Quarantine Store to write to app.config/product.config</param>
        /// <returns></returns>
        internal bool SetMSECQuarantineStorePath(string quarantineStorePath)
        {
            bool ret = false;
            try
            {
                // Update the configuration files for Backend & Attendant.
                // This 'bridges' the built in functionality in product.config and AttendantHelper.
                UpdateMSECProdConf(Path.Combine(ProductFolderBackend, @"Data\product.config"), quarantineStorePath);
                UpdateMSECProdConf(Path.Combine(ProductFolderAttendant, @"Data\product.config"), quarantineStorePath);

                ret = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: SetMSECQuarantineStorePath(): {0}", ex.Message), CATEGORY);
                ret = false;
            }
            Trace.WriteLine(string.Format("Set MSEC Quarantine Store Path: [{0}]", quarantineStorePath), CATEGORY);
            return ret;
        }

        private void UpdateMSECProdConf(string configFile, string quarStorePath)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configFile);

            // Select the desired node, and replace its contents
            XmlElement quarPathNode = (XmlElement) doc.SelectSingleNode("/appSettings/add[@key='QuarStorePath']");
            if (quarPathNode != null)
            {
                quarPathNode.SetAttribute("value", quarStorePath);
            }
            else
            {
                XmlNode appSettingsNode = doc.SelectSingleNode("/appSettings");
                XmlElement xe = doc.CreateElement("add");
                xe.SetAttribute("key", "QuarStorePath");
                xe.SetAttribute("value", quarStorePath);
                appSettingsNode.AppendChild(xe);
            }

            // Write the file back out
            doc.Save(configFile);
        }


        /// <summary>
        /// Modifies the ME setting for the Quarantine Store path entry in app.config/product.config
        /// </summary>
        /// <param name="quarantineStorePath">The path to the new Quarantine Store to write to app.config/product.config</param>
        /// <returns></returns>
        internal bool SetMEQuarantineStorePath(string quarantineStorePath)
        {
            bool ret = false;
            try
            {
                SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv = GetAntiSpamConfigSrv();
                // WriteRefresh follows the set so the service saves the change and reloads it.
                antiSpamConfigSrv.SetQuarantinePath(quarantineStorePath);
                antiSpamConfigSrv.WriteRefresh();
                antiSpamConfigSrv = null;

                ret = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: SetMEQuarantineStorePath(): {0}", ex.Message), CATEGORY);
                ret = false;
            }
            Trace.WriteLine(string.Format("Set ME Quarantine Store Path: [{0}]", quarantineStorePath), CATEGORY);
            return ret;
        }

        /// <summary>
        /// Modifies the EmailSecurity setting for the Quarantine URL
        /// </summary>
        /// <param name="quarantinePublicURL">The Quarantine URL to be modified</param>
        /// <returns>Returns true if successful else return false if errors</returns>
        internal bool SetQuarantinePublicURL(string quarantinePublicURL)
        {
            bool ret = false;
            int quarSiteId = -1;
            try
            {
                SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv = GetAntiSpamConfigSrv();
           
                // The URL is written against the site id the service reports, so the id is read
                // before setting it.
                quarSiteId = antiSpamConfigSrv.GetQuarSiteId();
                antiSpamConfigSrv.SetQuarURL(quarSiteId, quarantinePublicURL);
                antiSpamConfigSrv.WriteRefresh();                
                antiSpamConfigSrv = null;                

                ret = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                ret = false;
            }
            Trace.WriteLine(string.Format("Set Quarantine Public URL: [{0}]", quarantinePublicURL), CATEGORY);
            return ret;
        }

        #endregion
    }
}
