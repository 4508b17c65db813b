// Stand-in for the product's quarantine store, which the Backend service serves over .NET
// remoting: the spam quarantine (SelraNix.ML.Quar: snapshots of the items that filters select,
// recipients' user ids, store information) over the file quarantine.xml in the antispam quarantine
// folder (the QuarantinePath of the Attendant's antispam settings), and the malware quarantine
// store (SelraNix.ML.QSS: saved search folder definitions in Data/SearchFolders.xml, and the items
// that a definition's conditions select) over quarantine.xml in the Backend's QuarStorePath
// folder. A store file that cannot be read is a fatal database error (ESE.JetException).
namespace ESE
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class JetException : Exception
    {
        public JetException(string message, bool fatal)
            : base(message)
        {
            Fatal = fatal;
        }

        protected JetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Fatal = info.GetBoolean("Fatal");
        }

        public bool Fatal { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Fatal", Fatal);
        }
    }
}

namespace SelraNix.ML.Quar.Base
{
    using System;

    /// <summary>
    /// A condition on one item field: a value, or the range from Value to Value2.
    /// </summary>
    [Serializable]
    public class Filter
    {
        public Filter(string fieldName, string value, string value2)
        {
            FieldName = fieldName;
            Value = value;
            Value2 = value2;
        }

        public string FieldName { get; set; }

        public string Value { get; set; }

        public string Value2 { get; set; }
    }
}

namespace SelraNix.ML.Quar
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using SelraNix.ML.Quar.Base;

    public interface IQuar
    {
        IQuarSnapshot GetQuarSnapshot(int itemsPerPage);

        string GetUserId(string recipient);

        void ExecCommand(string command, object parameter, object options, ref object result);
    }

    public interface IQuarSnapshot
    {
        bool RetrieveItemIds { get; set; }

        int TotalItems { get; }

        void Generate(string sortField);

        void Generate(Filter filter);

        void Generate(Filter[] filters, Filter skipFilter);

        void SortByShortId();

        List<KeyValuePair<string, DateTime>> GetIDList();
    }

    /// <summary>
    /// What the store tells of itself through ExecCommand("quarinfo").
    /// </summary>
    public interface IQuarInfo
    {
    }

    public static class QuarSnapshot
    {
        /// <summary>
        /// Adds to the snapshot the items that meet every filter of any one group.
        /// </summary>
        public static void GenerateSnapshotANDGroup(IQuarSnapshot snapshot, List<Filter[]> groups)
        {
            foreach (Filter[] group in groups)
            {
                snapshot.Generate(group, null);
            }
        }
    }

    /// <summary>
    /// One quarantined item of a store file.
    /// </summary>
    internal class QuarItem
    {
        public string Id;
        public int ShortId;
        public string User;
        public string[] Recipients;
        public DateTime Received;
        public string Server;
        public string Module;
        public string Subject;
        public string Sender;

        /// <summary>
        /// Reads the items and users of a store file (&lt;Quarantine&gt; with &lt;User Id Address&gt;
        /// and &lt;Item&gt; elements); a missing file is an empty store, a missing folder an error.
        /// </summary>
        public static XElement Load(string folder)
        {
            if (!Directory.Exists(folder))
            {
                throw new ESE.JetException(string.Format("JET_errInvalidPath: the store folder {0} does not exist", folder), false);
            }
            string file = Path.Combine(folder, "quarantine.xml");
            if (!File.Exists(file))
            {
                return new XElement("Quarantine");
            }
            try
            {
                return XDocument.Load(file).Root;
            }
            catch (Exception ex)
            {
                throw new ESE.JetException(string.Format("JET_errDatabaseCorrupted: {0} cannot be read ({1})", file, ex.Message), true);
            }
        }

        public static List<QuarItem> Items(XElement store)
        {
            return store.Elements("Item").Select(e => new QuarItem
            {
                Id = (string)e.Attribute("Id"),
                ShortId = (int)e.Attribute("ShortId"),
                User = (string)e.Attribute("User") ?? string.Empty,
                Recipients = ((string)e.Attribute("Recipients") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                Received = DateTime.Parse((string)e.Attribute("Received"), CultureInfo.InvariantCulture),
                Server = (string)e.Attribute("Server") ?? string.Empty,
                Module = (string)e.Attribute("Module") ?? string.Empty,
                Subject = (string)e.Attribute("Subject") ?? string.Empty,
                Sender = (string)e.Attribute("Sender") ?? string.Empty,
            }).ToList();
        }

        /// <summary>
        /// The value of an item field by its filter name.
        /// </summary>
        public string Field(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "itemuser":
                    return User;
                case "itemservername":
                    return Server;
                case "itemmodule":
                    return Module;
                case "itemsubject":
                    return Subject;
                case "itemsender":
                    return Sender;
                case "itemrecipients":
                    return string.Join(";", Recipients);
                default:
                    throw new ArgumentException("The store has no item field " + name);
            }
        }

        /// <summary>
        /// Whether the item meets a snapshot filter.
        /// </summary>
        public bool Meets(Filter filter)
        {
            switch (filter.FieldName.ToLowerInvariant())
            {
                case "itemdtrec":
                    return Received >= DateTime.Parse(filter.Value, CultureInfo.InvariantCulture) && Received <= DateTime.Parse(filter.Value2, CultureInfo.InvariantCulture);
                case "itemage":
                    return Received <= DateTime.Now.AddDays(-int.Parse(filter.Value));
                case "itemrecipients":
                    Regex pattern = new Regex("^" + Regex.Escape(filter.Value).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                    return Recipients.Any(r => pattern.IsMatch(r));
                case "itemsubject":
                case "itemsender":
                    return Field(filter.FieldName).IndexOf(filter.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                default:
                    return string.Equals(Field(filter.FieldName), filter.Value, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// The spam quarantine of the Backend service.
    /// </summary>
    public class Quar : MarshalByRefObject, IQuar
    {
        /// <summary>
        /// The antispam quarantine folder, from the Attendant's antispam settings.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "Attendant", "Data", "Antispam.xml");
                return (string)XDocument.Load(settings).Root.Element("QuarantinePath");
            }
        }

        public IQuarSnapshot GetQuarSnapshot(int itemsPerPage)
        {
            return new Snapshot(QuarItem.Items(QuarItem.Load(Folder)), itemsPerPage);
        }

        /// <summary>
        /// The id of the store's user with that address, or an empty string.
        /// </summary>
        public string GetUserId(string recipient)
        {
            return QuarItem.Load(Folder).Elements("User")
                .Where(u => string.Equals((string)u.Attribute("Address"), recipient, StringComparison.OrdinalIgnoreCase))
                .Select(u => (string)u.Attribute("Id"))
                .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// "quarinfo" gives the store's information, from both store files.
        /// </summary>
        public void ExecCommand(string command, object parameter, object options, ref object result)
        {
            if (command == "quarinfo")
            {
                int items = QuarItem.Items(QuarItem.Load(Folder)).Count + QuarItem.Items(QuarItem.Load(ConfigurationManager.AppSettings["QuarStorePath"])).Count;
                result = new QuarInfo(items);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    [Serializable]
    public class QuarInfo : IQuarInfo
    {
        internal QuarInfo(int numberItems)
        {
            NumberItems = numberItems;
        }

        public int NumberItems { get; private set; }
    }

    /// <summary>
    /// The items that the generations so far selected, each once.
    /// </summary>
    public class Snapshot : MarshalByRefObject, IQuarSnapshot, IDisposable
    {
        private readonly List<QuarItem> store;
        private List<QuarItem> items = new List<QuarItem>();

        internal Snapshot(List<QuarItem> store, int itemsPerPage)
        {
            this.store = store;
            ItemsPerPage = itemsPerPage;
        }

        public int ItemsPerPage { get; private set; }

        public bool RetrieveItemIds { get; set; }

        public int TotalItems
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Takes every item, in the order of the field.
        /// </summary>
        public void Generate(string sortField)
        {
            items = store.ToList();
            if (string.Equals(sortField, "itemidshort", StringComparison.OrdinalIgnoreCase))
            {
                SortByShortId();
            }
        }

        public void Generate(Filter filter)
        {
            Add(store.Where(i => i.Meets(filter)));
        }

        public void Generate(Filter[] filters, Filter skipFilter)
        {
            Add(store.Where(i => filters.Where(f => f != skipFilter).All(f => i.Meets(f))));
        }

        public void SortByShortId()
        {
            items = items.OrderBy(i => i.ShortId).ToList();
        }

        /// <summary>
        /// The ids and dates of the items; empty unless item ids are retrieved.
        /// </summary>
        public List<KeyValuePair<string, DateTime>> GetIDList()
        {
            return RetrieveItemIds ? items.Select(i => new KeyValuePair<string, DateTime>(i.Id, i.Received)).ToList() : new List<KeyValuePair<string, DateTime>>();
        }

        public void Dispose()
        {
            items.Clear();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Add(IEnumerable<QuarItem> selected)
        {
            items.AddRange(selected.Where(i => !items.Contains(i)));
        }
    }
}

namespace SelraNix.ML.QSS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using SelraNix.ML.Quar;

    public enum QSSRESULT
    {
        QSS_OK = 0,
        QSS_NOTFOUND = 1,
    }

    public enum FILTEROPERATORS
    {
        EQUAL,
        GTE,
        LTE,
    }

    public enum EXPRESSIONOPERATORS
    {
        AND,
        OR,
    }

    public interface IQuarantineStore
    {
        IQuarFilterManager getQuarFilterManager();
    }

    public interface IQuarFilterManager
    {
        QSSRESULT getFilterDefList(out Hashtable filterDefs);

        QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef);

        QSSRESULT saveFilterDef(IQuarFilterDef filterDef);

        QSSRESULT createFilterDef(out IQuarFilterDef filterDef);

        IQuarSnapShotFromFilter getQuarSnapShotFromFilter(IQuarFilterDef filterDef, string sortField, int itemsPerPage);
    }

    public interface IQuarFilterDef
    {
        string FilterId { get; }

        string FilterDisplayName { get; set; }

        bool AutoPurgeEnabled { get; set; }

        int AutoPurgeInterval { get; set; }

        /// <summary>
        /// The conditions on malware items, as written by QuarSimpleFilter and QuarComplexFilter.
        /// </summary>
        string FilterDefString { get; set; }

        /// <summary>
        /// The spam filter of the folder, a serialized filter definition of the web interface.
        /// </summary>
        string SpamFilterDefString { get; set; }
    }

    public interface IQuarSnapShotFromFilter
    {
        QSSRESULT getNumPages(ref int numPages);
    }

    /// <summary>
    /// A condition on one field: &lt;Condition type="simple"&gt; holding &lt;Field name&gt;,
    /// &lt;Operator type&gt; and &lt;Data&gt;, the value as Base64 of its UTF-16 text.
    /// </summary>
    public class QuarSimpleFilter
    {
        private readonly string fieldName;
        private readonly FILTEROPERATORS filterOperator;
        private readonly string data;

        public QuarSimpleFilter(string fieldName, FILTEROPERATORS filterOperator, string data)
        {
            this.fieldName = fieldName;
            this.filterOperator = filterOperator;
            this.data = data;
        }

        public void SaveToFilterDef(IQuarFilterDef filterDef)
        {
            filterDef.FilterDefString = ToXml().ToString(SaveOptions.DisableFormatting);
        }

        internal XElement ToXml()
        {
            return new XElement("Condition", new XAttribute("type", "simple"),
                new XElement("Field", new XAttribute("name", fieldName)),
                new XElement("Operator", new XAttribute("type", filterOperator.ToString())),
                new XElement("Data", Convert.ToBase64String(Encoding.Unicode.GetBytes(data))));
        }
    }

    /// <summary>
    /// Conditions joined by an operator: &lt;Condition type="complex" operator&gt; holding
    /// &lt;Conditions&gt;.
    /// </summary>
    public class QuarComplexFilter
    {
        private readonly EXPRESSIONOPERATORS expressionOperator;
        private readonly List<QuarSimpleFilter> conditions = new List<QuarSimpleFilter>();

        public QuarComplexFilter(EXPRESSIONOPERATORS expressionOperator)
        {
            this.expressionOperator = expressionOperator;
        }

        public void addCondition(QuarSimpleFilter condition)
        {
            conditions.Add(condition);
        }

        public void SaveToFilterDef(IQuarFilterDef filterDef)
        {
            filterDef.FilterDefString = new XElement("Condition", new XAttribute("type", "complex"), new XAttribute("operator", expressionOperator.ToString()),
                new XElement("Conditions", conditions.Select(c => c.ToXml()))).ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// The malware quarantine store of the Backend service.
    /// </summary>
    public class QuarantineStore : MarshalByRefObject, IQuarantineStore
    {
        public IQuarFilterManager getQuarFilterManager()
        {
            return new QuarFilterManager();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class QuarFilterManager : MarshalByRefObject, IQuarFilterManager
    {
        private static readonly object FileLock = new object();

        private static string FoldersFile
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Data", "SearchFolders.xml")); }
        }

        public QSSRESULT getFilterDefList(out Hashtable filterDefs)
        {
            filterDefs = new Hashtable();
            foreach (QuarFilterDef def in Folders().Root.Elements("Folder").Select(f => new QuarFilterDef(f)))
            {
                filterDefs[def.FilterId] = def;
            }
            return QSSRESULT.QSS_OK;
        }

        public QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef)
        {
            XElement folder = Folders().Root.Elements("Folder").FirstOrDefault(f => (string)f.Attribute("Id") == filterId);
            filterDef = folder == null ? null : new QuarFilterDef(folder);
            return folder == null ? QSSRESULT.QSS_NOTFOUND : QSSRESULT.QSS_OK;
        }

        public QSSRESULT saveFilterDef(IQuarFilterDef filterDef)
        {
            lock (FileLock)
            {
                XDocument folders = Folders();
                folders.Root.Elements("Folder").Where(f => (string)f.Attribute("Id") == filterDef.FilterId).Remove();
                folders.Root.Add(new XElement("Folder",
                    new XAttribute("Id", filterDef.FilterId),
                    new XAttribute("Name", filterDef.FilterDisplayName ?? string.Empty),
                    new XAttribute("AutoPurge", filterDef.AutoPurgeEnabled),
                    new XAttribute("AutoPurgeInterval", filterDef.AutoPurgeInterval),
                    new XElement("FilterDefString", filterDef.FilterDefString ?? string.Empty),
                    new XElement("SpamFilterDefString", filterDef.SpamFilterDefString ?? string.Empty)));
                folders.Save(FoldersFile);
            }
            return QSSRESULT.QSS_OK;
        }

        public QSSRESULT createFilterDef(out IQuarFilterDef filterDef)
        {
            filterDef = new QuarFilterDef(Guid.NewGuid().ToString("B"));
            return QSSRESULT.QSS_OK;
        }

        /// <summary>
        /// The malware items that the definition's conditions select, in pages of the size given.
        /// </summary>
        public IQuarSnapShotFromFilter getQuarSnapShotFromFilter(IQuarFilterDef filterDef, string sortField, int itemsPerPage)
        {
            XElement condition = string.IsNullOrEmpty(filterDef.FilterDefString) ? null : XElement.Parse(filterDef.FilterDefString);
            List<QuarItem> items = QuarItem.Items(QuarItem.Load(ConfigurationManager.AppSettings["QuarStorePath"]));
            return new SnapShotFromFilter(items.Count(i => condition == null || Meets(i, condition)), itemsPerPage);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static XDocument Folders()
        {
            lock (FileLock)
            {
                return File.Exists(FoldersFile) ? XDocument.Load(FoldersFile) : new XDocument(new XElement("SearchFolders"));
            }
        }

        private static bool Meets(QuarItem item, XElement condition)
        {
            if ((string)condition.Attribute("type") == "complex")
            {
                IEnumerable<bool> results = condition.Element("Conditions").Elements().Select(c => Meets(item, c));
                return (string)condition.Attribute("operator") == "OR" ? results.Any(r => r) : results.All(r => r);
            }
            string field = (string)condition.Element("Field").Attribute("name");
            string data = Encoding.Unicode.GetString(Convert.FromBase64String(condition.Element("Data").Value));
            int order = field == "ItemDeliveryDatePart"
                ? item.Received.Date.CompareTo(DateTime.ParseExact(data, "MM/dd/yyyy", CultureInfo.InvariantCulture))
                : string.Compare(item.Field(field), data, StringComparison.OrdinalIgnoreCase);
            switch ((string)condition.Element("Operator").Attribute("type"))
            {
                case "GTE":
                    return order >= 0;
                case "LTE":
                    return order <= 0;
                default:
                    return order == 0;
            }
        }
    }

    public class QuarFilterDef : MarshalByRefObject, IQuarFilterDef
    {
        internal QuarFilterDef(string filterId)
        {
            FilterId = filterId;
        }

        internal QuarFilterDef(XElement folder)
        {
            FilterId = (string)folder.Attribute("Id");
            FilterDisplayName = (string)folder.Attribute("Name");
            AutoPurgeEnabled = (bool)folder.Attribute("AutoPurge");
            AutoPurgeInterval = (int)folder.Attribute("AutoPurgeInterval");
            FilterDefString = (string)folder.Element("FilterDefString");
            SpamFilterDefString = (string)folder.Element("SpamFilterDefString");
        }

        public string FilterId { get; private set; }

        public string FilterDisplayName { get; set; }

        public bool AutoPurgeEnabled { get; set; }

        public int AutoPurgeInterval { get; set; }

        public string FilterDefString { get; set; }

        public string SpamFilterDefString { get; set; }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class SnapShotFromFilter : MarshalByRefObject, IQuarSnapShotFromFilter, IDisposable
    {
        private readonly int items;
        private readonly int itemsPerPage;

        internal SnapShotFromFilter(int items, int itemsPerPage)
        {
            this.items = items;
            this.itemsPerPage = itemsPerPage < 1 ? 1 : itemsPerPage;
        }

        public QSSRESULT getNumPages(ref int numPages)
        {
            numPages = (items + itemsPerPage - 1) / itemsPerPage;
            return QSSRESULT.QSS_OK;
        }

        public void Dispose()
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
