/*
 * Lists the scanners the communication layer reports and runs jobs on the selected ones. The
 * constructor hooks ScannersChanged and starts listening, so the list is rebuilt on the UI thread
 * whenever scanners change; StopListener undoes both. Load and Update firmware both go through
 * Run, which takes a snapshot of the selection and works through it on one background thread,
 * posting each scanner's result line to lbResults. _Abort, set by Stop or AbortAll, is checked
 * between scanners and during a firmware transfer, and only one job runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// The Discovered Scanners tab: the attached scanners, followed as they arrive and leave.
    /// Configure raises GetRSMScanner; Load sends the chosen configuration file to the selected
    /// scanners; Update firmware sends each the newest firmware its latest plug-in may send, when
    /// that is newer than the scanner's.
    /// </summary>
    public partial class DiscoveredScannerList : UserControl
    {
        /// <summary>
        /// _Worker holds the thread of the last job and stays set after that job ends, which is why
        /// IsBusy also checks IsAlive. _Abort is volatile because the UI thread sets it while the
        /// worker reads it.
        /// </summary>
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
            // Loaded fires every time the control enters the visual tree, so the list is re-read
            // each time the tab is shown.
            Loaded += (s, e) => ListScanners();
        }

        /// <summary>
        /// The list serves the device configurator, the one context there is, so the context
        /// changes nothing here.
        /// </summary>
        public void SetScannerContext(GlobalEnumerations.ScannerContext context)
        {
        }

        /// <summary>
        /// The tab offers every action whatever mode opened it, and an open tab is reused in
        /// either mode, so the mode changes nothing here.
        /// </summary>
        public void SetScannerAction(GlobalEnumerations.FindScannerMode mode)
        {
        }

        private void Control_ScannersChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the rebuild onto the UI thread without waiting, whatever thread
            // raised the event.
            Dispatcher.BeginInvoke(new Action(ListScanners));
        }

        private void ListScanners()
        {
            List<RSMScanner> scanners;
            // When the scan fails, the list keeps what it showed before. A successful scan
            // replaces ItemsSource with new scanner objects, so the current selection is lost.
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
            // Returns true at once when no job was ever started. Otherwise it waits up to ten
            // seconds for the worker, and false means the worker was still running then.
            _Abort = true;
            return _Worker == null || _Worker.Join(TimeSpan.FromSeconds(10));
        }

        /// <summary>Stops following the scanners.</summary>
        public void StopListener()
        {
            RSMControl control = ApplicationManager.GetManager().RSMControl;
            control.ScannersChanged -= Control_ScannersChanged;
            control.StopListening();
        }

        private List<RSMScanner> Selected
        {
            // Builds a fresh list on every read, so later changes to the list view do not reach a
            // running job.
            get { return lvScanners.SelectedItems.Cast<RSMScanner>().ToList(); }
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            RSMScanner scanner = lvScanners.SelectedItem as RSMScanner;
            if (scanner != null)
            {
                // Only the first selected scanner is used, and with nothing selected no event is
                // raised.
                RaiseEvent(new NGGlobalActionsRoutedEventArgs { RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent, ConfigMenuAction = GlobalEnumerations.GlobalActions.GetRSMScanner, DataObject = scanner });
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            string file = FileName;
            // A file already chosen (IsFileSelected with FileName) is used as it is. Otherwise the
            // user picks one, only the first is taken, and cancelling ends the load with nothing
            // written.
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
            // Any state other than Valid stops the load before any scanner is touched, and the
            // state is listed as the reason.
            if (configuration.State != GlobalEnumerations.ScannerObjectStates.Valid)
            {
                lbResults.Items.Add(file + " cannot be loaded: " + configuration.State);
                return;
            }
            // Each scanner whose model differs from the configuration's model is reported and
            // skipped, while the others are still loaded.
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
                ApplicationManager manager = ApplicationManager.GetManager();
                ScannerPlugInVersion newest = null;
                // Only versions that may be sent are considered. CompareFirmware(a, b) returning
                // NEWER means b is newer than a. For example, with versions A, C, B where C is the
                // newest, newest goes A, then C, and stays C.
                foreach (ScannerPlugInVersion version in scanner.LatestPlugIn.ScannerPlugInVersionList.Values.Where(v => v.FirmwareDownloadCapability != GlobalEnumerations.FirmwareDownloadCapabilities.NONE))
                {
                    if (newest == null || manager.CompareFirmware(newest.Firmware, version.Firmware) == GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)
                    {
                        newest = version;
                    }
                }
                if (newest == null)
                {
                    return "the plug-in offers no firmware that can be sent";
                }
                // Firmware is sent only when the newest version offered is newer than the
                // scanner's; the same or an older version is reported and skipped.
                if (manager.CompareFirmware(scanner.Firmware, newest.Firmware) != GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)
                {
                    return "firmware " + scanner.Firmware + " is not older than " + newest.Firmware + ", the newest the plug-in offers";
                }
                // No progress is reported. The cancel callback reads _Abort, so Stop can end a
                // running transfer.
                RSMStatus status = manager.RSMControl.UpdateFirmware(scanner, newest.Firmware, null, () => _Abort);
                return status == RSMStatus.Ok ? "firmware " + newest.Firmware + " sent" : "firmware update " + status;
            });
        }

        /// <summary>Runs a job on each scanner in the background, listing each result.</summary>
        private void Run(List<RSMScanner> scanners, Func<RSMScanner, string> job)
        {
            // A second job is ignored while one is running, and so is an empty selection.
            if (IsBusy() || scanners.Count == 0)
            {
                return;
            }
            // _Abort must be cleared before the thread starts, or a stop left over from an earlier
            // job would end this one at once.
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
                    // The job runs on the worker thread; only the result line is posted, because
                    // lbResults may be touched only on the UI thread.
                    string result = job(scanner);
                    Dispatcher.BeginInvoke(new Action(() => lbResults.Items.Add(scanner.Model + " " + scanner.SerialNumber + ": " + result)));
                }
                // This is queued after every result line, also after a break on abort. So Stop is
                // disabled and the list is re-read, showing any new firmware, once the last line
                // is in.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnStop.IsEnabled = false;
                    ListScanners();
                }));
            });
            // As a background thread it does not keep the process alive when the program closes.
            _Worker.IsBackground = true;
            _Worker.Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            AbortAll(false);
        }
    }
}
