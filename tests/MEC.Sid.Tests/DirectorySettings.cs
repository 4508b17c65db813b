using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using MEC.Sid;
using Microsoft.Win32;
using Stubs;

namespace MEC.Sid.Tests
{
    /// <summary>
    /// Points GetSId at a product folder of the test's own (the registry value it reads, and
    /// Data/ADSettings.xml there) and empties the library's caches; Dispose puts the registry
    /// value back.
    /// </summary>
    public sealed class DirectorySettings : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\GFI\MailEssentials";
        private readonly object previousPath;

        private DirectorySettings(string settingsXml)
        {
            Folder = Path.Combine(Path.GetTempPath(), "mecsid-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Data"));
            if (settingsXml != null)
            {
                File.WriteAllText(Path.Combine(Folder, "Data", "ADSettings.xml"), settingsXml);
            }
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(ProductKey))
            {
                previousPath = key.GetValue("Path");
                key.SetValue("Path", Folder);
            }
            ClearCaches();
        }

        public string Folder { get; private set; }

        /// <summary>
        /// No ADSettings.xml: the local directory.
        /// </summary>
        public static DirectorySettings Local()
        {
            return new DirectorySettings(null);
        }

        /// <summary>
        /// The Active Directory stand-in of the domain corp.local.
        /// </summary>
        public static DirectorySettings Corp(bool directDC = true)
        {
            return Remote("localhost", 389, @"CORP\Administrator", "Admin#Pass1", false, directDC);
        }

        /// <summary>
        /// The GFI Directory stand-in.
        /// </summary>
        public static DirectorySettings Gfi()
        {
            return Remote("localhost", 50389, "gfisvc", "Gfi#Service1", true, true);
        }

        public static DirectorySettings Remote(string server, int port, string username, string password, bool gfiDirectory, bool directDC)
        {
            return new DirectorySettings(ProductSetup.DirectorySettingsXml(server, port, username, password, gfiDirectory, directDC));
        }

        /// <summary>
        /// The library keeps its settings, naming contexts and domain list for the process;
        /// each test starts without them.
        /// </summary>
        public static void ClearCaches()
        {
            Set("cachedXMLPath", null);
            Set("cachedADSettings", null);
            Set("lastADSettingsModifiedCachedTimestamp", null);
            Set("lastCheckedXMLStamp", DateTime.MinValue);
            Set("lastAccessedGetAllDomains", DateTime.MinValue);
            Set("cachedAuthenticationType", null);
            ((IDictionary)Get("defaultNamingContext")).Clear();
            ((IDictionary)Get("configurationNamingContext")).Clear();
            ((IDictionary)Get("FQDNCache")).Clear();
        }

        public static object Get(string field)
        {
            return typeof(GetSId).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public static void Set(string field, object value)
        {
            typeof(GetSId).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        public void Dispose()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(ProductKey))
            {
                if (previousPath == null)
                {
                    key.DeleteValue("Path", false);
                }
                else
                {
                    key.SetValue("Path", previousPath);
                }
            }
            ClearCaches();
            Directory.Delete(Folder, true);
        }
    }
}
