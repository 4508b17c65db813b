using System;
using System.Xml;

namespace LansaRio
{
	public class FailedMailsNotifyOption
	{
		const string pluginName = @"bin\MEC.FailedMailsNotify.dll";

		private string aSettingsFilePath = string.Empty; 
		public string ASettingsFilePath
		{
			get { return aSettingsFilePath; }
			set { aSettingsFilePath = value; }
		}
		
		public bool SetOption(bool isFailedMailNotifierEnabled)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ASettingsFilePath);

			// Assumes the document's second top-level node (after the XML declaration) holds the
			// plugin entries, and that a Path child is the first or second child of each entry. An
			// element with no child throws; comments and other non-element nodes are skipped.
			foreach (XmlNode node in doc.ChildNodes[1])
			{
				XmlNode nodePath = null;
				if (node.NodeType == XmlNodeType.Element && node.ChildNodes[0].Name == "Path")
					nodePath = node.ChildNodes[0];
				else if (node.NodeType == XmlNodeType.Element && node.ChildNodes[1].Name == "Path")
					nodePath = node.ChildNodes[1];

				// The path match ignores case. Only the first matching entry is changed.
				if (nodePath != null && String.Compare(nodePath.InnerText, pluginName, true) == 0)
				{
					// Written as "true" or "false" in lower case.
					node.Attributes["Enabled"].InnerText = isFailedMailNotifierEnabled.ToString().ToLower();
					doc.Save(ASettingsFilePath);
					return true;
				}
			}

			return false;
		}

		public bool GetOption()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ASettingsFilePath);

			foreach (XmlNode node in doc.ChildNodes[1])
			{
				XmlNode nodePath = null;
				// As in SetOption, comments and other non-element nodes are skipped.
				if (node.NodeType == XmlNodeType.Element && node.ChildNodes[0].Name == "Path")
					nodePath = node.ChildNodes[0];
				else if (node.NodeType == XmlNodeType.Element && node.ChildNodes[1].Name == "Path")
					nodePath = node.ChildNodes[1];

				if (nodePath != null && String.Compare(nodePath.InnerText, pluginName, true) == 0)
					return Convert.ToBoolean(node.Attributes["Enabled"].InnerText);
			}

			return false;
		}
	}
}
