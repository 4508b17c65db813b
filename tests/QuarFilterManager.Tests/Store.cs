using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Stubs;
using Xunit;

namespace QuarFilterManager.Tests
{
    /// <summary>
    /// The stand-in product, installed and running once for these tests, and the contents of its
    /// quarantine stores and saved search folders, which each test writes for itself.
    /// </summary>
    public class Store
    {
        public static readonly string Product = ProductSetup.DefaultFolder;

        public Store()
        {
            ProductSetup.Install(Product, "2013", false);
            ProductSetup.StartServices();
        }

        public static string SpamFolder
        {
            get { return Path.Combine(Product, "Antispam", "Quarantine"); }
        }

        public static string MalwareFolder
        {
            get { return Path.Combine(Product, "EmailSecurity", "QuarStoreFB"); }
        }

        /// <summary>
        /// An item of a store file.
        /// </summary>
        public static XElement Item(int shortId, DateTime received, string user = "U1", string recipients = "alice@corp.local", string server = "EXCH01",
            string module = "2", string subject = "Offer", string sender = "promo@deals.example")
        {
            return ProductSetup.Item("{00000000-0000-0000-0000-" + shortId.ToString("D12") + "}", shortId, user, recipients, received, server, module, subject, sender);
        }

        /// <summary>
        /// The spam store, with the users alice@corp.local (U1) and bob@corp.local (U2).
        /// </summary>
        public static void Spam(params XElement[] items)
        {
            new XElement("Quarantine",
                new XElement("User", new XAttribute("Id", "U1"), new XAttribute("Address", "alice@corp.local")),
                new XElement("User", new XAttribute("Id", "U2"), new XAttribute("Address", "bob@corp.local")),
                items).Save(Path.Combine(SpamFolder, "quarantine.xml"));
        }

        public static void Malware(params XElement[] items)
        {
            new XElement("Quarantine", items).Save(Path.Combine(MalwareFolder, "quarantine.xml"));
        }

        public static void Folders(params XElement[] folders)
        {
            new XElement("SearchFolders", folders).Save(Path.Combine(Product, "Backend", "Data", "SearchFolders.xml"));
        }

        /// <summary>
        /// A simple malware condition as the store keeps it.
        /// </summary>
        public static string Condition(string field, string op, string data)
        {
            return new XElement("Condition", new XAttribute("type", "simple"), new XElement("Field", new XAttribute("name", field)),
                new XElement("Operator", new XAttribute("type", op)), new XElement("Data", Convert.ToBase64String(Encoding.Unicode.GetBytes(data))))
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The short ids of a snapshot's items, in order.
        /// </summary>
        public static int[] ShortIds(SelraNix.ML.Quar.IQuarSnapshot snapshot)
        {
            return snapshot.GetIDList().Select(i => int.Parse(i.Key.Substring(25, 12))).ToArray();
        }
    }

    [CollectionDefinition("Quarantine")]
    public class QuarantineCollection : ICollectionFixture<Store>
    {
    }
}
