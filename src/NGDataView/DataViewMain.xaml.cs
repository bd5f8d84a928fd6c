/*
 * Lets the user tick connected scanners and claims them for the data view through the manager. A
 * timer polls every half second for new scans and appends them to the list. _IsSaved tracks
 * unsaved data, which can be saved as a quoted CSV file. TerminateSession stops the polling and
 * releases every claimed scanner. A scanner already claimed by the statistics view cannot be
 * ticked here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NGApplicationManager;
using NGDialogs;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDataView
{
    /// <summary>
    /// The data view: the ticked scanners' scanned data, each with its time and scanner, saved
    /// to a CSV file.
    /// </summary>
    public partial class DataViewMain : UserControl
    {
        private readonly ObservableCollection<ScannedData> _Data = new ObservableCollection<ScannedData>();
        /// <summary>
        /// Starts when a scanner is ticked. As a DispatcherTimer it runs Collect on the UI thread,
        /// so _Data can be changed directly.
        /// </summary>
        private readonly DispatcherTimer _Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        private bool _IsSaved = true;

        public Guid TabGUID { get; set; }

        public DataViewMain()
        {
            InitializeComponent();
            lvData.ItemsSource = _Data;
            _Timer.Tick += (s, e) => Collect();
            Loaded += (s, e) =>
            {
                // Lists the scanners only on the first Loaded, because Loaded can fire again when
                // the control is shown again. The Refresh button rebuilds the list on demand.
                if (spScanners.Children.Count == 0)
                {
                    ListScanners();
                }
            };
        }

        private void ListScanners()
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            spScanners.Children.Clear();
            List<RSMScanner> scanners;
            if (manager.RSMControl.GetLocalScanners(out scanners) != RSMStatus.Ok)
            {
                // When the driver cannot be reached, a message replaces the list.
                spScanners.Children.Add(new TextBlock { Text = "The scanner driver cannot be reached." });
                return;
            }
            // Only scanners with a BluetoothState of 0 or 1 are listed.
            foreach (RSMScanner scanner in scanners.Where(s => s.BluetoothState <= 1))
            {
                CheckBox check = new CheckBox { Content = scanner.Model + " " + scanner.SerialNumber, Tag = scanner, Margin = new Thickness(0, 0, 0, 4) };
                // The box starts ticked when the manager already has this scanner in the data
                // view. IsChecked is set before the handlers are attached, so setting it does not
                // run Scanner_Checked.
                check.IsChecked = manager.IsSelectedInDataView(new ScannerEx(scanner.Model, "", "", scanner.SerialNumber, "", scanner.Firmware, true));
                check.Checked += Scanner_Checked;
                check.Unchecked += Scanner_Unchecked;
                spScanners.Children.Add(check);
            }
        }

        private void Scanner_Checked(object sender, RoutedEventArgs e)
        {
            RSMScanner scanner = (RSMScanner)((CheckBox)sender).Tag;
            ScannerEx scannerEx = new ScannerEx(scanner.Model, "", "", scanner.SerialNumber, "", scanner.Firmware, true);
            // A scanner used by the statistics view is refused: after the message, the box is
            // unticked again.
            if (ApplicationManager.GetManager().IsSelectedInStatsView(scannerEx))
            {
                MessageDialog dialog = new MessageDialog();
                dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ScannerAlreadySelected, scannerEx);
                dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                dialog.ShowDialog();
                ((CheckBox)sender).IsChecked = false;
                return;
            }
            ApplicationManager.GetManager().SelectInDataView(scanner);
            // Once started, the timer keeps running after the last scanner is unticked; only
            // TerminateSession stops it.
            _Timer.Start();
        }

        private void Scanner_Unchecked(object sender, RoutedEventArgs e)
        {
            ApplicationManager.GetManager().ReleaseDataViewScanner((RSMScanner)((CheckBox)sender).Tag);
        }

        private void Collect()
        {
            foreach (ScannedData scan in ApplicationManager.GetManager().CollectDataViewScans())
            {
                _Data.Add(scan);
                // Any new scan marks the data unsaved, and a tick with no scans leaves the flag
                // alone.
                _IsSaved = false;
            }
        }

        private bool Save()
        {
            string path = NGCommonDialogs.SaveFile("Save Scanned Data", null, "CSV files (*.csv)|*.csv", "scanned data.csv");
            if (path == null)
            {
                return false;
            }
            List<string> lines = new List<string> { "Time,Scanner,Data" };
            // The time is written in a fixed year-first format, and the scanner and data columns
            // are always quoted.
            lines.AddRange(_Data.Select(d => d.Time.ToString("yyyy-MM-dd HH:mm:ss") + "," + Csv(d.Scanner) + "," + Csv(d.Data)));
            File.WriteAllLines(path, lines);
            _IsSaved = true;
            return true;
        }

        private static string Csv(string value)
        {
            // Doubles each quote and wraps the value in quotes, so ab"c becomes "ab""c".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Asks to save unsaved data: Yes saves, No discards it, so that it is not asked again;
        /// true (Cancel, or a save not made) stops the close.
        /// </summary>
        public bool PromptSaveData()
        {
            // Nothing needs asking when everything is saved or the list is empty, and false lets
            // the close go on.
            if (_IsSaved || _Data.Count == 0)
            {
                return false;
            }
            MessageBoxResult answer = MessageBox.Show("The data view holds scanned data that is not saved. Save it?", "Data view", MessageBoxButton.YesNoCancel);
            if (answer == MessageBoxResult.Yes)
            {
                // A cancelled save dialog leaves the data unsaved and stops the close.
                return !Save();
            }
            if (answer == MessageBoxResult.No)
            {
                _IsSaved = true;
            }
            return answer == MessageBoxResult.Cancel;
        }

        /// <summary>Ends receiving and lets the scanners go.</summary>
        public void TerminateSession()
        {
            _Timer.Stop();
            foreach (RSMScanner scanner in ApplicationManager.GetManager().DataViewScanners)
            {
                ApplicationManager.GetManager().ReleaseDataViewScanner(scanner);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ListScanners();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing counts as saved, so an empty view is never asked about.
            _Data.Clear();
            _IsSaved = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }
    }
}
