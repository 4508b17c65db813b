/*
 * Exposes filtering and folder counting through instance methods that each forward to the static
 * FilterHandler, so the class keeps no state of its own. Snapshots come from a stored filter
 * looked up by ID or from a filter string the caller passes, and both end in the same snapshot
 * call with the same fixed extra arguments. Folder counts come back as two SearchFolderCount lists
 * through out parameters.
 */
using System.Collections.Generic;
using SelraNix.ML.QSS;
using SelraNix.ML.Quar;
using SelraNix.ML.Quar.Base;
using MEC;

namespace MEC.ML.QuarFilterManager
{
    public class FilterManager
    {
        public IQuarSnapshot GetSnapshot(string filterID, int itemsPerPage)
        {
            // The ID is first resolved to its definition string, so from here on this matches
            // GetSnapshotWithXML.
            var filterDef = FilterHandler.GetFilterDefString(filterID);


            return FilterHandler.GetSnapShotFromFilter(filterDef, itemsPerPage, true, 0);

        }
        public IQuarSnapshot GetSnapshotWithXML(string xmlFilter, int itemsPerPage)
        {

            return FilterHandler.GetSnapShotFromFilter(xmlFilter, itemsPerPage, true, 0);

        }
        public IQuarFilterDef GetFilterDefinition(string filterID)
        {
            return FilterHandler.GetFilterDefinition(filterID);
        }
        public void SaveFilterDefinition(IQuarFilterDef filterDef)
        {
            FilterHandler.SaveFilterDefinition(filterDef);
        }
        public void TriggerFullFolderCount(out List<SearchFolderCount> _folderCounts, out List<SearchFolderCount> _defaultFolderCounts)
        {
            FilterHandler.TriggerFullFolderCount(out _folderCounts, out _defaultFolderCounts);
        }
        public bool IsFolderCounterReady(out List<SearchFolderCount> _folderCounts, out List<SearchFolderCount> _defaultFolderCounts)
        {
            return FilterHandler.IsFolderCounterReady(out _folderCounts, out _defaultFolderCounts);
        }
        public bool CheckESEDatabase()
        {
            // A new ESEDbInfo is built on every call, so nothing is kept between checks.
            ESEDbInfo dbInfo = new ESEDbInfo();
            return dbInfo.GetQuarInfoandTestDB();
        }
    }

    public class SearchFolderCount
    {
        public string FolderID { get; set; }
        public string FolderName { get; set; }
        /// <summary>
        /// Counts are held as strings rather than numbers.
        /// </summary>
        public string MalwareCount { get; set; }
        public string SpamCount { get; set; }
        public string AutoPurge { get; set; }

    }
}
