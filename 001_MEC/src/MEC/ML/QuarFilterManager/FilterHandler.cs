/*
 * Builds quarantine snapshots from XML filter definitions and keeps per-folder item counts that
 * are refreshed on background threads. GetSnapShotFromFilter and its unsorted variant deserialize
 * the filter, turn each set field into a Filter, and then pick one of several generation paths
 * depending on whether recipients, a sender and other conditions are present. Folder counts come
 * from two threads, one for stored filter definitions and one for the canned Today, Yesterday,
 * This Week and all-items folders. Each thread fills a local list and then swaps it into a static
 * list under folderCountLock. TriggerFullFolderCount and IsFolderCounterReady hand out copies
 * taken under that lock, and two volatile flags gate when new threads are started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SelraNix.ML.Quar;
using SelraNix.ML.Quar.Base;
using SelraNix.ML.QSS;

namespace MEC.ML.QuarFilterManager
{
  /// <summary>
  /// Class that handles Search Filters.
  /// </summary>
  public class FilterHandler
  {
    /// <summary>
    /// Category for file logger
    /// </summary>
    private const string CATEGORY = "QuarWeb";

    /// <summary>
    /// Lock object for thread safety.
    /// </summary>
    private static object folderCountLock = new object();

    /// <summary>
    /// Whether folder counts are generating currently.
    /// </summary>
    private static volatile bool isGeneratingFolderCounts = false;

    /// <summary>
    /// Whether default folder counts are generating currently.
    /// </summary>
    private static volatile bool isGeneratingSpecialFolderCounts = false;

    /// <summary>
    /// Current Folder Counts
    /// </summary>
    private static List<SearchFolderCount> folderCounts 
      = new List<SearchFolderCount>();

    /// <summary>
    /// Default Folder Counts
    /// </summary>
    private static List<SearchFolderCount> defaultFolderCounts 
      = new List<SearchFolderCount>();

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterHandler" /> class.
    /// </summary>
    public FilterHandler()
    {
    }

    /// <summary>
    /// Method that will create a snapshot from a serialized filter
    /// </summary>
    /// <param name="xmlFilter">The XML filter.</param>
    /// <param name="itemsPerPage">The items per page.</param>
    /// <param name="retrieveItemIDs">if set to <c>true</c> [retrieve item ids].</param>
    /// <param name="itemAge">Age of item.</param>
    /// <returns>The quarantine snapshot object based on the filter</returns>
    public static IQuarSnapshot GetSnapShotFromFilter(
      string xmlFilter, int itemsPerPage, bool retrieveItemIDs, int itemAge)
    {
      // Turns the XML filter into snapshot filters, picks a generation path by which filters are
      // present, and returns the sorted snapshot, or null when the recipients carry the no-access
      // marker.
      FileLog("Getting Snapshot from filter");
      // A page size of zero or below falls back to 10; larger values pass through unchanged.
      if (itemsPerPage < 1)
      {
        itemsPerPage = 10;
      }

      IQuar api = Common.GetQuarInstance();

      IQuarSnapshot snapshot = api.GetQuarSnapshot(itemsPerPage);
      FileLog("Snapshot created");
      snapshot.RetrieveItemIds = retrieveItemIDs;
      FileLog("Item Ids retrieved");
      // The deserialized definition supplies every condition below; its Sender field is rewritten
      // further down, and the branch tests compare against that rewritten value.
      FilterDefinitionXML filterDef = FilterDefinitionXML.Deserialize(xmlFilter);

      // Recipient filters are kept apart because each recipient later forms its own group, while
      // every filter in filtersSnapshot is shared by all groups.
      List<Filter> filtersRecipients = new List<Filter>();
      List<Filter> filtersSnapshot = new List<Filter>();
      Filter filter;
      bool isServerQueryByLocalMachine = false;

      if (null != filterDef.Recipients && filterDef.Recipients.Count > 0)
      {
        // Only the first entry is checked for the marker; on a match nothing is generated and null
        // is returned, which GetItemIdsForFilter and GenerateFolderCounts test for.
        if (filterDef.Recipients[0] == "noaccesstogfimequarantine")
        {
          FileLog("No recipients found for non admin user.");
          return null;
        }

        string itemUserID = string.Empty;
        foreach (string recipient in filterDef.Recipients)
        {
          // A recipient ending in "*" is matched as a pattern on itemrecipients and joins the
          // shared filters, so it starts no group of its own; recipients {"sales*", "userB"} yield
          // one shared itemrecipients filter and one itemuser group. An empty entry skips this
          // test and goes to GetUserId.
          if (!string.IsNullOrEmpty(recipient) && recipient.Substring(recipient.Length - 1, 1) == "*")
          {
            filtersSnapshot.Add(new Filter("itemrecipients", recipient, recipient));
            continue;
          }

          // Each remaining recipient is resolved to a user id, and that id is used as both bounds
          // of an itemuser filter.
          itemUserID = api.GetUserId(recipient);

          filter = new Filter("itemuser", itemUserID, itemUserID);
          filtersRecipients.Add(filter);
        }
      }

      // An explicit range wins over the preset; both bounds use the culture-invariant sortable "s"
      // pattern (yyyy-MM-ddTHH:mm:ss).
      if (filterDef.UseCustomDateRange)
      {
        filtersSnapshot.Add(new Filter("itemdtrec", filterDef.StartDate.ToString("s"), filterDef.EndDate.ToString("s")));
      }
      else if (!filterDef.UseCustomDateRange && filterDef.CustomDateRange != CustomDateRange.All)
      {
        if (filterDef.CustomDateRange != CustomDateRange.LastMonth)
        {
          // Presets other than All and LastMonth add the enum's numeric value as days to today's
          // midnight and end at the current moment; a member valued -7 would span from seven days
          // ago at 00:00 to now.
          filtersSnapshot.Add(new Filter("itemdtrec", DateTime.Today.AddDays((double)filterDef.CustomDateRange).ToString("s"), DateTime.Now.ToString("s")));
        }
        else
        {
          // LastMonth steps back one calendar month, and AddMonths clamps to the last valid day,
          // so 31 March gives a start of 28 or 29 February.
          filtersSnapshot.Add(new Filter("itemdtrec", DateTime.Today.AddMonths(-1).ToString("s"), DateTime.Now.ToString("s")));
        }
      }

      // A server name adds an itemservername filter; when it names this machine, compared
      // case-insensitively, the flag set below triggers a second generation pass with that
      // filter's values blanked.
      if (!string.IsNullOrEmpty(filterDef.ServerName))
      {
        filtersSnapshot.Add(new Filter("itemservername", filterDef.ServerName, filterDef.ServerName));
        if (filterDef.ServerName.ToUpperInvariant() == Environment.MachineName.ToUpperInvariant())
        {
          isServerQueryByLocalMachine = true;
        }
      }

      // A plugin of "0" is treated like no plugin, so no itemmodule filter is added for it.
      if (filterDef.Plugin != string.Empty && filterDef.Plugin != null && filterDef.Plugin != "0")
      {
        filtersSnapshot.Add(new Filter("itemmodule", filterDef.Plugin, filterDef.Plugin));
      }

      if (filterDef.Subject != string.Empty)
      {
        filtersSnapshot.Add(new Filter("itemsubject", filterDef.Subject, filterDef.Subject));
      }

      // Null and empty senders both become string.Empty, which the branch tests below compare
      // against; a non-empty sender becomes a shared itemsender filter.
      if (string.IsNullOrEmpty(filterDef.Sender))
      {
        filterDef.Sender = string.Empty;
      }
      else
      {
        filtersSnapshot.Add(new Filter("itemsender", filterDef.Sender, filterDef.Sender));
      }

      // A positive age adds an itemage filter with the number as text in both bounds; zero or a
      // negative age adds none.
      if (itemAge > 0)
      {
        Filter age_filter = new Filter("itemage", itemAge.ToString(), itemAge.ToString());
        filtersSnapshot.Add(age_filter);
      }

      // The branches below choose the generation path; the first that matches wins, so their order
      // matters.
      List<Filter[]> lstOfLstGrpByFilters = new List<Filter[]>();
      if (0 == filtersRecipients.Count &&
        filterDef.Sender == string.Empty && 0 == filtersSnapshot.Count)
      {
        // Condition 1: no recipients, no sender and no other filter, so Generate is called with
        // the itemidshort field alone and no filter.
        FileLog("Generate Condition 1");
        snapshot.Generate("itemidshort");
      }
      else if (0 == filtersRecipients.Count &&
        filterDef.Sender != string.Empty && 1 == filtersSnapshot.Count)
      {
        // Condition 2: with a sender set and exactly one shared filter, that filter is the sender
        // filter, so the single-filter Generate overload is used.
        FileLog("Generate Condition 2");
        snapshot.Generate(filtersSnapshot[0]);
        snapshot.SortByShortId();
        if (isServerQueryByLocalMachine)
        {
          Filter serverFilter = filtersSnapshot.First(f => f.FieldName == "itemservername");
          serverFilter.Value = string.Empty;
          serverFilter.Value2 = string.Empty;
          snapshot.Generate(filtersSnapshot[0]);
          snapshot.SortByShortId();
        }
      }
      else if (0 == filtersRecipients.Count &&
        filterDef.Sender != string.Empty)
      {
        // Condition 3: a sender plus other shared filters, generated together through the array
        // overload with a null skip filter.
        FileLog("Generate Condition 3");
        Filter skipFilters = null;
        snapshot.Generate(filtersSnapshot.ToArray(), skipFilters);
        if (isServerQueryByLocalMachine)
        {
          // First cannot fail here, because the flag is set only after the itemservername filter
          // was added; its Value and Value2 are emptied and the array overload is called again.
          Filter serverFilter = filtersSnapshot.First(f => f.FieldName == "itemservername");
          serverFilter.Value = string.Empty;
          serverFilter.Value2 = string.Empty;
          snapshot.Generate(filtersSnapshot.ToArray(), skipFilters);
        }

        // One sort by short id covers the result of both passes.
        snapshot.SortByShortId();
      }
      else
      {
        // Conditions 4 to 6 build a list of filter groups for GenerateSnapshotANDGroup instead of
        // calling Generate directly.
        if (filtersRecipients.Count > 0)
        {
          // Condition 4: each recipient yields one group holding its itemuser filter followed by
          // all shared filters; two recipients and a date filter give [user1, date] and [user2,
          // date].
          FileLog("Generate Condition 4");
          foreach (Filter oRecFilter in filtersRecipients)
          {
            List<Filter> lstOfFilters = new List<Filter>();
            lstOfFilters.Add(oRecFilter);
            lstOfFilters.AddRange(filtersSnapshot);
            lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
          }
        }
        else if (filterDef.Sender != string.Empty)
        {
          FileLog("Generate Condition 5");
          List<Filter> lstOfFilters = new List<Filter>();
          lstOfFilters.AddRange(filtersSnapshot);
          lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
        }
        else if (filtersSnapshot.Count > 0)
        {
          // Condition 6: no recipients and no sender, so all shared filters form a single group.
          FileLog("Generate Condition 6");
          if (itemAge > 0)
          {
            Filter age_filter = new Filter("itemage", itemAge.ToString(), itemAge.ToString());
            filtersSnapshot.Add(age_filter);
          }
          List<Filter> lstOfFilters = new List<Filter>();
          lstOfFilters.AddRange(filtersSnapshot);
          lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
        }
        
        // The snapshot is filled from the groups built above; with recipients it receives one
        // group per recipient.
        QuarSnapshot.GenerateSnapshotANDGroup(snapshot, lstOfLstGrpByFilters);

        if (isServerQueryByLocalMachine)
        {
          // For a local-machine query the server filter is blanked and the same group list is
          // passed again.
          Filter serverFilter = filtersSnapshot.First(f => f.FieldName == "itemservername");
          serverFilter.Value = string.Empty;
          serverFilter.Value2 = string.Empty;
          QuarSnapshot.GenerateSnapshotANDGroup(snapshot, lstOfLstGrpByFilters);
        }

        // Sorting happens once, after both passes.
        snapshot.SortByShortId();
      }

      return snapshot;
    }

    /// <summary>
    /// Method that creates a snapshot from a serialized filter and doesn't sort it. 
    /// This method should be used for operations that don't require any 
    /// kind of sorting.
    /// </summary>
    /// <param name="xmlFilter">The XML filter.</param>
    /// <param name="itemsPerPage">The items per page.</param>
    /// <param name="retrieveItemIDs">if set to <c>true</c> [retrieve item ids].</param>
    /// <param name="itemAge">Age of item.</param>
    /// <returns>The quarantine snapshot object based on the filter</returns>
    public static IQuarSnapshot GetSnapShotFromFilterWithoutSort(string xmlFilter, int itemsPerPage, bool retrieveItemIDs, int itemAge)
    {
      // Same parsing as GetSnapShotFromFilter, except that every recipient goes through GetUserId,
      // no server-name filter is built, no second pass is made, and the grouped path skips
      // sorting; conditions 2 and 3 still call SortByShortId.
      FileLog("Getting Snapshot from filter");
      if (itemsPerPage < 1)
      {
        itemsPerPage = 10;
      }

      IQuar api = Common.GetQuarInstance();

      IQuarSnapshot snapshot = api.GetQuarSnapshot(itemsPerPage);
      snapshot.RetrieveItemIds = retrieveItemIDs;
      FilterDefinitionXML filterDef = FilterDefinitionXML.Deserialize(xmlFilter);

      List<Filter> filtersRecipients = new List<Filter>();
      Filter filter;

      if (null != filterDef.Recipients && filterDef.Recipients.Count > 0)
      {
        // The no-access marker returns null here too; GetCannedFilterDefinitionSpam checks for
        // null before reading TotalItems.
        if (filterDef.Recipients[0] == "noaccesstogfimequarantine")
        {
          FileLog("No recipients found for non admin user.");
          return null;
        }

        string itemUserID = string.Empty;
        foreach (string recipient in filterDef.Recipients)
        {
          // There is no pattern test in this variant: an entry ending in "*" is passed to
          // GetUserId like any other recipient.
          itemUserID = api.GetUserId(recipient);
          filter = new Filter("itemuser", itemUserID, itemUserID);
          filtersRecipients.Add(filter);
        }
      }

      List<Filter> filtersSnapshot = new List<Filter>();
      if (filterDef.UseCustomDateRange)
      {
        filtersSnapshot.Add(new Filter("itemdtrec", filterDef.StartDate.ToString("s"), filterDef.EndDate.ToString("s")));
      }
      else if (!filterDef.UseCustomDateRange && filterDef.CustomDateRange != CustomDateRange.All)
      {
        if (filterDef.CustomDateRange != CustomDateRange.LastMonth)
        {
          filtersSnapshot.Add(new Filter("itemdtrec", DateTime.Today.AddDays((double)filterDef.CustomDateRange).ToString("s"), DateTime.Now.ToString("s")));
        }
        else
        {
          filtersSnapshot.Add(new Filter("itemdtrec", DateTime.Today.AddMonths(-1).ToString("s"), DateTime.Now.ToString("s")));
        }
      }

      if (filterDef.Plugin != string.Empty && filterDef.Plugin != null && filterDef.Plugin != "0")
      {
        filtersSnapshot.Add(new Filter("itemmodule", filterDef.Plugin, filterDef.Plugin));
      }

      if (filterDef.Subject != string.Empty)
      {
        filtersSnapshot.Add(new Filter("itemsubject", filterDef.Subject, filterDef.Subject));
      }

      if (string.IsNullOrEmpty(filterDef.Sender))
      {
        filterDef.Sender = string.Empty;
      }
      else
      {
        filtersSnapshot.Add(new Filter("itemsender", filterDef.Sender, filterDef.Sender));
      }
      
      if (itemAge > 0)
      {
        Filter age_filter = new Filter("itemage", itemAge.ToString(), itemAge.ToString());
        filtersSnapshot.Add(age_filter);
      }

      List<Filter[]> lstOfLstGrpByFilters = new List<Filter[]>();
      // The branch order matches GetSnapShotFromFilter, so the same inputs reach the same numbered
      // condition.
      if (filtersRecipients.Count == 0 &&
        filterDef.Sender == string.Empty && filtersSnapshot.Count == 0)
      {
        FileLog("Generate Condition 1");
        snapshot.Generate("itemidshort");
      }
      else if (0 == filtersRecipients.Count &&
        filterDef.Sender != string.Empty && 1 == filtersSnapshot.Count)
      {
        FileLog("Generate Condition 2");
        snapshot.Generate(filtersSnapshot[0]);
        snapshot.SortByShortId();
      }
      else if (0 == filtersRecipients.Count &&
        filterDef.Sender != string.Empty)
      {
        FileLog("Generate Condition 3");
        Filter skipFilters = null;
        snapshot.Generate(filtersSnapshot.ToArray(), skipFilters);
        snapshot.SortByShortId();
      }
      else
      {
        if (filtersRecipients.Count > 0)
        {
          FileLog("Generate Condition 4");
          foreach (Filter oRecFilter in filtersRecipients)
          {
            List<Filter> lstOfFilters = new List<Filter>();
            lstOfFilters.Add(oRecFilter);
            lstOfFilters.AddRange(filtersSnapshot);
            lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
          }
        }
        else if (filterDef.Sender != string.Empty)
        {
          FileLog("Generate Condition 5");
          List<Filter> lstOfFilters = new List<Filter>();
          lstOfFilters.AddRange(filtersSnapshot);
          lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
        }
        else if (filtersSnapshot.Count > 0)
        {
          FileLog("Generate Condition 6");
          if (itemAge > 0)
          {
            Filter age_filter = new Filter("itemage", itemAge.ToString(), itemAge.ToString());
            filtersSnapshot.Add(age_filter);
          }
          List<Filter> lstOfFilters = new List<Filter>();
          lstOfFilters.AddRange(filtersSnapshot);
          lstOfLstGrpByFilters.Add(lstOfFilters.ToArray());
        }
        
        // Unlike the sorted variant, the grouped result is returned in whatever order
        // GenerateSnapshotANDGroup leaves it.
        QuarSnapshot.GenerateSnapshotANDGroup(snapshot, lstOfLstGrpByFilters);
      }

      return snapshot;
    }

    /// <summary>
    /// Gets the filter definition string.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>The filter definition string with filter definition xml.</returns>
    public static string GetFilterDefString(string id)
    {
      // Loads the stored definition by id and returns only its spam filter XML, the form
      // GetSnapShotFromFilter deserializes.
      IQuarantineStore store = Common.GetQuarantineStoreInstance();
      IQuarFilterManager quarFilterManager = store.getQuarFilterManager();
      IQuarFilterDef quarFilterDef;
      quarFilterManager.loadFilterDef(id, out quarFilterDef);
      return quarFilterDef.SpamFilterDefString;
    }

    /// <summary>
    /// Gets the filter definition.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>The filter definition object.</returns>
    public static IQuarFilterDef GetFilterDefinition(string id)
    {
      // Same load as GetFilterDefString, but the caller gets the whole definition object,
      // including FilterDefString and the auto-purge settings used elsewhere in this class.
      IQuarantineStore store = Common.GetQuarantineStoreInstance();
      IQuarFilterManager quarFilterManager = store.getQuarFilterManager();
      IQuarFilterDef quarFilterDef;
      quarFilterManager.loadFilterDef(id, out quarFilterDef);
      return quarFilterDef;
    }

    /// <summary>
    /// Saves the filter definition.
    /// </summary>
    /// <param name="filterDef">The filter def.</param>
    public static void SaveFilterDefinition(IQuarFilterDef filterDef)
    {
      // The definition is passed to the store's filter manager; the result code of saveFilterDef
      // is not returned to the caller.
      IQuarantineStore store = Common.GetQuarantineStoreInstance();
      IQuarFilterManager quarFilterManager = store.getQuarFilterManager();
      quarFilterManager.saveFilterDef(filterDef);
    }

    #region Spam Search Specific Functions

    /// <summary>
    /// Gets the canned filter definition spam.
    /// </summary>
    /// <param name="folderID">The folder ID.</param>
    /// <returns>The spam results count from the filter.</returns>
    private static int GetCannedFilterDefinitionSpam(string folderID)
    {
      // Builds a date-only FilterDefinitionXML for a canned folder and returns the item total from
      // the unsorted snapshot; "allitems" and any unknown id match no branch here, so this method
      // sets no date range.
      string xmlFilterDef = string.Empty;

      FilterDefinitionXML filterDef = new FilterDefinitionXML();
      DateTime startDate;
      DateTime endDate;

      // Ends are set to 23:59:59 so the range covers the whole last day.
      TimeSpan timeSpanEndDate = new TimeSpan(23, 59, 59);

      if (folderID.Equals("today"))
      {
        startDate = DateTime.Today;
        endDate = DateTime.Today.Add(timeSpanEndDate);

        filterDef.UseCustomDateRange = true;
        filterDef.StartDate = startDate;
        filterDef.EndDate = endDate;
      }
      else if (folderID.Equals("yesterday"))
      {
        startDate = DateTime.Today.AddDays(-1);
        endDate = startDate.Add(timeSpanEndDate);

        filterDef.UseCustomDateRange = true;
        filterDef.StartDate = startDate;
        filterDef.EndDate = endDate;
      }
      else if (folderID.Equals("thisweek"))
      {
        endDate = DateTime.Today.Add(timeSpanEndDate);
        DateTime monday = DateTime.Today;
        // Steps back a day at a time until Monday, so weeks start on Monday; a Sunday steps back
        // six days, a Monday not at all.
        while (DayOfWeek.Monday != monday.DayOfWeek)
        {
          monday = monday.AddDays(-1);
        }
        
        startDate = monday;
        filterDef.UseCustomDateRange = true;
        filterDef.StartDate = startDate;
        filterDef.EndDate = endDate;
      }

      int spamCount = 0;
      // The definition is serialized because GetSnapShotFromFilterWithoutSort takes XML; page size
      // 10 and item age 0 mean no age filter is added.
      xmlFilterDef = FilterDefinitionXML.Serialize(filterDef);
      IQuarSnapshot spamSnapshot =
        GetSnapShotFromFilterWithoutSort(xmlFilterDef, 10, true, 0);

      // A null snapshot leaves the count at 0.
      if (null != spamSnapshot)
      {
        spamCount = spamSnapshot.TotalItems;
      }

      // Dispose failures are logged, not rethrown; with a null snapshot the cast also yields null,
      // so that exception lands in the same catch and the count is still returned.
      try
      {
        (spamSnapshot as IDisposable).Dispose();
      }
      catch (Exception e)
      {
        FileLog("Error: " + e);
      }

      return spamCount;
    }

    /// <summary>
    /// Gets the spam search folders.
    /// </summary>
    /// <returns>The spam search folders.</returns>
    public static List<string> GetSpamSearchFolders()
    {
      // Returns ids of stored, non-special definitions with auto-purge enabled; when the list
      // cannot be read the result is an empty list, not null.
      List<string> spamsearchfolders = new List<string>();
      IQuarantineStore store = Common.GetQuarantineStoreInstance();
      IQuarFilterManager quarFilterManager = store.getQuarFilterManager();
      IQuarFilterDef quarFilterDef;
      Hashtable hashtable;
      if (quarFilterManager.getFilterDefList(out hashtable) == QSSRESULT.QSS_OK)
      {
        foreach (DictionaryEntry de in hashtable)
        {
          if (!Common.isSpecialFolderCase(de.Key.ToString()))
          {
            quarFilterDef = (IQuarFilterDef)de.Value;
            if (quarFilterDef.AutoPurgeEnabled)
            {
              // The id comes from the definition's FilterId, not from the hashtable key.
              spamsearchfolders.Add(quarFilterDef.FilterId);
            }
          }
        }
      }

      return spamsearchfolders;
    }

    /// <summary>
    /// Gets the item ids for a particular filter.
    /// </summary>
    /// <param name="filterID">The filter ID.</param>
    /// <param name="itemAge">Age of item.</param>
    /// <returns>The list of item ids for the filter.</returns>
    public static List<KeyValuePair<string, DateTime>> GetItemIdsForFilter(string filterID, int itemAge)
    {
      // Stays null when the definition fails to load, has no spam filter XML, or the snapshot is
      // null, so callers must tell null from an empty list.
      List<KeyValuePair<string, DateTime>> itemIds = null;

      IQuarantineStore store = Common.GetQuarantineStoreInstance();
      IQuarFilterManager fm = store.getQuarFilterManager();
      IQuarFilterDef fdef;

      if (fm.loadFilterDef(filterID, out fdef) == QSSRESULT.QSS_OK)
      {
        if (!string.IsNullOrEmpty(fdef.SpamFilterDefString))
        {
          // Uses the sorted path with the caller's age, so a positive itemAge adds an itemage
          // filter.
          IQuarSnapshot snapshot = GetSnapShotFromFilter(fdef.SpamFilterDefString, 10, true, itemAge);
          if (null != snapshot)
          {
            itemIds = snapshot.GetIDList();
          }

          // Disposal runs even for a null snapshot; that exception is caught and logged like any
          // other disposal error.
          try
          {
            (snapshot as IDisposable).Dispose();
          }
          catch (Exception e)
          {
            FileLog("Error: " + e);
          }
        }
      }

      return itemIds;
    }

    /// <summary>
    /// Triggers the full folder count.
    /// </summary>
    /// <param name="_folderCounts">The _folder counts.</param>
    /// <param name="_defaultFolderCounts">The _default folder counts.</param>
    public static void TriggerFullFolderCount(out List<SearchFolderCount> _folderCounts
      , out List<SearchFolderCount> _defaultFolderCounts)
    {
      // Copies are taken under the lock, so callers get the last finished results, which are empty
      // before the first run completes, and never the shared lists that the generator threads
      // refill.
      lock (folderCountLock)
      {
        _folderCounts = new List<SearchFolderCount>();
        _folderCounts.AddRange(folderCounts);
        _defaultFolderCounts = new List<SearchFolderCount>();
        _defaultFolderCounts.AddRange(defaultFolderCounts);
      }
      
      // Both generators start only when neither flag is set, and each thread also checks its own
      // flag on entry. The threads are created without setting IsBackground, so they are
      // foreground threads.
      if (!isGeneratingFolderCounts && !isGeneratingSpecialFolderCounts)
      {
        Thread tFolderCounter = new Thread(new ThreadStart(GenerateFolderCounts));
        Thread tDefFolderCounter = new Thread(new ThreadStart(GenerateDefaultFolderCounts));
        tFolderCounter.Start();
        tDefFolderCounter.Start();
      }
    }

    /// <summary>
    /// Determines whether this instance is folder counter ready.
    /// </summary>
    /// <param name="_folderCounts">The current _folder counts.</param>
    /// <param name="_defaultFolderCounts">The current _default folder counts.</param>
    /// <returns>Whether the generation process has been completed for folder and its special counterparts.</returns>
    public static bool IsFolderCounterReady(out List<SearchFolderCount> _folderCounts
      , out List<SearchFolderCount> _defaultFolderCounts)
    {
      // The flags are read before the lists are copied, so true means both runs had finished at
      // the moment of that read.
      bool isComplete = !isGeneratingFolderCounts && !isGeneratingSpecialFolderCounts;
      lock (folderCountLock)
      {
        _folderCounts = new List<SearchFolderCount>();
        _folderCounts.AddRange(folderCounts);
        _defaultFolderCounts = new List<SearchFolderCount>();
        _defaultFolderCounts.AddRange(defaultFolderCounts);
      }

      return isComplete;
    }

    /// <summary>
    /// Generates the folder counts.
    /// </summary>
    private static void GenerateFolderCounts()
    {
      // Returns at once if a run is active; the flag is set right after this check and cleared in
      // finally, so an exception still lets a later trigger start a run.
      if (isGeneratingFolderCounts)
      {
        return;
      }

      isGeneratingFolderCounts = true;
      try
      {
        // Results are built in a local list and swapped in at the end, so readers never see a
        // half-filled list.
        List<SearchFolderCount> newFolderCounts = new List<SearchFolderCount>();
        IQuarantineStore store = Common.GetQuarantineStoreInstance();
        IQuarFilterManager quarFilterManager = store.getQuarFilterManager();
        IQuarFilterDef quarFilterDef;
        Hashtable hashtable;
        if (quarFilterManager.getFilterDefList(out hashtable) == QSSRESULT.QSS_OK)
        {
          SearchFolderCount folderCount;
          foreach (DictionaryEntry de in hashtable)
          {
            // Definitions for which isSpecialFolderCase is true are left out of this list.
            if (!Common.isSpecialFolderCase(de.Key.ToString()))
            {
              folderCount = new SearchFolderCount();
              folderCount.FolderID = de.Key.ToString();
              quarFilterDef = (IQuarFilterDef)de.Value;
              folderCount.FolderName = quarFilterDef.FilterDisplayName;

              if (quarFilterDef.AutoPurgeEnabled)
              {
                // For example, an interval of 7 reads "7 day(s)".
                folderCount.AutoPurge = string.Format("{0} day(s)", quarFilterDef.AutoPurgeInterval);
              }
              else
              {
                folderCount.AutoPurge = "Disabled";
              }

              if (!string.IsNullOrEmpty(quarFilterDef.FilterDefString))
              {
                try
                {
                  // The malware snapshot is requested with one item per page, so the page count
                  // from getNumPages is used as the item count; if getNumPages does not return
                  // QSS_OK, the count stays unset.
                  IQuarSnapShotFromFilter quarSnapShotOnFilter = quarFilterManager.getQuarSnapShotFromFilter(quarFilterDef, null, 1);

                  int numItems = 0;
                  if (quarSnapShotOnFilter.getNumPages(ref numItems) == QSSRESULT.QSS_OK)
                  {
                    folderCount.MalwareCount = numItems.ToString();
                  }

                  try
                  {
                    (quarSnapShotOnFilter as IDisposable).Dispose();
                  }
                  catch (Exception e)
                  {
                    FileLog("Error: " + e);
                  }
                }
                catch (Exception)
                {
                  // Any failure while building or counting the malware snapshot shows as "N/A"
                  // instead of stopping the loop over definitions.
                  folderCount.MalwareCount = "N/A";
                }
              }
              else
              {
                folderCount.MalwareCount = "N/A";
              }

              if (!string.IsNullOrEmpty(quarFilterDef.SpamFilterDefString))
              {
                try
                {
                  // The spam count uses the sorted snapshot path with no age filter; a null
                  // snapshot, as for the no-access marker, leaves SpamCount unset.
                  IQuarSnapshot snapshot = GetSnapShotFromFilter(quarFilterDef.SpamFilterDefString, 10, true, 0);
                  if (null != snapshot)
                  {
                    folderCount.SpamCount = snapshot.TotalItems.ToString();
                  }

                  try
                  {
                    (snapshot as IDisposable).Dispose();
                  }
                  catch (Exception e)
                  {
                    FileLog("Error: " + e);
                  }
                }
                catch (Exception)
                {
                  folderCount.SpamCount = "N/A";
                }
              }
              else
              {
                folderCount.SpamCount = "N/A";
              }

              newFolderCounts.Add(folderCount);
            }
          }
        }

        // The shared list is refilled under folderCountLock, the same lock that
        // TriggerFullFolderCount and IsFolderCounterReady copy under.
        lock (folderCountLock)
        {
          folderCounts.Clear();
          folderCounts.AddRange(newFolderCounts);
        }
      }
      finally
      {
        isGeneratingFolderCounts = false;
      }
    }

    /// <summary>
    /// Generates the default folder counts.
    /// </summary>
    private static void GenerateDefaultFolderCounts()
    {
      // This uses the same single-run guard as GenerateFolderCounts, with its own flag, so both
      // generators can run at once.
      if (isGeneratingSpecialFolderCounts)
      {
        return;
      }

      isGeneratingSpecialFolderCounts = true;
      try
      {
        // Builds five entries in fixed order: Today, Yesterday, This Week, then two entries that
        // both have folder id "allitems", one for malware with spam shown as N/A and one for spam
        // with malware shown as N/A.
        List<SearchFolderCount> newDefaultFolderCounts = new List<SearchFolderCount>();
        SearchFolderCount folderCount;
        IQuarantineStore store = Common.GetQuarantineStoreInstance();
        IQuarFilterManager quarFilterManager = store.getQuarFilterManager();

        folderCount = new SearchFolderCount();
        folderCount.FolderName = "Today";
        folderCount.FolderID = "today";
        IQuarFilterDef quarFilterDef;
        try
        {
          // Each canned folder gets a fresh definition from createFilterDef, filled by
          // getCannedFilterDefinition; the malware count uses one item per page, as in
          // GenerateFolderCounts.
          quarFilterManager.createFilterDef(out quarFilterDef);
          getCannedFilterDefinition("today", ref quarFilterDef);

          IQuarSnapShotFromFilter quarSnapShotOnFilter = quarFilterManager.getQuarSnapShotFromFilter(quarFilterDef, null, 1);

          int numItems = 0;
          if (quarSnapShotOnFilter.getNumPages(ref numItems) == QSSRESULT.QSS_OK)
          {
            folderCount.MalwareCount = numItems.ToString();
          }

          try
          {
            (quarSnapShotOnFilter as IDisposable).Dispose();
          }
          catch (Exception e)
          {
            FileLog("Error: " + e);
          }
        }
        catch (Exception)
        {
          folderCount.MalwareCount = "N/A";
        }

        try
        {
          // The spam count filters itemdtrec from 00:00 to 23:59:59, while the malware count above
          // matches the delivery date part exactly.
          folderCount.SpamCount = GetCannedFilterDefinitionSpam("today").ToString();
        }
        catch (Exception)
        {
          folderCount.SpamCount = "N/A";
        }

        newDefaultFolderCounts.Add(folderCount);

        folderCount = new SearchFolderCount();
        folderCount.FolderName = "Yesterday";
        folderCount.FolderID = "yesterday";
        try
        {
          quarFilterManager.createFilterDef(out quarFilterDef);
          // Yesterday repeats the Today steps with the previous day's date.
          getCannedFilterDefinition("yesterday", ref quarFilterDef);

          IQuarSnapShotFromFilter quarSnapShotOnFilter = quarFilterManager.getQuarSnapShotFromFilter(quarFilterDef, null, 1);

          int numItems = 0;
          if (quarSnapShotOnFilter.getNumPages(ref numItems) == QSSRESULT.QSS_OK)
          {
            folderCount.MalwareCount = numItems.ToString();
          }

          try
          {
            (quarSnapShotOnFilter as IDisposable).Dispose();
          }
          catch (Exception e)
          {
            FileLog("Error: " + e);
          }
        }
        catch (Exception)
        {
          folderCount.MalwareCount = "N/A";
        }

        try
        {
          folderCount.SpamCount = GetCannedFilterDefinitionSpam("yesterday").ToString();
        }
        catch (Exception)
        {
          folderCount.SpamCount = "N/A";
        }

        newDefaultFolderCounts.Add(folderCount);

        folderCount = new SearchFolderCount();
        folderCount.FolderName = "This Week";
        folderCount.FolderID = "thisweek";
        try
        {
          quarFilterManager.createFilterDef(out quarFilterDef);
          // This Week covers Monday through today on both counts.
          getCannedFilterDefinition("thisweek", ref quarFilterDef);

          IQuarSnapShotFromFilter quarSnapShotOnFilter = quarFilterManager.getQuarSnapShotFromFilter(quarFilterDef, null, 1);

          int numItems = 0;
          if (quarSnapShotOnFilter.getNumPages(ref numItems) == QSSRESULT.QSS_OK)
          {
            folderCount.MalwareCount = numItems.ToString();
          }

          try
          {
            (quarSnapShotOnFilter as IDisposable).Dispose();
          }
          catch (Exception e)
          {
            FileLog("Error: " + e);
          }
        }
        catch (Exception)
        {
          folderCount.MalwareCount = "N/A";
        }

        try
        {
          folderCount.SpamCount = GetCannedFilterDefinitionSpam("thisweek").ToString();
        }
        catch (Exception)
        {
          folderCount.SpamCount = "N/A";
        }

        newDefaultFolderCounts.Add(folderCount);

        folderCount = new SearchFolderCount();
        folderCount.FolderName = "All Malware and Content Items";
        folderCount.FolderID = "allitems";
        try
        {
          quarFilterManager.createFilterDef(out quarFilterDef);
          // The allitems definition holds an AND filter with no conditions, so no condition
          // narrows the malware count.
          getCannedFilterDefinition("allitems", ref quarFilterDef);

          IQuarSnapShotFromFilter quarSnapShotOnFilter = quarFilterManager.getQuarSnapShotFromFilter(quarFilterDef, null, 1);

          int numItems = 0;
          if (quarSnapShotOnFilter.getNumPages(ref numItems) == QSSRESULT.QSS_OK)
          {
            folderCount.MalwareCount = numItems.ToString();
          }

          try
          {
            (quarSnapShotOnFilter as IDisposable).Dispose();
          }
          catch (Exception e)
          {
            FileLog("Error: " + e);
          }
        }
        catch (Exception)
        {
          folderCount.MalwareCount = "N/A";
        }

        // Spam is not counted on the malware entry; the separate entry below carries it.
        folderCount.SpamCount = "N/A";
        newDefaultFolderCounts.Add(folderCount);

        folderCount = new SearchFolderCount();
        folderCount.FolderName = "All Spam Items";
        folderCount.FolderID = "allitems";
        folderCount.MalwareCount = "N/A";

        try
        {
          // For "allitems", GetCannedFilterDefinitionSpam sets no date range, so the spam count
          // depends only on the definition's defaults.
          folderCount.SpamCount = GetCannedFilterDefinitionSpam("allitems").ToString();
        }
        catch (Exception)
        {
          folderCount.SpamCount = "N/A";
        }

        newDefaultFolderCounts.Add(folderCount);

        lock (folderCountLock)
        {
          // Refill under the shared lock, as in GenerateFolderCounts.
          defaultFolderCounts.Clear();
          defaultFolderCounts.AddRange(newDefaultFolderCounts);
        }
      }
      finally
      {
        isGeneratingSpecialFolderCounts = false;
      }
    }

    /// <summary>
    /// Gets the canned filter definition.
    /// </summary>
    /// <param name="folderID">The folder ID.</param>
    /// <param name="fdef">The filter def.</param>
    public static void getCannedFilterDefinition(string folderID, ref IQuarFilterDef fdef)
    {
      // Every canned definition has auto-purge turned off before its filter is written; an unknown
      // folder id gets only this change.
      fdef.AutoPurgeEnabled = false;

      string date;
      if (folderID.Equals("today"))
      {
        // Dates use the invariant MM/dd/yyyy form of DateTime.Now, so the written value does not
        // depend on the thread culture.
        date = DateTime.Now.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
        QuarSimpleFilter filter = new QuarSimpleFilter("ItemDeliveryDatePart", FILTEROPERATORS.EQUAL, date);
        filter.SaveToFilterDef(fdef);
      }
      else if (folderID.Equals("yesterday"))
      {
        // Yesterday is an equality match on the previous day's date string.
        date = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
        QuarSimpleFilter filter = new QuarSimpleFilter("ItemDeliveryDatePart", FILTEROPERATORS.EQUAL, date);
        filter.SaveToFilterDef(fdef);
      }
      else if (folderID.Equals("allitems"))
      {
        // An AND filter with no conditions is saved, so nothing is excluded.
        QuarComplexFilter complexKeywordFilter = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);

        complexKeywordFilter.SaveToFilterDef(fdef);
      }
      else if (folderID.Equals("thisweek"))
      {
        string date_end = DateTime.Now.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
        // Walks back from now to the most recent Monday, or stays on today when it is Monday.
        DateTime monday = DateTime.Now;
        while (DayOfWeek.Monday != monday.DayOfWeek)
        {
          monday = monday.AddDays(-1);
        }

        date = monday.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);

        // The start and end conditions are joined under an AND expression, so the week runs from
        // Monday to today.
        QuarComplexFilter complexKeywordFilter = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
        QuarSimpleFilter filter = new QuarSimpleFilter("ItemDeliveryDatePart", FILTEROPERATORS.GTE, date);
        complexKeywordFilter.addCondition(filter);

        filter = new QuarSimpleFilter("ItemDeliveryDatePart", FILTEROPERATORS.LTE, date_end);
        complexKeywordFilter.addCondition(filter);
        complexKeywordFilter.SaveToFilterDef(fdef);
      }
    }

    #endregion

    #region Logging

    /// <summary>
    /// Trace log method.
    /// </summary>
    /// <param name="sMessage">The trace/information message.</param>
    private static void FileLog(string sMessage)
    {
      // Writes through System.Diagnostics.Trace under the CATEGORY value, so the output goes to
      // whatever trace listeners the process has configured.
      Trace.WriteLine(sMessage, CATEGORY);
    }

    #endregion
  }
}
