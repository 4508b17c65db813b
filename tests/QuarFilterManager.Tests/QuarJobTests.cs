/*
 * Drives FilterManager and FilterHandler against quarantine and search-folder XML files that each
 * test writes through the Store helpers before it calls anything. Every test class in the
 * "Quarantine" collection shares one Store fixture, so xUnit runs them one after another and they
 * never overwrite each other's files. Counts starts a full folder count and then polls until it is
 * ready. The remaining tests cover snapshots, saving definitions, auto-purge lookups, the database
 * check, canned definitions and condition parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using MEC.ML.QuarFilterManager;
using SelraNix.ML.QSS;
using SelraNix.ML.QuarFilterManager;
using Xunit;
using static QuarFilterManager.Tests.Store;
using static Stubs.ProductSetup;

namespace QuarFilterManager.Tests
{
    /// <summary>
    /// The jobs of the filter manager against the quarantine store of the stand-in Backend.
    /// </summary>
    [Collection("Quarantine")]
    public class QuarJobTests
    {
        /// <summary>
        /// Ids of saved search folders. They differ from item ids, which Store.Item builds as
        /// "{00000000-...}" followed by the zero-padded short id.
        /// </summary>
        public const string AliceFolder = "{F0000000-0000-0000-0000-000000000001}";
        public const string OtherFolder = "{F0000000-0000-0000-0000-000000000002}";
        private readonly FilterManager manager = new FilterManager();

        /// <summary>
        /// Builds a spam filter definition: the caller sets its fields, and the definition is
        /// returned serialized, which is how folders and snapshot calls take it.
        /// </summary>
        public static string SpamFilter(Action<FilterDefinitionXML> set)
        {
            FilterDefinitionXML filter = new FilterDefinitionXML();
            set(filter);
            return FilterDefinitionXML.Serialize(filter);
        }

        /// <summary>
        /// TriggerFullFolderCount starts the count. This helper waits 500 ms and then polls every
        /// 100 ms, with no timeout, until IsFolderCounterReady fills in the final lists. It returns
        /// the saved folders first, then the special ones.
        /// </summary>
        public static List<SearchFolderCount> Counts(FilterManager manager)
        {
            List<SearchFolderCount> folders, special;
            manager.TriggerFullFolderCount(out folders, out special);
            Thread.Sleep(500);
            while (!manager.IsFolderCounterReady(out folders, out special))
            {
                Thread.Sleep(100);
            }
            return folders.Concat(special).ToList();
        }

        [Fact]
        public void SnapshotOfASavedFolderOrOfFilterXml()
        {
            // Items 1 and 3 belong to alice (user U1 by default) and item 2 to bob. Item 3 is
            // stored first but received later than item 1.
            Spam(Item(3, DateTime.Now.AddHours(-1)), Item(1, DateTime.Now.AddHours(-2)), Item(2, DateTime.Now.AddHours(-1), "U2", "bob@corp.local"));
            Folders(Folder(AliceFolder, "Alice", true, 7, string.Empty, SpamFilter(f => f.Recipients.Add("alice@corp.local"))));

            Assert.Equal(new[] { 1, 3 }, ShortIds(manager.GetSnapshot(AliceFolder, 10)));
            Assert.Equal(new[] { 2 }, ShortIds(manager.GetSnapshotWithXML(SpamFilter(f => f.Recipients.Add("bob@corp.local")), 10)));
            Assert.Equal(new[] { 3, 1 }, ShortIds(FilterHandler.GetSnapShotFromFilterWithoutSort(SpamFilter(f => f.Recipients.Add("alice@corp.local")), 10, true, 0)));
            // When the recipient list holds the "noaccesstogfimequarantine" marker, the call
            // returns null even though bob has a matching item.
            Assert.Null(manager.GetSnapshotWithXML(SpamFilter(f => f.Recipients.AddRange(new[] { "noaccesstogfimequarantine", "bob@corp.local" })), 10));
        }

        [Fact]
        public void FilterDefinitionIsReadAndSaved()
        {
            Folders(Folder(AliceFolder, "Alice", true, 7, string.Empty, SpamFilter(f => f.Recipients.Add("alice@corp.local"))));

            IQuarFilterDef definition = manager.GetFilterDefinition(AliceFolder);
            Assert.Equal("Alice", definition.FilterDisplayName);
            definition.FilterDisplayName = "Alice's spam";
            definition.AutoPurgeInterval = 14;
            definition.SpamFilterDefString = SpamFilter(f => f.Sender = "promo@deals.example");
            manager.SaveFilterDefinition(definition);

            IQuarFilterDef saved = manager.GetFilterDefinition(AliceFolder);
            Assert.Equal("Alice's spam", saved.FilterDisplayName);
            Assert.Equal(14, saved.AutoPurgeInterval);
            // The spam definition is read back through FilterHandler, not through the manager,
            // which shows that the save wrote it to the store.
            Assert.Equal("promo@deals.example", FilterDefinitionXML.Deserialize(FilterHandler.GetFilterDefString(AliceFolder)).Sender);
        }

        [Fact]
        public void FolderCountsOfSavedAndSpecialFolders()
        {
            // Spam: item 1 is alice's from a minute ago, item 2 is bob's from yesterday noon, item
            // 3 is alice's from 40 days ago. Malware: item 1 is from a minute ago, from virus@;
            // item 2 is from 12 days ago, from promo@.
            Spam(Item(1, DateTime.Now.AddMinutes(-1)), Item(2, DateTime.Today.AddDays(-1).AddHours(12), "U2", "bob@corp.local"), Item(3, DateTime.Today.AddDays(-40)));
            Malware(Item(1, DateTime.Now.AddMinutes(-1), "", sender: "virus@bad.example"), Item(2, DateTime.Today.AddDays(-12), "", sender: "promo@deals.example"));
            Folders(Folder(AliceFolder, "Alice", true, 7, Condition("ItemSender", "EQUAL", "promo@deals.example"), SpamFilter(f => f.Recipients.Add("alice@corp.local"))),
                Folder(OtherFolder, "Other", false, 0, string.Empty, string.Empty));

            Dictionary<string, SearchFolderCount> counts = Counts(manager).ToDictionary(c => c.FolderName);
            // Alice finds malware item 2 by its sender, and spam items 1 and 3 as her recipient,
            // with no date limit. Auto-purge is shown as "7 day(s)".
            Assert.Equal(new[] { "1", "2", "7 day(s)" }, new[] { counts["Alice"].MalwareCount, counts["Alice"].SpamCount, counts["Alice"].AutoPurge });
            // A folder with empty definitions reports "N/A" for both counts and "Disabled" for
            // auto-purge.
            Assert.Equal(new[] { "N/A", "N/A", "Disabled" }, new[] { counts["Other"].MalwareCount, counts["Other"].SpamCount, counts["Other"].AutoPurge });
            Assert.Equal(new[] { "1", "1" }, new[] { counts["Today"].MalwareCount, counts["Today"].SpamCount });
            Assert.Equal(new[] { "0", "1" }, new[] { counts["Yesterday"].MalwareCount, counts["Yesterday"].SpamCount });
            // Each "All ..." folder counts only its own store; the other count is "N/A".
            Assert.Equal(new[] { "2", "N/A" }, new[] { counts["All Malware and Content Items"].MalwareCount, counts["All Malware and Content Items"].SpamCount });
            Assert.Equal(new[] { "N/A", "3" }, new[] { counts["All Spam Items"].MalwareCount, counts["All Spam Items"].SpamCount });
        }

        [Fact]
        public void AutoPurgeFoldersAndTheirItems()
        {
            // Item 1 is alice's, two days old; item 2 is alice's, nine days old; item 3 is bob's,
            // 20 days old.
            Spam(Item(1, DateTime.Now.AddDays(-2)), Item(2, DateTime.Now.AddDays(-9)), Item(3, DateTime.Now.AddDays(-20), "U2", "bob@corp.local"));
            Folders(Folder(AliceFolder, "Alice", true, 7, string.Empty, SpamFilter(f => f.Recipients.Add("alice@corp.local"))),
                Folder(OtherFolder, "Other", false, 0, string.Empty, SpamFilter(f => f.Recipients.Add("bob@corp.local"))),
                Folder("today", "Today", true, 1, string.Empty, SpamFilter(f => { })));

            // Only Alice is returned. Other has auto-purge disabled, and the folder with id
            // "today" is left out even though its auto-purge is enabled.
            Assert.Equal(new[] { AliceFolder }, FilterHandler.GetSpamSearchFolders());
            // With a 7-day limit only item 2 qualifies: item 1 is too recent and item 3 is bob's.
            // Keys are full item ids.
            Assert.Equal(new[] { "{00000000-0000-0000-0000-000000000002}" }, FilterHandler.GetItemIdsForFilter(AliceFolder, 7).Select(i => i.Key));
            // An unknown folder id gives null, not an empty list.
            Assert.Null(FilterHandler.GetItemIdsForFilter("{F0000000-0000-0000-0000-000000000009}", 7));
        }

        [Fact]
        public void DatabaseCheckFailsOnlyOnAFatalError()
        {
            Spam(Item(1, DateTime.Now));
            // A valid store passes. A truncated quarantine.xml makes the check fail.
            Assert.True(manager.CheckESEDatabase());

            File.WriteAllText(Path.Combine(SpamFolder, "quarantine.xml"), "<Quarantine><Item");
            Assert.False(manager.CheckESEDatabase());

            // A missing store folder is not treated as fatal. The finally block moves the folder
            // back so later tests in the collection still find it.
            Directory.Move(SpamFolder, SpamFolder + ".moved");
            try
            {
                Assert.True(manager.CheckESEDatabase());
            }
            finally
            {
                Directory.Move(SpamFolder + ".moved", SpamFolder);
            }
        }

        [Fact]
        public void CannedDefinitionsAndSpecialFolders()
        {
            // The quarantine store's own filter manager creates the blank definitions that
            // getCannedFilterDefinition fills in.
            IQuarFilterManager store = Common.GetQuarantineStoreInstance().getQuarFilterManager();
            Func<string, XmlElement> canned = id =>
            {
                IQuarFilterDef definition;
                store.createFilterDef(out definition);
                FilterHandler.getCannedFilterDefinition(id, ref definition);
                Assert.False(definition.AutoPurgeEnabled);
                XmlDocument document = new XmlDocument();
                document.LoadXml(definition.FilterDefString);
                return document.DocumentElement;
            };
            // The Data text of a condition is base64 of UTF-16 text, the same encoding
            // Store.Condition writes.
            Func<XmlNode, string> data = node => Encoding.Unicode.GetString(Convert.FromBase64String(node.SelectSingleNode("Data").InnerText));
            // Canned dates are compared as MM/dd/yyyy in the invariant culture.
            string today = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            Assert.Equal(today, data(canned("today")));
            Assert.Equal(DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), data(canned("yesterday")));
            XmlElement allItems = canned("allitems");
            // "allitems" is an AND group with no conditions, so it matches every item.
            Assert.Equal(new[] { "complex", "AND", "0" }, new[] { allItems.GetAttribute("type"), allItems.GetAttribute("operator"), allItems.SelectNodes("Conditions/Condition").Count.ToString() });
            XmlElement thisWeek = canned("thisweek");
            XmlNodeList week = thisWeek.SelectNodes("Conditions/Condition");
            Assert.Equal("AND", thisWeek.GetAttribute("operator"));
            // "thisweek" is a range: a GTE lower bound, then an LTE upper bound whose date is
            // today.
            Assert.Equal(new[] { "GTE", "LTE" }, week.Cast<XmlNode>().Select(c => c.SelectSingleNode("Operator").Attributes["type"].Value));
            Assert.Equal(today, data(week[1]));

            // The check is case-sensitive, so "Today" does not match, and null gives false instead
            // of an error.
            Assert.True(Common.isSpecialFolderCase("thisweek"));
            Assert.False(Common.isSpecialFolderCase("Today"));
            Assert.False(Common.isSpecialFolderCase(null));
        }

        [Fact]
        public void ParserWalksSimpleAndComplexNodes()
        {
            XmlDocument document = new XmlDocument();
            // An OR group holding a simple condition and a nested AND group; parsing it must
            // finish without an exception.
            document.LoadXml("<Condition type=\"complex\" operator=\"OR\"><Conditions>" + Condition("ItemSubject", "EQUAL", "x") +
                "<Condition type=\"complex\" operator=\"AND\"><Conditions>" + Condition("ItemSender", "GTE", "y") + "</Conditions></Condition></Conditions></Condition>");
            new XMLParser().ParseNode(document.DocumentElement);

            document.LoadXml("<Condition type=\"complex\" operator=\"OR\"><Conditions><Condition type=\"simple\"><Field name=\"A\" /><Operator type=\"EQUAL\" /><Data>not base64!</Data></Condition></Conditions></Condition>");
            // Data that is not valid base64 makes ParseNode throw a FormatException, which is not
            // caught.
            Assert.Throws<FormatException>(() => new XMLParser().ParseNode(document.DocumentElement));
        }
    }
}
