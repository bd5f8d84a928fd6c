/*
 * Shows one scanner's identity and counters. While a scanner is attached, a DispatcherTimer keeps
 * the counters current by re-reading them through RSMControl every five seconds. Data comes from
 * ShowScanner, which also starts the timer, or from LoadDOM, which reads a statistics file and
 * does not start it. StopListener and StartListener pause and resume the polling. Saving writes
 * StatSC to a path the user picks and asks the host to refresh its recent files.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NGApplicationManager;
using NGDialogs;
using NGSolutionGlobals;

namespace NGStatisticsView
{
    /// <summary>
    /// A scanner's counters, read from the scanner (and followed while open) or from a
    /// statistics file; saved to a .ngstat file.
    /// </summary>
    public partial class StatisticsMasterView : UserControl
    {
        public delegate void UpdateStatFileTabNameDelegate(string name);
        public event UpdateStatFileTabNameDelegate StatFileTabNameUpdated;
        public delegate void RefreshRecentFileDelegate();
        public event RefreshRecentFileDelegate RefreshRecentFiles;

        /// <summary>
        /// A DispatcherTimer's Tick runs on the UI thread, so ReadCounters can update the list
        /// directly.
        /// </summary>
        private readonly DispatcherTimer _Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

        public Guid TabGUID { get; set; }
        /// <summary>
        /// Starts as an empty StatScanner so that Show and the default save name have an object
        /// before any data is loaded.
        /// </summary>
        public StatScanner StatSC { get; private set; } = new StatScanner();

        public StatisticsMasterView()
        {
            InitializeComponent();
            _Timer.Tick += (s, e) => ReadCounters();
        }

        /// <summary>Shows counters read from an attached scanner and follows them.</summary>
        public void ShowScanner(StatScanner stats)
        {
            StatSC = stats;
            Show();
            _Timer.Start();
        }

        /// <summary>Opens a statistics file: [path, name, ""].</summary>
        public void LoadDOM(List<string> fileName)
        {
            StatScanner stats;
            // Only the first entry, the path, is read. A result other than Valid leaves StatSC and
            // the view unchanged and raises no events.
            if (ApplicationManager.GetManager().GetScannerStatistics(fileName[0], out stats) == GlobalEnumerations.ScannerObjectStates.Valid)
            {
                StatSC = stats;
                Show();
                // The given name is used when there is one; otherwise the tab is named model,
                // underscore, serial, for example DS1_A.
                StatFileTabNameUpdated?.Invoke(fileName.Count > 1 && !string.IsNullOrEmpty(fileName[1]) ? fileName[1] : stats.Model + "_" + stats.SerialNumber);
                RefreshRecentFiles?.Invoke();
            }
        }

        private void Show()
        {
            txtScanner.Text = StatSC.Model + "  " + StatSC.SerialNumber + "  firmware " + StatSC.Firmware;
            // Setting ItemsSource to null first forces the ListView to rebind. This is needed
            // because after ReadCounters, Counters is the same list object, refilled in place.
            lvCounters.ItemsSource = null;
            lvCounters.ItemsSource = StatSC.Counters;
        }

        private void ReadCounters()
        {
            List<KeyValuePair<string, string>> counters;
            // Skipped when no scanner object is attached, as after LoadDOM, and when the read
            // fails; either way the last counters stay on screen.
            if (StatSC.Scanner != null && ApplicationManager.GetManager().RSMControl.ReadCounters(StatSC.Scanner, out counters) == NGScannerCommunication.RSMStatus.Ok)
            {
                // Refilled in place rather than replaced, so StatSC keeps the same Counters
                // instance.
                StatSC.Counters.Clear();
                StatSC.Counters.AddRange(counters);
                Show();
            }
        }

        /// <summary>Stops following the scanner.</summary>
        public void StopListener()
        {
            _Timer.Stop();
        }

        /// <summary>Follows the scanner again after StopListener.</summary>
        public void StartListener()
        {
            _Timer.Start();
        }

        /// <summary>Saves the counters to a file the user chooses; cancelled, nothing changes.</summary>
        public void ucStatistics_SavetoPC()
        {
            string path = NGCommonDialogs.SaveFile("Save Statistics", ApplicationManager.Paths.StatisticsPath,
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/statistics/filter"), StatSC.Model + "_" + StatSC.SerialNumber + ".ngstat");
            // With no path returned, nothing is saved and recent files are not refreshed.
            if (path == null)
            {
                return;
            }
            try
            {
                ApplicationManager.GetManager().SaveStatistics(StatSC, path);
                RefreshRecentFiles?.Invoke();
            }
            catch (Exception e)
            {
                MessageBox.Show("The statistics could not be saved: " + e.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ucStatistics_SavetoPC();
        }
    }
}
