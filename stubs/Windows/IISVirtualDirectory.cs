// Stand-in for the product's IIS helper library (IISVirtualDirectory.IISVirDir) and the IIS it
// drives: the web sites and their virtual directories in config/applicationHost.config under the
// IIS install path that the registry value SOFTWARE\Microsoft\InetStp\InstallPath names, as
// <sites><site id name address><virtualDirectory name physicalPath/></site></sites>.
namespace IISVirtualDirectory
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Win32;

    public class IISVirDir
    {
        private const string CATEGORY = "IIS";
        private readonly bool trace;

        /// <param name="trace">Whether each change is traced.</param>
        public IISVirDir(bool trace)
        {
            this.trace = trace;
        }

        internal static string ConfigFile
        {
            get
            {
                using (RegistryKey inetStp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
                {
                    if (inetStp == null)
                    {
                        throw new InvalidOperationException("IIS is not installed.");
                    }
                    return Path.Combine((string)inetStp.GetValue("InstallPath"), "config", "applicationHost.config");
                }
            }
        }

        /// <summary>
        /// Each web site as {number, name, address}.
        /// </summary>
        public ArrayList ListWebSites()
        {
            // Sites are read as direct children of the document root, with an address attribute on
            // each site. In IIS's own applicationHost.config, the root is configuration, sites sit
            // under system.applicationHost/sites, and a site's addresses are in its bindings
            // element.
            return new ArrayList(XDocument.Load(ConfigFile).Root.Elements("site")
                .Select(s => new[] { (string)s.Attribute("id"), (string)s.Attribute("name"), (string)s.Attribute("address") })
                .ToArray());
        }

        public bool VirtualDirExists(int siteId, string name)
        {
            XElement site = Site(XDocument.Load(ConfigFile), siteId);
            return site != null && Directory(site, name) != null;
        }

        public bool CreateVirtualDirectory(int siteId, string name, string physicalPath, out string errorInfo)
        {
            return Change(siteId, name, out errorInfo, (site, existing) =>
            {
                if (existing != null)
                {
                    return string.Format("The virtual directory {0} already exists.", name);
                }
                site.Add(new XElement("virtualDirectory", new XAttribute("name", name), new XAttribute("physicalPath", physicalPath)));
                return null;
            });
        }

        public bool DeleteVirtualDirectory(int siteId, string name, out string errorInfo)
        {
            return Change(siteId, name, out errorInfo, (site, existing) =>
            {
                if (existing == null)
                {
                    return string.Format("The virtual directory {0} does not exist.", name);
                }
                existing.Remove();
                return null;
            });
        }

        /// <summary>
        /// Applies a change to a site's virtual directory; the change returns an error text or null.
        /// </summary>
        private bool Change(int siteId, string name, out string errorInfo, Func<XElement, XElement, string> change)
        {
            try
            {
                XDocument config = XDocument.Load(ConfigFile);
                XElement site = Site(config, siteId);
                errorInfo = site == null ? string.Format("The web site {0} does not exist.", siteId) : change(site, Directory(site, name));
                if (errorInfo != null)
                {
                    return false;
                }
                config.Save(ConfigFile);
                if (trace)
                {
                    Trace.WriteLine(string.Format("Web site {0}: virtual directory {1} changed", siteId, name), CATEGORY);
                }
                errorInfo = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
                return false;
            }
        }

        private static XElement Site(XDocument config, int siteId)
        {
            return config.Root.Elements("site").FirstOrDefault(s => (int)s.Attribute("id") == siteId);
        }

        private static XElement Directory(XElement site, string name)
        {
            // Virtual directories are matched here by a name attribute directly under the site
            // element. IIS keeps them inside application elements and identifies them by a path
            // attribute.
            return site.Elements("virtualDirectory").FirstOrDefault(d => string.Equals((string)d.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
