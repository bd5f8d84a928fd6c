/*
 * Serves as one dialog window for many tasks. SetDialogDisplayType picks a title and a content
 * control for a LoadDialogType and places it in ccContent, and any type not listed falls through
 * to a barcode report. The content controls receive the dialog itself, can end it through Finish
 * with a result in ReturnDataObject, and pass user requests out through the Raise methods to
 * events the caller subscribes to. A running firmware update is stopped on close; a close through
 * CloseThisDialog asks the user first.
 */
using System.Collections.Generic;
using System.Windows;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGDialogs
{
    /// <summary>
    /// The program's pop-up dialog: it shows one content per dialog type and hands back
    /// ReturnDataObject (null when cancelled).
    /// </summary>
    public partial class ConfigPopupDialog : Window
    {
        public delegate void OpenSelectedStatisticsDelegate(List<string> FileName);
        public event OpenSelectedStatisticsDelegate OpenSelectedStatistics;
        public delegate void OpenFolderBrowserDelegate();
        public event OpenFolderBrowserDelegate OpenFolderBrowser;
        public delegate void OpenSelectedFlashDrDelegate(string SelectedScannerPath);
        public event OpenSelectedFlashDrDelegate OpenSelectedFlashDr;
        public delegate void BackSelectedFlashDrDelegate();
        public event BackSelectedFlashDrDelegate BackSelectedFlashDr;

        /// <summary>
        /// Null until Finish sets it, so a dialog closed any other way hands back null.
        /// </summary>
        public object ReturnDataObject { get; set; }

        public ConfigPopupDialog()
        {
            InitializeComponent();
        }

        public void SetDialogDisplayType(GlobalEnumerations.LoadDialogType type, object data)
        {
            SetDialogDisplayType(type, data, null);
        }

        public void SetDialogDisplayType(GlobalEnumerations.LoadDialogType type, object data, object data2)
        {
            switch (type)
            {
                case GlobalEnumerations.LoadDialogType.FindUSBScannerConfigurationMode:
                    Title = "Choose the scanner to configure";
                    // Both scanner-choice types share one content and differ only in the title.
                    // Data that is not a scanner list is passed on as null.
                    ccContent.Content = new ScannerChoiceContent(this, data as List<RSMScanner>);
                    break;
                case GlobalEnumerations.LoadDialogType.FindConnectedScannerModeSelect:
                    Title = "Choose the scanner to update";
                    ccContent.Content = new ScannerChoiceContent(this, data as List<RSMScanner>);
                    break;
                case GlobalEnumerations.LoadDialogType.DownloadSingleFirmware:
                    Title = "Update Firmware";
                    // data must be the scanner and data2 the plug-in; anything else arrives as
                    // null.
                    ccContent.Content = new FirmwareContent(this, data as RSMScanner, data2 as ScannerPlugIn);
                    break;
                case GlobalEnumerations.LoadDialogType.ShowLoadConfiguration:
                    Title = "Load Configuration";
                    ccContent.Content = new LoadConfigurationContent(this, data as FindScannerFlow);
                    break;
                case GlobalEnumerations.LoadDialogType.SetParametersSPCIMode:
                    Title = "RS232 Scanner";
                    ccContent.Content = new SerialPortContent(this);
                    break;
                case GlobalEnumerations.LoadDialogType.OpenInternalExternal:
                    Title = "Import Statistics Files";
                    // Only this content makes the window take its height from the content.
                    SizeToContent = SizeToContent.Height;
                    ccContent.Content = new StorageChoiceContent(this);
                    break;
                case GlobalEnumerations.LoadDialogType.DisplayStatisticsInFolder:
                case GlobalEnumerations.LoadDialogType.DisplayScannersInFolder:
                    // Both folder types share one content, and the type passed to it tells them
                    // apart.
                    Title = type == GlobalEnumerations.LoadDialogType.DisplayStatisticsInFolder ? "Statistics Files" : "Staging Files";
                    ccContent.Content = new FolderFilesContent(this, type, data as string);
                    break;
                case GlobalEnumerations.LoadDialogType.UserPreferences:
                    Title = "Preferences";
                    ccContent.Content = new PreferencesContent(this);
                    break;
                case GlobalEnumerations.LoadDialogType.GlobalCheckForUpdatesDialog:
                    Title = "Check for Updates";
                    ccContent.Content = new UpdatesContent(this, data as CheckForUpdatesInfo);
                    break;
                default:
                    SetReportDialogDisplayType(type, data);
                    break;
            }
        }

        /// <summary>A printable barcode report: a configuration's, or a fixed one from the settings.</summary>
        public void SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType type, object data)
        {
            ReportContent report = new ReportContent();
            // Only a ConfigurationReport that carries a Scanner shows that configuration. Any
            // other type asks for a fixed report and uses its title when ShowFixedReport gives
            // one, or the type's name otherwise.
            if (type == GlobalEnumerations.LoadDialogType.ConfigurationReport && data is Scanner)
            {
                report.ShowConfiguration((Scanner)data);
                Title = "Configuration Report";
            }
            else
            {
                Title = report.ShowFixedReport(type) ?? type.ToString();
            }
            ccContent.Content = report;
        }

        /// <summary>
        /// Closes the dialog unless a job in it is running and the user keeps it; says whether
        /// the dialog closed.
        /// </summary>
        public bool CloseThisDialog()
        {
            FirmwareContent firmware = ccContent.Content as FirmwareContent;
            if (firmware != null && firmware.IsBusy)
            {
                // Answering No keeps the dialog open and the update running, and returns false.
                if (MessageBox.Show(this, "The firmware update is still running. Stop it and close?", Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return false;
                }
                firmware.Cancel();
            }
            // A dialog that is not visible is not closed here, yet the method still reports it as
            // closed.
            if (IsVisible)
            {
                Close();
            }
            return true;
        }

        internal void Finish(object result)
        {
            // The result is set before Close, so it is ready when ShowDialog returns.
            ReturnDataObject = result;
            Close();
        }

        internal void RaiseOpenSelectedStatistics(List<string> fileName)
        {
            OpenSelectedStatistics?.Invoke(fileName);
        }

        internal void RaiseOpenFolderBrowser()
        {
            OpenFolderBrowser?.Invoke();
        }

        internal void RaiseOpenSelectedFlashDr(string path)
        {
            OpenSelectedFlashDr?.Invoke(path);
        }

        internal void RaiseBackSelectedFlashDr()
        {
            BackSelectedFlashDr?.Invoke();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any other way of closing, such as the title-bar button, stops a running update
            // without asking.
            FirmwareContent firmware = ccContent.Content as FirmwareContent;
            if (firmware != null && firmware.IsBusy)
            {
                firmware.Cancel();
            }
            base.OnClosing(e);
        }
    }
}
