/*
 * Tracks which connected scanners the data view and the statistics view have selected, and the
 * running update check. The two private lists are the shared state: selecting adds an entry,
 * releasing removes every entry with the same model and serial number, and the IsSelected checks
 * match a ScannerEx by those same two fields. Reading statistics through RSMControl also holds the
 * scanner for the statistics view, and CancelUpdateProcess deletes any files the update process
 * fetched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NGSolutionGlobals;

namespace NGApplicationManager
{
    public partial class ApplicationManager
    {
        /// <summary>
        /// Entries are added without a duplicate check and are told apart by model and serial
        /// number when released or queried.
        /// </summary>
        private readonly List<RSMScanner> _DataViewScanners = new List<RSMScanner>();
        private readonly List<RSMScanner> _StatsViewScanners = new List<RSMScanner>();

        /// <summary>The update process the last check started: what it found and fetched.</summary>
        public CheckForUpdatesInfo UpdateProcess { get; set; }

        private static bool IsSame(RSMScanner scanner, ScannerEx other)
        {
            return scanner.Model == other.Model && scanner.SerialNumber == other.SerialNumber;
        }

        public List<RSMScanner> DataViewScanners
        {
            // Returns a copy, so callers cannot change the selection through it.
            get { return new List<RSMScanner>(_DataViewScanners); }
        }

        public void SelectInDataView(RSMScanner scanner)
        {
            _DataViewScanners.Add(scanner);
        }

        public void ReleaseDataViewScanner(RSMScanner scanner)
        {
            // Every entry with the same model and serial number goes, so a scanner selected twice
            // is released by one call.
            _DataViewScanners.RemoveAll(s => s.Model == scanner.Model && s.SerialNumber == scanner.SerialNumber);
        }

        /// <summary>The data scanned since the last call by the scanners selected in the data view.</summary>
        public List<ScannedData> CollectDataViewScans()
        {
            List<ScannedData> scans = new List<ScannedData>();
            foreach (RSMScanner scanner in _DataViewScanners)
            {
                // Time is the moment of collection, not of the scan, so data taken in one call
                // share nearly the same stamp.
                foreach (string data in RSMControl.TakeScannedData(scanner))
                {
                    scans.Add(new ScannedData { Time = System.DateTime.Now, Scanner = scanner.Model + " " + scanner.SerialNumber, Data = data });
                }
            }
            return scans;
        }

        /// <summary>
        /// Reads a scanner's counters through RSMControl and holds the scanner for the statistics
        /// view; null when it cannot be read.
        /// </summary>
        public StatScanner ReadScannerStatistics(RSMScanner scanner)
        {
            List<KeyValuePair<string, string>> counters;
            if (RSMControl.ReadCounters(scanner, out counters) != NGScannerCommunication.RSMStatus.Ok)
            {
                return null;
            }
            StatScanner stats = new StatScanner { Model = scanner.Model, SerialNumber = scanner.SerialNumber, Firmware = scanner.Firmware, Scanner = scanner };
            stats.Counters.AddRange(counters);
            // The scanner is held only after its counters were read.
            HoldStatsViewScanner(scanner);
            return stats;
        }

        public bool IsSelectedInDataView(ScannerEx scanner)
        {
            return _DataViewScanners.Any(s => IsSame(s, scanner));
        }

        public void HoldStatsViewScanner(RSMScanner scanner)
        {
            _StatsViewScanners.Add(scanner);
        }

        public void ReleaseStatsViewScanner(RSMScanner scanner)
        {
            // A null scanner is ignored here, unlike in ReleaseDataViewScanner.
            if (scanner != null)
            {
                _StatsViewScanners.RemoveAll(s => s.Model == scanner.Model && s.SerialNumber == scanner.SerialNumber);
            }
        }

        public bool IsSelectedInStatsView(ScannerEx scanner)
        {
            return _StatsViewScanners.Any(s => IsSame(s, scanner));
        }

        /// <summary>Drops the running update process: what it found and any file it fetched.</summary>
        public void CancelUpdateProcess()
        {
            if (UpdateProcess != null)
            {
                // Only fetched files that still exist are deleted; a failing delete throws and
                // leaves UpdateProcess in place.
                foreach (UpdateItem item in UpdateProcess.Updates.Where(u => u.LocalFile != null && File.Exists(u.LocalFile)))
                {
                    File.Delete(item.LocalFile);
                }
                UpdateProcess.Updates.Clear();
                UpdateProcess = null;
            }
        }
    }
}
