/*
 * Pins down the matching rules behind snapshots and folder counts: how sender, subject, recipient,
 * server, date range and item-age filters combine, the default page size, where the week starts,
 * and how a failed query is shown. Each test writes its own store contents first. It shares the
 * Store fixture and helpers with QuarJobTests through the same collection.
 */
using System;
using System.Linq;
using MEC.ML.QuarFilterManager;
using SelraNix.ML.Quar;
using Xunit;
using static QuarFilterManager.Tests.QuarJobTests;
using static QuarFilterManager.Tests.Store;
using static Stubs.ProductSetup;

namespace QuarFilterManager.Tests
{
    /// <summary>
    /// The rules the snapshots and folder counts rest on.
    /// </summary>
    [Collection("Quarantine")]
    public class QuarRuleTests
    {
        /// <summary>
        /// Takes a sorted snapshot of up to 10 items per page. itemAge is passed through, with 0
        /// for no age limit.
        /// </summary>
        private static int[] Snapshot(Action<FilterDefinitionXML> set, int itemAge = 0)
        {
            return ShortIds(FilterHandler.GetSnapShotFromFilter(SpamFilter(set), 10, true, itemAge));
        }

        [Fact]
        public void WithoutRecipientsTheFilterFieldsPickTheGeneration()
        {
            DateTime hour = DateTime.Now.AddHours(-1);
            Spam(Item(3, hour, subject: "Invoice 3"), Item(1, hour, sender: "billing@vendor.example", subject: "Invoice 1"), Item(2, hour, sender: "billing@vendor.example", subject: "Hello"),
                Item(4, hour, "U2", "bob@corp.local", server: "", sender: "billing@vendor.example", subject: "Invoice 4"));

            // The store order is 3,1,2,4, but with equal receive times the sorted result comes out
            // in short-id order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Snapshot(f => { }));
            Assert.Equal(new[] { 1, 2, 4 }, Snapshot(f => f.Sender = "billing@vendor.example"));
            // Sender and subject must both match. The subject match ignores case and accepts a
            // partial word, so "invoice" finds "Invoice 1". Item 4 is found even though its server
            // is empty.
            Assert.Equal(new[] { 1, 4 }, Snapshot(f => { f.Sender = "billing@vendor.example"; f.Subject = "invoice"; }));
            Assert.Equal(new[] { 1, 3, 4 }, Snapshot(f => f.Subject = "invoice"));
        }

        [Fact]
        public void EachRecipientMakesAGroupWithTheSharedFilters()
        {
            DateTime hour = DateTime.Now.AddHours(-1);
            Spam(Item(1, hour, "U1", subject: "Invoice"), Item(2, hour, "U1", subject: "Hello"), Item(3, hour, "U2", "bob@corp.local", subject: "Invoice"),
                Item(4, hour, "U3", "carol@corp.local", subject: "Invoice"), Item(5, hour, "U2", "bob@corp.local;boss@corp.local", subject: "Other"));

            // Each recipient is combined with the shared subject filter, and the recipients are
            // ORed: alice's invoice 1 and bob's invoice 3. Items 2 and 5 fail the subject.
            Assert.Equal(new[] { 1, 3 }, Snapshot(f => { f.Recipients.AddRange(new[] { "bob@corp.local", "alice@corp.local" }); f.Subject = "invoice"; }));
            // A recipient wildcard matches item 5 as well, where bob is one of two recipients in
            // its list.
            Assert.Equal(new[] { 3, 5 }, Snapshot(f => f.Recipients.Add("bo*")));
            // Item 4 is addressed to carol under user U3, which has no User entry in the spam
            // store, and nothing is found.
            Assert.Empty(Snapshot(f => f.Recipients.Add("carol@corp.local")));
        }

        [Fact]
        public void TheLocalMachineAlsoFindsItemsWithoutAServer()
        {
            DateTime hour = DateTime.Now.AddHours(-1);
            Spam(Item(1, hour, server: Environment.MachineName), Item(2, hour, server: ""), Item(3, hour, server: "EXCH01"), Item(4, hour, server: "", sender: "other@mail.example"));

            Assert.Equal(new[] { 3 }, Snapshot(f => f.ServerName = "EXCH01"));
            // The server name is compared without case. When it names this machine, items with an
            // empty server are included too.
            Assert.Equal(new[] { 1, 2, 4 }, Snapshot(f => f.ServerName = Environment.MachineName.ToLowerInvariant()));
            Assert.Equal(new[] { 1, 2 }, Snapshot(f => { f.ServerName = Environment.MachineName; f.Sender = "promo@deals.example"; }));
            // A partial sender such as "promo" still matches when it is combined with a recipient
            // and the local server.
            Assert.Equal(new[] { 1, 2 }, Snapshot(f => { f.ServerName = Environment.MachineName; f.Recipients.Add("alice@corp.local"); f.Sender = "promo"; }));
        }

        [Fact]
        public void PageSizeBelowOneIsTen()
        {
            Spam(Item(1, DateTime.Now));
            // A page size of 0 or -3 becomes 10, in both the sorted and unsorted calls; 25 is kept
            // as given.
            Assert.Equal(10, ((Snapshot)FilterHandler.GetSnapShotFromFilter(SpamFilter(f => { }), 0, true, 0)).ItemsPerPage);
            Assert.Equal(10, ((Snapshot)FilterHandler.GetSnapShotFromFilterWithoutSort(SpamFilter(f => { }), -3, true, 0)).ItemsPerPage);
            Assert.Equal(25, ((Snapshot)FilterHandler.GetSnapShotFromFilter(SpamFilter(f => { }), 25, true, 0)).ItemsPerPage);
        }

        [Fact]
        public void DateRangesAndItemAge()
        {
            DateTime today = DateTime.Today;
            Spam(Item(1, today.AddHours(-1)), Item(2, today.AddDays(-3)), Item(3, today.AddDays(-10)), Item(4, today.AddMonths(-1).AddDays(1)), Item(5, today.AddMonths(-1).AddDays(-1)));

            // The custom range runs from 11 to 2 days ago. That takes items 2 (3 days) and 3 (10
            // days), and leaves out item 1 from an hour before today.
            Assert.Equal(new[] { 2, 3 }, Snapshot(f => { f.UseCustomDateRange = true; f.StartDate = today.AddDays(-11); f.EndDate = today.AddDays(-2); }));
            Assert.Equal(new[] { 1 }, Snapshot(f => f.CustomDateRange = CustomDateRange.Yesterday));
            Assert.Equal(new[] { 1, 2 }, Snapshot(f => f.CustomDateRange = CustomDateRange.LastWeek));
            // LastMonth takes item 4, a day inside one month, but not item 5, a day beyond it.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Snapshot(f => f.CustomDateRange = CustomDateRange.LastMonth));
            // An item age of 5 keeps only items at least that old (3, 4 and 5). An empty Subject
            // adds no condition.
            Assert.Equal(new[] { 3, 4, 5 }, Snapshot(f => f.Subject = string.Empty, itemAge: 5));
        }

        [Fact]
        public void ThisWeekRunsFromMonday()
        {
            // Steps back to the latest Monday, which is today if today is Monday.
            DateTime monday = DateTime.Today;
            while (monday.DayOfWeek != DayOfWeek.Monday)
            {
                monday = monday.AddDays(-1);
            }
            // One item just after Monday midnight and one from Sunday noon, in both stores.
            Spam(Item(1, monday.AddSeconds(30)), Item(2, monday.AddHours(-12)));
            Malware(Item(1, monday.AddSeconds(30)), Item(2, monday.AddHours(-12)));
            // With no saved folders, only the special folders are counted.
            Folders();

            SearchFolderCount thisWeek = Counts(new FilterManager()).Single(c => c.FolderID == "thisweek");
            Assert.Equal(new[] { "1", "1" }, new[] { thisWeek.MalwareCount, thisWeek.SpamCount });
        }

        [Fact]
        public void AFailedQueryCountsAsNotAvailable()
        {
            Spam(Item(1, DateTime.Now));
            Malware(Item(1, DateTime.Now));
            // In the first folder the malware condition is not valid XML; in the second the spam
            // definition is not.
            Folders(Folder(AliceFolder, "Broken malware", false, 0, "<Condition", SpamFilter(f => { })),
                Folder(OtherFolder, "Broken spam", false, 0, Condition("ItemSender", "EQUAL", "promo@deals.example"), "<FilterDefinitionXML"));

            var counts = Counts(new FilterManager()).ToDictionary(c => c.FolderName);
            // Each store's query fails on its own: the broken side shows "N/A" while the other
            // side still counts its match.
            Assert.Equal(new[] { "N/A", "1" }, new[] { counts["Broken malware"].MalwareCount, counts["Broken malware"].SpamCount });
            Assert.Equal(new[] { "1", "N/A" }, new[] { counts["Broken spam"].MalwareCount, counts["Broken spam"].SpamCount });
        }
    }
}
