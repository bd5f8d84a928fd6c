using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// The Discovered Scanners tab: the attached scanners, followed as they arrive and leave.
    /// Configure raises GetRSMScanner; Load sends the chosen configuration file to the selected
    /// scanners; Update firmware sends each its latest plug-in's firmware.
    /// </summary>
    public partial class DiscoveredScannerList : UserControl
    {
        private GlobalEnumerations.FindScannerMode _Mode;
        private Thread _Worker;
        private volatile bool _Abort;

        public Guid TabGUID { get; set; }
        public string FileName { get; set; } = "";
        public bool IsFileSelected { get; set; }

        public DiscoveredScannerList()
        {
            InitializeComponent();
            RSMControl control = ApplicationManager.GetManager().RSMControl;
            control.ScannersChanged += Control_ScannersChanged;
            control.ListenForScanners();
            Loaded += (s, e) => ListScanners();
        }

        /// <summary>
        /// The list serves the device configurator, the one context there is, so the context
        /// changes nothing here.
        /// </summary>
        public void SetScannerContext(GlobalEnumerations.ScannerContext context)
        {
        }

        public void SetScannerAction(GlobalEnumerations.FindScannerMode mode)
        {
            _Mode = mode;
            txtMode.Text = mode == GlobalEnumerations.FindScannerMode.UpdateFirmwareMode
                ? "Select the scanners whose firmware to update."
                : "Select a scanner to configure, or scanners to load a configuration onto.";
            btnFirmware.Visibility = mode == GlobalEnumerations.FindScannerMode.UpdateFirmwareMode ? Visibility.Visible : Visibility.Collapsed;
            btnConfigure.Visibility = btnLoad.Visibility = mode == GlobalEnumerations.FindScannerMode.ShowAll ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Control_ScannersChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ListScanners));
        }

        private void ListScanners()
        {
            List<RSMScanner> scanners;
            if (ApplicationManager.GetManager().RSMControl.GetLocalScanners(out scanners) == RSMStatus.Ok)
            {
                lvScanners.ItemsSource = scanners.Where(s => s.BluetoothState <= 1).ToList();
            }
        }

        /// <summary>True while loading or sending firmware runs.</summary>
        public bool IsBusy()
        {
            return _Worker != null && _Worker.IsAlive;
        }

        /// <summary>Stops the running job; says whether it stopped.</summary>
        public bool AbortAll(bool closingApplication)
        {
            _Abort = true;
            return _Worker == null || _Worker.Join(TimeSpan.FromSeconds(10));
        }

        /// <summary>Stops following the scanners.</summary>
        public void StopListner()
        {
            RSMControl control = ApplicationManager.GetManager().RSMControl;
            control.ScannersChanged -= Control_ScannersChanged;
            control.StopListening();
        }

        private List<RSMScanner> Selected
        {
            get { return lvScanners.SelectedItems.Cast<RSMScanner>().ToList(); }
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            RSMScanner scanner = lvScanners.SelectedItem as RSMScanner;
            if (scanner != null)
            {
                RaiseEvent(new NGGlobalActionsRoutedEventArgs { RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent, ConfigMenuAction = GlobalEnumerations.GlobalActions.GetRSMScanner, DataObject = scanner });
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            string file = FileName;
            if (!IsFileSelected)
            {
                string[] files = NGDialogs.NGCommonDialogs.OpenConfiguration(ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                    ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/filter"), false);
                if (files == null)
                {
                    return;
                }
                file = files[0];
            }
            Scanner configuration = ApplicationManager.GetManager().GetScanner(file);
            if (configuration.State != GlobalEnumerations.ScannerObjectStates.Valid)
            {
                lbResults.Items.Add(file + " cannot be loaded: " + configuration.State);
                return;
            }
            Run(Selected, scanner => scanner.Model != configuration.Model
                ? "not a " + configuration.Model
                : ApplicationManager.GetManager().RSMControl.LoadConfiguration(configuration, scanner) == RSMStatus.Ok ? "configuration loaded" : "loading failed");
        }

        private void btnFirmware_Click(object sender, RoutedEventArgs e)
        {
            Run(Selected, scanner =>
            {
                if (!scanner.LatestPlugIn.IsAvailable)
                {
                    return "no plug-in";
                }
                RSMStatus status = ApplicationManager.GetManager().RSMControl.UpdateFirmware(scanner, scanner.LatestPlugIn.Firmware, null, () => _Abort);
                return status == RSMStatus.Ok ? "firmware " + scanner.LatestPlugIn.Firmware + " sent" : "firmware update " + status;
            });
        }

        /// <summary>Runs a job on each scanner in the background, listing each result.</summary>
        private void Run(List<RSMScanner> scanners, Func<RSMScanner, string> job)
        {
            if (IsBusy() || scanners.Count == 0)
            {
                return;
            }
            _Abort = false;
            btnStop.IsEnabled = true;
            lbResults.Items.Clear();
            _Worker = new Thread(() =>
            {
                foreach (RSMScanner scanner in scanners)
                {
                    if (_Abort)
                    {
                        break;
                    }
                    string result = job(scanner);
                    Dispatcher.BeginInvoke(new Action(() => lbResults.Items.Add(scanner.Model + " " + scanner.SerialNumber + ": " + result)));
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnStop.IsEnabled = false;
                    ListScanners();
                }));
            });
            _Worker.IsBackground = true;
            _Worker.Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            AbortAll(false);
        }
    }
}
