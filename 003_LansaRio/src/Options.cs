/*
 * Holds the settings a configuration screen edits, each kept twice: the editable value and a
 * matching "Load" value kept as a baseline. RemotingPortsChanged, QuarStorePathLoadChanged and
 * QuarStorePublicUrlChanged compare the two copies to report what differs. Apart from those
 * comparisons, every member is a plain field or pass-through property with no checks. The three
 * reset methods each clear a separate group: edited values with migration flags, baseline values,
 * and processing flags, so a caller clears each group on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaRio
{
    public class Options
    {
        /// <summary>
        /// Edited values; each starts false, and the matching properties only read and write them.
        /// </summary>
        private bool enableDebugLogging = false;
        private bool clearDebugLogs = false;
        private bool keepEmailCopy = false;
        /// <summary>
        /// The enable and disable flags for each product are separate fields, not one value, so
        /// both of a pair can be true at once; only ResetProcessingValues clears these four.
        /// </summary>
        private bool enableMSECProcessing = false;
        private bool enableMEProcessing = false;
        private bool disableMSECProcessing = false;
        private bool disableMEProcessing = false;
        private bool failedMailsNotify = false;
        private bool isUpgradeFromMSEC_ME = false;

        /// <summary>
        /// This class never derives these flags from the path comparisons, and no reset method
        /// clears them.
        /// </summary>
        private bool quarStoreMatch = false;
        private bool quarStoresMoved = false;

        /// <summary>
        /// Move and delete choices for the two product stores; ResetValues clears all four together
        /// with IsUpgradeFromMSEC_ME.
        /// </summary>
        private bool moveMeQuarStore = false;
        private bool moveMsecQuarStore = false;
        private bool deleteMeQuarStore = false;
        private bool deleteMsecQuarStore = false;

        /// <summary>
        /// Baseline copies of the edited values, read back by the *Load properties; the edited
        /// fields never copy from them in this class.
        /// </summary>
        private bool enableDebugLoggingLoad = false;
        private bool keepEmailCopyLoad = false;
        private bool failedMailsNotifyLoad = false;

        /// <summary>
        /// Sizes and free space are stored as given, with no unit or range applied, and no reset
        /// method clears them.
        /// </summary>
        private double quarStoreSize;
        private double meQuarStoreSize;
        private double quarStoreFreeSpace;

        private MECuiModes uiMode = MECuiModes.NONE;
        /// <summary>
        /// The capacity of 3 only presizes the list and does not limit it; a longer list is stored
        /// as given.
        /// </summary>
        private List<int> remotingPorts = new List<int>(3);
        private string quarStoreRootPath = string.Empty;
        private string quarStorePublicUrl = string.Empty;

        private MECuiModes uiModeLoad = MECuiModes.NONE;
        /// <summary>
        /// Same sizing as remotingPorts; ResetLoadValues empties it in place, and
        /// RemotingPortsChanged reads it through RemotingPortsLoad.
        /// </summary>
        private List<int> remotingPortsLoad = new List<int>(3);
        private string quarStorePathLoad = string.Empty;
        private string meQuarStorePathLoad = string.Empty;
        private string msecQuarStorePathLoad = string.Empty;
        private string quarStorePublicUrlLoad = string.Empty;

        public bool IsUpgradeFromMSEC_ME
        {
            get
            {
                return isUpgradeFromMSEC_ME;
            }

            set
            {
                isUpgradeFromMSEC_ME = value;
            }
        }

        public bool MoveMSECQuarStore
        {
            get
            {
                return moveMsecQuarStore;
            }

            set
            {
                moveMsecQuarStore = value;
            }
        }

        public bool MoveMEQuarStore
        {
            get
            {
                return moveMeQuarStore;
            }

            set
            {
                moveMeQuarStore = value;
            }
        }

        public bool EnableDebugLogging
        {
            get
            {
                return enableDebugLogging;
            }
            set
            {
                enableDebugLogging = value;
            }
        }

        public bool ClearDebugLogs
        {
            get
            {
                return clearDebugLogs;
            }
            set
            {
                clearDebugLogs = value;
            }
        }

        public bool KeepEmailCopy
        {
            get
            {
                return keepEmailCopy;
            }
            set
            {
                keepEmailCopy = value;
            }
        }

        public bool EnableMEProcessing
        {
            get
            {
                return enableMEProcessing;
            }

            set
            {
                enableMEProcessing = value;
            }
        }

        public bool EnableMSECProcessing
        {
            get
            {
                return enableMSECProcessing;
            }

            set
            {
                enableMSECProcessing = value;
            }
        }

        public bool DisableMEProcessing
        {
            get
            {
                return disableMEProcessing;
            }

            set
            {
                disableMEProcessing = value;
            }
        }

        public bool DisableMSECProcessing
        {
            get
            {
                return disableMSECProcessing;
            }

            set
            {
                disableMSECProcessing = value;
            }
        }

        public bool FailedMailsNotify
        {
            get
            {
                return failedMailsNotify;
            }
            set
            {
                failedMailsNotify = value;
            }
        }

        public MECuiModes UIMode
        {
            get
            {
                return uiMode;
            }
            set
            {
                uiMode = value;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding to it changes this object; the setter
        /// replaces the list, and ResetValues clears whichever list is assigned at that moment,
        /// including one a caller also holds.
        /// </summary>
        public List<int> RemotingPorts
        {
            get
            {
                return remotingPorts;
            }
            set
            {
                remotingPorts = value;
            }
        }

        /// <summary>
        /// Reads and writes the field that QuarStorePathLoadChanged compares with
        /// QuarStorePathLoad.
        /// </summary>
        public string QuarStorePath
        {
            get
            {
                return quarStoreRootPath;
            }
            set
            {
                quarStoreRootPath = value;
            }
        }

        public string QuarStorePublicUrl
        {
            get
            {
                return quarStorePublicUrl;
            }
            set
            {
                quarStorePublicUrl = value;
            }
        }

        public double QuarStoreSize
        {
            get
            {
                return quarStoreSize;
            }
            set
            {
                quarStoreSize = value;
            }
        }

        public double MEQuarStoreSize
        {
            get
            {
                return meQuarStoreSize;
            }
            set
            {
                meQuarStoreSize = value;
            }
        }

        public double QuarStoreFreeSpace
        {
            get
            {
                return quarStoreFreeSpace;
            }
            set
            {
                quarStoreFreeSpace = value;
            }
        }

        public bool EnableDebugLoggingLoad
        {
            get
            {
                return enableDebugLoggingLoad;
            }
            set
            {
                enableDebugLoggingLoad = value;
            }
        }

        public bool KeepEmailCopyLoad
        {
            get
            {
                return keepEmailCopyLoad;
            }
            set
            {
                keepEmailCopyLoad = value;
            }
        }

        public bool FailedMailsNotifyLoad
        {
            get
            {
                return failedMailsNotifyLoad;
            }
            set
            {
                failedMailsNotifyLoad = value;
            }
        }

        public MECuiModes UIModeLoad
        {
            get
            {
                return uiModeLoad;
            }
            set
            {
                uiModeLoad = value;
            }
        }

        public List<int> RemotingPortsLoad
        {
            get
            {
                return remotingPortsLoad;
            }
            set
            {
                remotingPortsLoad = value;
            }
        }

        /// <summary>
        /// Compares the ports pair by pair in order, so the same ports in a different order count
        /// as changed. Only the pairs both lists hold are compared: the file may list more ports
        /// than the three that are edited. Two empty lists give false.
        /// </summary>
        public bool RemotingPortsChanged()
        {
            // Example: baseline [8085, 8086, 8087, 9000] and edited [8085, 8086, 8088] compare at
            // i = 0..2 and return true at i = 2. After ResetValues empties the edited list, the
            // bound is 0 and the result is false whatever the baseline holds.
            for (int i = 0; i < Math.Min(this.RemotingPortsLoad.Count, this.RemotingPorts.Count); i++)
            {
                if (this.RemotingPortsLoad[i] != this.RemotingPorts[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Baseline compared with QuarStorePath by QuarStorePathLoadChanged and cleared by
        /// ResetLoadValues.
        /// </summary>
        public string QuarStorePathLoad
        {
            get
            {
                return quarStorePathLoad;
            }
            set
            {
                quarStorePathLoad = value;
            }
        }

        public string MEQuarStorePathLoad
        {
            get
            {
                return meQuarStorePathLoad;
            }
            set
            {
                meQuarStorePathLoad = value;
            }
        }

        public string MSECQuarStorePathLoad
        {
            get
            {
                return msecQuarStorePathLoad;
            }
            set
            {
                msecQuarStorePathLoad = value;
            }

        }

        public bool QuarStoreMatch
        {
            get { return quarStoreMatch; }
            set { quarStoreMatch = value; }
        }

        public string QuarStorePublicUrlLoad
        {
            get
            {
                return quarStorePublicUrlLoad;
            }
            set
            {
                quarStorePublicUrlLoad = value;
            }
        }

        /// <summary>
        /// Normalises both paths before comparing, so "C:\Store\" and "C:\Store" count as equal.
        /// Case is ignored, so "c:\store" and "C:\Store" count as equal too.
        /// </summary>
        public bool QuarStorePathLoadChanged()
        {
            string targPath = string.Empty;
            string sourcePath = string.Empty;
            try
            {
                // GetFullPath also resolves a relative path against the current directory, so
                // "Store" and the full path of Store in that directory compare equal.
                targPath = System.IO.Path.GetFullPath(quarStoreRootPath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
                sourcePath = System.IO.Path.GetFullPath(quarStorePathLoad).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            }
            catch
            {
                // An empty, null or malformed path makes GetFullPath throw, so an unresolvable
                // path on either side counts as changed; after both reset methods the two paths
                // are empty and the result is true.
                return true;
            }

            // The normalised strings are compared ignoring case, as Windows paths are.
            if (targPath.Equals(sourcePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool QuarStoresMoved
        {
            get
            {
                return quarStoresMoved;
            }
            set
            {
                quarStoresMoved = value;
            }
        }

        public bool DeleteMeQuarStore
        {
            get
            {
                return deleteMeQuarStore;
            }
            set
            {
                deleteMeQuarStore = value;
            }
        }

        public bool DeleteMsecQuarStore
        {
            get
            {
                return deleteMsecQuarStore;
            }
            set
            {
                deleteMsecQuarStore = value;
            }
        }

        public bool QuarStorePublicUrlChanged()
        {
            if (string.Equals(this.quarStorePublicUrl.ToLowerInvariant(), this.quarStorePublicUrlLoad.ToLowerInvariant()))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Clears the edited values and the move, delete and upgrade flags; processing flags,
        /// sizes, QuarStoreMatch and QuarStoresMoved keep their values.
        /// </summary>
        public void ResetValues()
        {
            enableDebugLogging = false;
            clearDebugLogs = false;
            keepEmailCopy = false;
            failedMailsNotify = false;
            uiMode = MECuiModes.NONE;
            // Clear empties the assigned list in place instead of replacing it.
            remotingPorts.Clear();
            quarStoreRootPath = string.Empty;
            quarStorePublicUrl = string.Empty;
            isUpgradeFromMSEC_ME = false;
            moveMeQuarStore = false;
            moveMsecQuarStore = false;
            deleteMeQuarStore = false;
            deleteMsecQuarStore = false;
            isUpgradeFromMSEC_ME = false;
        }

        /// <summary>
        /// Clears the baseline values read by the comparison methods; MEQuarStorePathLoad and
        /// MSECQuarStorePathLoad keep their values.
        /// </summary>
        public void ResetLoadValues()
        {
            enableDebugLoggingLoad = false;
            KeepEmailCopyLoad = false;
            failedMailsNotifyLoad = false;
            uiModeLoad = MECuiModes.NONE;
            remotingPortsLoad.Clear();
            quarStorePathLoad = string.Empty;
            quarStorePublicUrlLoad = string.Empty;
        }

        /// <summary>
        /// Clears all four enable and disable processing flags, which neither other reset touches.
        /// </summary>
        public void ResetProcessingValues()
        {
            enableMSECProcessing = false;
            enableMEProcessing = false;
            disableMSECProcessing = false;
            disableMEProcessing = false;
        }
    }
}
