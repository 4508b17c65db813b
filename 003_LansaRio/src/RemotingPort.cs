/*
 * RemotingPort is an XML-serialised record of one remoting endpoint: port, service names, delay,
 * process name, target port and state. It also holds helpers that work on .NET configuration files
 * and on TCP state. GetPorts collects the positive, distinct ports an XPath query finds; Available
 * checks a port against active TCP listeners and connections and picks a replacement from 9030
 * upwards; Switch rewrites every matching port in a file. RemotingPorts is the list persisted to
 * RemotingPorts.xml in the current directory, and the two constant classes supply the XPath
 * queries and attribute names that Switch and GetPorts take.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;

using System.Diagnostics;

namespace LansaRio
{
    public class RemotingPort
    {
        /// <summary>
        /// Defaults kept when RemotingPorts.xml has no element for the value; delay starts at 1.
        /// </summary>
        private int mecPort = -1;
        private string mecFriendlySvcName = string.Empty;
        private string mecSvcName = string.Empty;
        private int targetPort = -1;
        private int delay = 1;
        private string process = string.Empty;
        private RemotingPortState portState;

        private const string CATEGORY = "Switchboard";

        /// <summary>
        /// Loads the file, changes every node whose port equals currentPort to targetPort, and
        /// saves the file after each change, so a file with three matching nodes is written three
        /// times. Returns true when the loop finishes, including when nothing matched; any
        /// exception is traced and rethrown, so callers never get false.
        /// </summary>
        internal bool Switch(string configFile, string xPath, string attribute, int currentPort, int targetPort, bool reqNameSpace)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);
                XmlNodeList nodeList = null;
                if (reqNameSpace)
                {
                    // Add namesapce manaually to avoid "nsmgr cannot be null" error
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    // Maps the prefix xns to the namespace of the root element; reqNameSpace must
                    // be true for queries that use that prefix, such as COMPONENT_URL.
                    nsmgr.AddNamespace("xns", doc.DocumentElement.NamespaceURI);
                    nodeList = doc.SelectNodes(xPath, nsmgr);
                }
                else
                {
                    nodeList = doc.SelectNodes(xPath);
                }

                foreach (XmlElement xe in nodeList)
                {
                    // The attribute name is compared case-sensitively here, unlike in GetPorts; a
                    // name matching none of the three constants leaves every node unchanged.
                    if (string.Compare(attribute, RemotingPortXPathAttributes.URL) == 0)
                    {
                        // An element with attributes has its URL read from the named attribute; an
                        // element with no attributes is read from its inner text instead.
                        if (xe.HasAttributes)
                        {
                            // Extract Name/Value Pairs
                            Uri uri = new Uri(xe.GetAttribute(attribute));
                            // Uri.Port gives the scheme's default port when the URL names none, or
                            // -1 when the scheme has no default, so such a URL matches only when
                            // currentPort equals that value.
                            int port = uri.Port;
                            if (port == currentPort)
                            {
                                // The URI is copied whole, user info, path and query with it,
                                // and only the port changes.
                                UriBuilder uriBuilder = new UriBuilder(uri);
                                uriBuilder.Port = targetPort;

                                xe.RemoveAttribute(attribute);
                                xe.SetAttribute(attribute, uriBuilder.ToString());

                                doc.Save(configFile);

                                Trace.WriteLine(string.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                            }
                        }
                        else
                        {
                            Uri uri = new Uri(xe.InnerText);
                            int port = uri.Port;
                            if (port == currentPort)
                            {
                                UriBuilder uriBuilder = new UriBuilder(uri);
                                uriBuilder.Port = targetPort;

                                xe.InnerText = uriBuilder.ToString();

                                doc.Save(configFile);

                                Trace.WriteLine(string.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                            }
                        }
                    }
                    else if (string.Compare(attribute, RemotingPortXPathAttributes.PORT) == 0)
                    {
                        // Convert.ToInt32 throws on a missing or non-numeric attribute, since
                        // GetAttribute yields an empty string for a missing one; the rethrow below
                        // then ends the whole call.
                        int port = System.Convert.ToInt32(xe.GetAttribute(attribute));
                        if (port == currentPort)
                        {
                            xe.RemoveAttribute(attribute);
                            xe.SetAttribute(attribute, targetPort.ToString());

                            doc.Save(configFile);

                            Trace.WriteLine(string.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                        }
                    }
                    else if (string.Compare(attribute, RemotingPortXPathAttributes.VALUE) ==0)
                    {
                        // Attempt Conversion
                        Uri uri = null;
                        // Values that are not absolute URIs leave the port at -1 and are skipped.
                        // A currentPort of -1 would instead reach the rebuild with a null uri, and
                        // the exception is caught and rethrown below.
                        int port = -1;
                        try
                        {
                            uri = new Uri(xe.GetAttribute(attribute));
                            port = uri.Port;
                        }
                        catch
                        {
                        }

                        // Compare Ports Value
                        if (port == currentPort)
                        {
                            // Make changes
                            UriBuilder uriBuilder = new UriBuilder(uri);
                            uriBuilder.Port = targetPort;

                            xe.RemoveAttribute(attribute);
                            xe.SetAttribute(attribute, uriBuilder.ToString());

                            // Save
                            doc.Save(configFile);

                            Trace.WriteLine(string.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst setting remoting port for config file: {0} with exception {1}", configFile, ex.Message), CATEGORY);
                throw;
            }
        }

        internal List<int> GetPorts(string configFile, string xPath, string attribute)
        {
            try
            {
                List<int> ret = new List<int>();
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);
                
                XmlNodeList nodeList = doc.SelectNodes(xPath);
                foreach (XmlElement xe in nodeList)
                {
                    if (string.Compare(attribute, RemotingPortXPathAttributes.URL, true) == 0)
                    {
                        // Extract Name/Value Pairs
                        Uri uri = new Uri(xe.GetAttribute(attribute));

                        // A port of -1, which Uri.Port gives for a scheme with no default when
                        // none is written, is dropped by the > 0 test.
                        if (!ret.Contains(uri.Port) && uri.Port >0)
                        {
                            ret.Add(uri.Port);
                        }
                    }
                    else if (string.Compare(attribute, RemotingPortXPathAttributes.PORT, true) == 0)
                    {
                        // Extract Name/Value Pairs
                        int port = System.Convert.ToInt32(xe.GetAttribute(attribute));

                        if (!ret.Contains(port) && port > 0)
                        {
                            ret.Add(port);
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error whilst extracting remoting ports for config file: {0} with exception {1}", configFile, ex.Message), CATEGORY);
                return null;
            }
        }

        /// <summary>
        /// Returns port when it is in range and not in use, otherwise the first port from 9030 to
        /// 65534 that is not in use, and -1 when port is outside 1 to 65535 or no candidate is
        /// free. Only TCP listeners and the local ends of active TCP connections count as in use;
        /// UDP is not checked. Example: asked for 8085 while 8085 and 9030 are taken, it returns
        /// 9031.
        /// </summary>
        internal int Available(int port)
        {
            bool found = true;
            // The fallback search starts here regardless of the requested port, so a taken port
            // below 9030 is replaced by one at or above 9030.
            int defaultPort = 9030;

            // Check whether its a valid port number
            if (port > 0 && port <= 65535)
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                HashSet<int> portsInUse = new HashSet<int>();

                // TCP Listeners
                IPEndPoint[] tcpEndPointsListener = ipGlobalProperties.GetActiveTcpListeners();
                for (int i = 0; i < tcpEndPointsListener.Length; i++)
                {
                    if (!portsInUse.Contains(tcpEndPointsListener[i].Port))
                    {
                        portsInUse.Add(tcpEndPointsListener[i].Port);
                    }
                }
                tcpEndPointsListener = null;

                // TCP Connections
                TcpConnectionInformation[] tcpConnInfo = ipGlobalProperties.GetActiveTcpConnections();
                for (int i = 0; i < tcpConnInfo.Length; i++)
                {
                    if (!portsInUse.Contains(tcpConnInfo[i].LocalEndPoint.Port))
                    {
                        portsInUse.Add(tcpConnInfo[i].LocalEndPoint.Port);
                    }
                }
                tcpConnInfo = null;

                // Only if there are utilised ports
                if (portsInUse.Count > 0)
                {
                    // See if its in use
                    foreach (var p in portsInUse)
                    {
                        if (p == port)
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        Trace.WriteLine(string.Format("Port: {0} is available", port), CATEGORY);
                        return (port);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Port: {0} is in use", port), CATEGORY);

                        // Find a suitable port between [9030-65535]
                        if (!found)
                        {
                            // The bound is exclusive, so 65535 itself is never tried; if every
                            // candidate is taken the loop ends and -1 is returned below.
                            for (int p = defaultPort; p < 65535; p++)
                            {
                                found = true;
                                Trace.WriteLine(string.Format("Trying port: {0}", p), CATEGORY);
                                foreach (var x in portsInUse)
                                {
                                    if (x == p)
                                    {
                                        found = false;
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    defaultPort = p;
                                    Trace.WriteLine(string.Format("Found free Port: {0}", defaultPort), CATEGORY);
                                    return (defaultPort);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No port is in use, so the requested one is free.
                    return (port);
                }
            }
            return -1;
        }

        /// <summary>
        /// The XmlElement names map properties to elements in RemotingPorts.xml; TargetPort and
        /// PortState have no attribute, so XmlSerializer writes and reads them under their property
        /// names.
        /// </summary>
        [XmlElement("PORT")]
        public int Port
        {
            get
            {
                return mecPort;
            }

            set
            {
                mecPort = value;
            }
        }

        [XmlElement("NAME")]
        public string Name
        {
            get
            {
                return mecSvcName;
            }

            set
            {
                mecSvcName = value;
            }
        }

        [XmlElement("SERVICE")]
        public string Service
        {
            get
            {
                return mecFriendlySvcName;
            }

            set
            {
                mecFriendlySvcName = value;
            }
        }

        [XmlElement("DELAY")]
        public int Delay
        {
            get
            {
                return delay;
            }

            set
            {
                delay = value;
            }
        }

        [XmlElement("PROCESS")]
        public string Process
        {
            get
            {
                return process;
            }

            set
            {
                process = value;
            }
        }

        public int TargetPort
        {
            get
            {
                return targetPort;
            }
            set
            {
                targetPort = value;
            }
        }

        public RemotingPortState PortState
        {
            get
            {
                return portState;
            }
            set
            {
                portState = value;
            }
        }
    }

    [Serializable()]
    public class RemotingPorts
    {
        /// <summary>
        /// Order matters: RemotingPortsCheck reads entries 0, 1 and 2 by role.
        /// </summary>
        private List<RemotingPort> portList;
        private List<string> configFileList;

        private const string CATEGORY = "Switchboard";

        public List<RemotingPort> PortList
        {
            get
            {
                return portList;
            }
            set
            {
                portList = value;
            }
        }

        public List<string> ConfigFileList
        {
            get
            {
                return configFileList;
            }
            set
            {
                configFileList = value;
            }
        }

        /// <summary>
        /// Reads RemotingPorts.xml from the current working directory and returns a new object
        /// rather than filling this one, so the caller must keep the returned value; a missing or
        /// malformed file throws here, as nothing is caught.
        /// </summary>
        public RemotingPorts Load()
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(RemotingPorts));
            using (System.IO.FileStream fileStream = new System.IO.FileStream("RemotingPorts.xml", System.IO.FileMode.Open))
            {
                return (RemotingPorts)mySerializer.Deserialize(fileStream);
            }
        }

        // Serialize and save to file
        public bool Save(object obj)
        {
            // Overwrites RemotingPorts.xml in the current directory; obj must be a RemotingPorts,
            // since another type makes Serialize throw, which like any I/O failure is traced and
            // gives false.
            try
            {
                System.IO.StreamWriter fileWriter = null;
                XmlSerializer mySerializer = new XmlSerializer(typeof(RemotingPorts));
                using (fileWriter = new System.IO.StreamWriter("RemotingPorts.xml"))
                {
                    mySerializer.Serialize(fileWriter, obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Failure whilst saving RemotingPorts.xml: {0}", ex.Message), CATEGORY);
                return false;
            }
        }
    }

    public class RemotingPortXPathQuery
    {
        /// <summary>
        /// Each query selects elements that carry the attribute then read from them: url for
        /// CLIENT_URL and WELLKNOWN_URL, port for the two channel queries, and value for KEY_URL.
        /// </summary>
        public const string CLIENT_URL = "//system.runtime.remoting/application/client[@url]";
        public const string WELLKNOWN_URL = "//system.runtime.remoting/application/client/wellknown[@url]";
        public const string CLIENT_CHANNEL_PORT = "//system.runtime.remoting/application/client/channels/channel[@port]";
        public const string CHANNEL_PORT = "//system.runtime.remoting/application/channels/channel[@port]";
        /// <summary>
        /// The only query with the xns prefix, so Switch must get reqNameSpace true for it;
        /// GetPorts adds no namespace manager.
        /// </summary>
        public const string COMPONENT_URL = "xns:RemotingClientSettings/xns:Component/xns:URL";
        public const string KEY_URL = "//appSettings/add[@value]";
    }

    public class RemotingPortXPathAttributes
    {
        public const string URL = "url";
        public const string PORT = "port";
        public const string VALUE = "value";
    }
}
