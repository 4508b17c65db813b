using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MEC.ML.QuarFilterManager
{
  /// <summary>
  /// A spam filter of the quarantine web interface, saved as XML in a search folder's
  /// SpamFilterDefString. Text fields start empty, so an unset field adds no condition.
  /// </summary>
  public class FilterDefinitionXML
  {
    public FilterDefinitionXML()
    {
      Recipients = new List<string>();
      ServerName = string.Empty;
      Plugin = string.Empty;
      Subject = string.Empty;
      Sender = string.Empty;
    }

    public List<string> Recipients { get; set; }

    public bool UseCustomDateRange { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public CustomDateRange CustomDateRange { get; set; }

    public string ServerName { get; set; }

    public string Plugin { get; set; }

    public string Subject { get; set; }

    public string Sender { get; set; }

    public static string Serialize(FilterDefinitionXML filterDefinition)
    {
      using (StringWriter writer = new StringWriter())
      {
        new XmlSerializer(typeof(FilterDefinitionXML)).Serialize(writer, filterDefinition);
        return writer.ToString();
      }
    }

    public static FilterDefinitionXML Deserialize(string xml)
    {
      using (StringReader reader = new StringReader(xml))
      {
        return (FilterDefinitionXML)new XmlSerializer(typeof(FilterDefinitionXML)).Deserialize(reader);
      }
    }
  }
}
