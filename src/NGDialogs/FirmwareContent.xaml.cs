/*
 * Runs a firmware update for one scanner without blocking the window. The constructor offers only
 * the plug-in versions whose download capability includes applying, and the Update button hands
 * the chosen version to RSMControl.UpdateFirmware on a background thread. That worker reports
 * progress and its final status back to the UI thread through the Dispatcher. The Cancel button
 * and the Cancel method only raise a flag, which the worker's cancel callback reads. IsBusy stays
 * true from the start of an update until Done runs, so the hosting dialog can check whether an
 * update is in progress.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGDialogs
{
    /// <summary>
    /// Sends one of the plug-in's firmware versions to a scanner, with progress and Cancel.
    /// "Discovered Scanners" returns "DSL".
    /// </summary>
    public partial class FirmwareContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        private readonly RSMScanner _Scanner;
        /// <summary>
        /// Volatile because the worker thread reads this flag through the cancel callback while the
        /// UI thread writes it.
        /// </summary>
        private volatile bool _Cancelled;

        public bool IsBusy { get; private set; }

        public FirmwareContent(ConfigPopupDialog dialog, RSMScanner scanner, ScannerPlugIn plugin)
        {
            InitializeComponent();
            _Dialog = dialog;
            _Scanner = scanner;
            txtScanner.Text = scanner.Model + "  " + scanner.SerialNumber + "  firmware " + scanner.Firmware;
            // Versions marked APPLY_ONLY or BOTH are listed, and every other capability is left
            // out.
            cbVersions.ItemsSource = plugin.ScannerPlugInVersionList.Values.Where(v =>
                v.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.APPLY_ONLY ||
                v.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.BOTH).ToList();
            cbVersions.SelectedIndex = 0;
        }

        public void Cancel()
        {
            _Cancelled = true;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            ScannerPlugInVersion version = cbVersions.SelectedItem as ScannerPlugInVersion;
            if (version == null)
            {
                return;
            }
            IsBusy = true;
            // Cleared before each run, so a Cancel from an earlier update does not stop the new
            // one at once.
            _Cancelled = false;
            // Update and the DSL exit stay disabled until Done runs, so a second worker cannot
            // start and the dialog cannot finish with "DSL" while firmware is being sent.
            btnUpdate.IsEnabled = btnDSL.IsEnabled = false;
            btnCancel.IsEnabled = true;
            txtStatus.Text = "Sending firmware " + version.Firmware + "...";
            RSMControl control = ApplicationManager.GetManager().RSMControl;
            Thread worker = new Thread(() =>
            {
                // Runs on the worker thread. Progress percentages are posted to the progress bar,
                // and the last lambda lets UpdateFirmware poll the cancel flag.
                RSMStatus status = control.UpdateFirmware(_Scanner, version.Firmware,
                    percent => Dispatcher.BeginInvoke(new System.Action(() => pbProgress.Value = percent)),
                    () => _Cancelled);
                // Posted behind the progress updates queued at the same priority, so Done runs
                // after the last of them.
                Dispatcher.BeginInvoke(new System.Action(() => Done(status, version.Firmware)));
            });
            // A background thread does not keep the process alive if the program exits during an
            // update.
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs on the UI thread and turns the buttons back to their idle state before it reports
        /// the status.
        /// </summary>
        private void Done(RSMStatus status, string firmware)
        {
            IsBusy = false;
            btnUpdate.IsEnabled = btnDSL.IsEnabled = true;
            btnCancel.IsEnabled = false;
            switch (status)
            {
                case RSMStatus.Ok:
                    txtStatus.Text = "The scanner now runs firmware " + firmware + ".";
                    // Reads the scanner's Firmware again so the header shows whatever value the
                    // scanner object now holds.
                    txtScanner.Text = _Scanner.Model + "  " + _Scanner.SerialNumber + "  firmware " + _Scanner.Firmware;
                    break;
                case RSMStatus.Cancelled:
                    txtStatus.Text = "The update was cancelled; the scanner keeps its firmware.";
                    // Only a cancelled update clears the bar. After a failure it keeps the last
                    // percentage reached.
                    pbProgress.Value = 0;
                    break;
                default:
                    txtStatus.Text = "The update failed: " + status + ".";
                    break;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void btnDSL_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish("DSL");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.CloseThisDialog();
        }
    }
}
