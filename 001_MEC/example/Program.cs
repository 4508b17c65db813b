/*
 * Runs a fixed series of quarantine queries and filter-manager calls in order and prints each
 * result to the console. Each query is a lambda handed to Show, which runs it inside Step, so a
 * failing call prints its message and the run moves on. Filter builds the XML filter strings that
 * most queries send. The folder id chosen at the start is shared by the snapshot, definition,
 * auto-purge and special-folder steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using MEC.ML.QuarFilterManager;
using SelraNix.ML.QSS;
using SelraNix.ML.Quar;
using SelraNix.ML.QuarFilterManager;

namespace QuarFilterManager.Example
{
    /// <summary>
    /// Does what the quarantine web interface does with the filter manager, against the Backend
    /// whose URLs RemotingClientSettings.xml gives, and prints the results.
    ///   QuarFilterManager.Example.exe [saved folder id]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            FilterManager manager = new FilterManager();
            // The first search folder is the default, and FirstOrDefault leaves folderId null when
            // the list is empty; the later steps then pass null along. This call is outside any
            // Step, so if GetSpamSearchFolders throws, Main stops here.
            string folderId = args.Length > 0 ? args[0] : FilterHandler.GetSpamSearchFolders().FirstOrDefault();

            // Each query is passed as a lambda rather than as its result, so the call happens
            // inside Step's try block.
            Show("GetSnapshot(" + folderId + ")", () => manager.GetSnapshot(folderId, 10));
            Show("recipients alice, bob", () => manager.GetSnapshotWithXML(Filter(f => f.Recipients.AddRange(new[] { "alice@corp.local", "bob@corp.local" })), 10));
            Show("recipient pattern bob*", () => manager.GetSnapshotWithXML(Filter(f => f.Recipients.Add("bob*")), 10));
            Show("no-access marker", () => manager.GetSnapshotWithXML(Filter(f => f.Recipients.Add("noaccesstogfimequarantine")), 10));
            // Start is midnight two days ago and end is the current time: run at 15:00 on the
            // 10th, the range is the 8th at 00:00 to the 10th at 15:00.
            Show("custom dates, last 2 days", () => manager.GetSnapshotWithXML(Filter(f => { f.UseCustomDateRange = true; f.StartDate = DateTime.Today.AddDays(-2); f.EndDate = DateTime.Now; }), 10));
            // These set CustomDateRange without UseCustomDateRange; in the enum LastWeek holds -7
            // and LastMonth holds 1.
            Show("last week", () => manager.GetSnapshotWithXML(Filter(f => f.CustomDateRange = CustomDateRange.LastWeek), 10));
            Show("last month", () => manager.GetSnapshotWithXML(Filter(f => f.CustomDateRange = CustomDateRange.LastMonth), 10));
            Show("server EXCH01", () => manager.GetSnapshotWithXML(Filter(f => f.ServerName = "EXCH01"), 10));
            Show("server " + Environment.MachineName + " (this machine)", () => manager.GetSnapshotWithXML(Filter(f => f.ServerName = Environment.MachineName), 10));
            Show("module 2", () => manager.GetSnapshotWithXML(Filter(f => f.Plugin = "2"), 10));
            Show("subject invoice", () => manager.GetSnapshotWithXML(Filter(f => f.Subject = "invoice"), 10));
            Show("sender billing@vendor.example", () => manager.GetSnapshotWithXML(Filter(f => f.Sender = "billing@vendor.example"), 10));
            // These two call the static FilterHandler directly instead of the manager; Filter(f =>
            // { }) serializes a definition with every field left at its default.
            Show("older than 7 days", () => FilterHandler.GetSnapShotFromFilter(Filter(f => { }), 10, true, 7));
            Show("without sorting, recipient bob", () => FilterHandler.GetSnapShotFromFilterWithoutSort(Filter(f => f.Recipients.Add("bob@corp.local")), 10, true, 0));

            Step("Filter definition", () =>
            {
                IQuarFilterDef definition = manager.GetFilterDefinition(folderId);
                Console.WriteLine("GetFilterDefinition: {0} \"{1}\", auto-purge {2} ({3} days)", definition.FilterId, definition.FilterDisplayName, definition.AutoPurgeEnabled, definition.AutoPurgeInterval);
                Console.WriteLine("GetFilterDefString: {0}", FilterHandler.GetFilterDefString(folderId));
                // Trimming before appending keeps exactly one trailing star however often the
                // example runs: "Spam" and "Spam**" both become "Spam*". The change is saved and
                // then read back to show that it stuck.
                definition.FilterDisplayName = definition.FilterDisplayName.TrimEnd('*') + "*";
                manager.SaveFilterDefinition(definition);
                Console.WriteLine("SaveFilterDefinition, read back: \"{0}\"", manager.GetFilterDefinition(folderId).FilterDisplayName);
            });

            Step("Folder counts", () =>
            {
                List<SearchFolderCount> folders, specialFolders;
                manager.TriggerFullFolderCount(out folders, out specialFolders);
                // The counters mark themselves busy once they run, so the first look waits a little.
                Thread.Sleep(500);
                // Polls every 100 ms with no upper limit, so a counter that never becomes ready
                // keeps the example here. Each call overwrites both lists, so the loop leaves with
                // the lists from the ready call.
                while (!manager.IsFolderCounterReady(out folders, out specialFolders))
                {
                    Thread.Sleep(100);
                }
                foreach (SearchFolderCount count in folders.Concat(specialFolders))
                {
                    // A null AutoPurge prints as "-".
                    Console.WriteLine("folder {0} \"{1}\": malware {2}, spam {3}, auto-purge {4}", count.FolderID, count.FolderName, count.MalwareCount, count.SpamCount, count.AutoPurge ?? "-");
                }
            });

            Step("Auto-purge folders", () =>
            {
                Console.WriteLine("GetSpamSearchFolders: {0}", string.Join(", ", FilterHandler.GetSpamSearchFolders()));
                Console.WriteLine("GetItemIdsForFilter({0}, 7 days): {1}", folderId,
                    string.Join(", ", (FilterHandler.GetItemIdsForFilter(folderId, 7) ?? new List<KeyValuePair<string, DateTime>>()).Select(i => i.Key + " " + i.Value.ToString("s"))));
            });

            // Called outside any Step, so an exception here ends the run before the last two
            // steps.
            Console.WriteLine("CheckESEDatabase: {0}", manager.CheckESEDatabase());

            Step("Canned definitions", () =>
            {
                IQuarFilterManager store = Common.GetQuarantineStoreInstance().getQuarFilterManager();
                XMLParser parser = new XMLParser();
                // The whole loop is one Step, so the first canned name whose definition fails to
                // load or parse skips the names after it.
                foreach (string canned in new[] { "today", "yesterday", "thisweek", "allitems" })
                {
                    IQuarFilterDef cannedDefinition;
                    store.createFilterDef(out cannedDefinition);
                    FilterHandler.getCannedFilterDefinition(canned, ref cannedDefinition);
                    Console.WriteLine("getCannedFilterDefinition({0}): {1}", canned, cannedDefinition.FilterDefString);
                    XmlDocument document = new XmlDocument();
                    // LoadXml throws on text that is not well-formed XML, such as an empty
                    // definition string.
                    document.LoadXml(cannedDefinition.FilterDefString);
                    parser.ParseNode(document.DocumentElement);
                    Console.WriteLine("XMLParser.ParseNode({0}): parsed", canned);
                }
            });

            // Passes the same name in two casings to show whether the check ignores case; this
            // line is also outside any Step.
            Console.WriteLine("isSpecialFolderCase: today {0}, Today {1}, {2} {3}", Common.isSpecialFolderCase("today"), Common.isSpecialFolderCase("Today"), folderId, Common.isSpecialFolderCase(folderId));
        }

        /// <summary>
        /// Starts from a new FilterDefinitionXML, with empty text fields, an empty recipient list
        /// and CustomDateRange 0 (All). The caller sets only what its query needs, and the result
        /// is returned serialized as XML.
        /// </summary>
        private static string Filter(Action<FilterDefinitionXML> set)
        {
            FilterDefinitionXML filter = new FilterDefinitionXML();
            set(filter);
            return FilterDefinitionXML.Serialize(filter);
        }

        private static void Show(string query, Func<IQuarSnapshot> snapshotOf)
        {
            Step(query, () =>
            {
                IQuarSnapshot snapshot = snapshotOf();
                // Each id key is printed from its second character for 13 characters. A key
                // shorter than 14 characters makes Substring throw, and Step then reports the
                // query as failed.
                Console.WriteLine(snapshot == null ? "{0}: no snapshot" : "{0}: {1} items {2}",
                    query, snapshot == null ? 0 : snapshot.TotalItems, snapshot == null ? string.Empty : string.Join(" ", snapshot.GetIDList().Select(i => i.Key.Substring(1, 13))));
            });
        }

        /// <summary>
        /// Runs one step; a step that fails says so, and the others still run.
        /// </summary>
        private static void Step(string name, Action step)
        {
            // Only the exception message is printed; the stack trace and any inner exception are
            // dropped.
            try
            {
                step();
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: failed: {1}", name, ex.Message);
            }
        }
    }
}
