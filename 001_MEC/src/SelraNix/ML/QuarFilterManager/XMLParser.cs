/*
 * Walks a filter-definition XML tree recursively, reading leaf conditions and descending into
 * grouped ones.
 */
using System;
using System.Text;
using System.Xml;

namespace SelraNix.ML.QuarFilterManager
{
    public class XMLParser
    {
        String definition;

        public void ParseNode(XmlNode node)
        {
            // A missing type attribute makes this line throw NullReferenceException, and any type
            // other than simple or complex is ignored.
            if (node.Attributes["type"].Value.Equals("simple"))
            {
                String sName = node.ChildNodes[0].Attributes["name"].Value;
                String sType = node.ChildNodes[1].Attributes["type"].Value;
                String sData = node.ChildNodes[2].InnerText;

                // The data is Base64 text whose bytes are decoded as UTF-16 little-endian.
                byte[] bytes = Convert.FromBase64String(sData);
                sData = System.Text.Encoding.Unicode.GetString(bytes);
            }
            else if (node.Attributes["type"].Value.Equals("complex"))
            {
                String sOperator = node.Attributes["operator"].Value;
                foreach (XmlNode child in node.ChildNodes[0].ChildNodes)
                {
                    ParseNode(child);
                }
            }
        }
    }
}
