/*
 * Lists the attached scanners and opens one in a StatisticsMasterView added to
 * StatsMasterViewGrid, then hides the list panel. Only scanners with a Bluetooth state of at most
 * 1 and an available latest plug-in are offered. Before reading, it refuses a scanner that is
 * already selected in the data or statistics view. After opening, it forwards the inner view's
 * recent-file refreshes and renames the tab to model and serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGDialogs;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGStatisticsView
{
    /// <summary>
    /// A new statistics tab: lists the attached scanners whose model has a plug-in (a saved
    /// statistics file opens only then); opening one reads its counters into a
    /// StatisticsMasterView, the first child of StatsMasterViewGrid.
    /// </summary>
    public partial class StatisticsViewScannerList : UserControl
    {
        public delegate void UpdateStatTabHeaderDelegate(string name);
        public event UpdateStatTabHeaderDelegate StatTabNameChanged;
        public delegate void RefreshRecentFileDelegate();
        public event RefreshRecentFileDelegate RefreshRecentFiles;

        public Guid TabGUID { get; set; }
        public bool StatsScannerOpened { get; private set; }

        public StatisticsViewScannerList()
        {
            InitializeComponent();
            ListScanners();
        }

        private void ListScanners()
        {
            List<RSMScanner> scanners;
            // If the scanner query fails, the list becomes empty instead of keeping the old
            // entries.
            lbScanners.ItemsSource = ApplicationManager.GetManager().RSMControl.GetLocalScanners(out scanners) == RSMStatus.Ok
                ? scanners.Where(s => s.BluetoothState <= 1 && s.LatestPlugIn.IsAvailable).ToList()
                : new List<RSMScanner>();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ListScanners();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            RSMScanner scanner = lbScanners.SelectedItem as RSMScanner;
            if (scanner == null)
            {
                return;
            }
            ApplicationManager manager = ApplicationManager.GetManager();
            // Only model, serial and firmware are filled in; those fields are what the
            // already-selected checks get to compare.
            ScannerEx scannerEx = new ScannerEx(scanner.Model, "", "", scanner.SerialNumber, "", scanner.Firmware, false);
            if (manager.IsSelectedInDataView(scannerEx) || manager.IsSelectedInStatsView(scannerEx))
            {
                MessageDialog dialog = new MessageDialog();
                dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ScannerAlreadySelected, scannerEx);
                dialog.Owner = manager.MainWindowObject as Window;
                dialog.ShowDialog();
                return;
            }
            StatScanner stats = manager.ReadScannerStatistics(scanner);
            if (stats == null)
            {
                // If the read returns null, a message is shown and the scanner list stays visible.
                MessageBox.Show("The statistics of " + scanner.Model + " " + scanner.SerialNumber + " could not be read.");
                return;
            }
            StatisticsMasterView view = new StatisticsMasterView();
            view.TabGUID = TabGUID;
            // The inner view's refresh requests are passed on to this control's own listeners.
            view.RefreshRecentFiles += () => RefreshRecentFiles?.Invoke();
            view.ShowScanner(stats);
            StatsMasterViewGrid.Children.Add(view);
            dpScanners.Visibility = Visibility.Collapsed;
            // Set here only; this class never clears it.
            StatsScannerOpened = true;
            StatTabNameChanged?.Invoke(stats.Model + "_" + stats.SerialNumber);
        }
    }
}
