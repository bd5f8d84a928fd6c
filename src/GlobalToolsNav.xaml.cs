/*
 * A tools-and-help menu control that does little work itself. Most menu clicks either raise one of
 * the parameterless events declared below, leaving the host to act, or open a modal configuration
 * dialog whose content is picked by a dialog type per item. Help items call the static help
 * provider, and one item hands a web address to the system shell. Each event is raised by a direct
 * call, so a host has to subscribe to an event before its menu item can be clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using NGMasterPresenation;
using NGSolutionGlobals;
using NGStagingFlashDriveView;

namespace NGMasterPresenation
{
	public partial class GlobalToolsNav : UserControl
	{
		/// <summary>
		/// Every event here carries no arguments: it only signals which menu action was chosen, and
		/// the subscriber gathers whatever data it needs itself.
		/// </summary>
		public delegate void ImportPlugInDelegate();
		public event ImportPlugInDelegate ImportPlugIn;
		public delegate void OpenConfigsDelegate();
		public event OpenConfigsDelegate OpenConfigs;
		public delegate void About123ScanDelegate();
		public event About123ScanDelegate About123Scan;
		public delegate void PrintPairingBarcodeDelegate();
		public event PrintPairingBarcodeDelegate PrintPairingBarcode;
		public delegate void CheckForUpdatesDelegate();
		public event CheckForUpdatesDelegate CheckForUpdates;
        public delegate void OpenDataFormattingLibraryDelegate();
        public event OpenDataFormattingLibraryDelegate OpenDataFormattingLibrary;
        public delegate void OpenUserPreferencesDelegate();
        public event OpenUserPreferencesDelegate OpenUserPreferences;
        public delegate void CreateStagingFlashDriveDelegate();
        public event CreateStagingFlashDriveDelegate CreateStagingFlashDrive;
        public delegate void ImportStagingFlashDriveDelegate();
        public event ImportStagingFlashDriveDelegate ImportStagingFlashDrive;

        /// <summary>
        /// Raised by the statistics-import menu item, so the host can start that import from the
        /// tools menu.
        /// </summary>
        public delegate void ImportStatisticsFromToolsMenuDelegate();
        public event ImportStatisticsFromToolsMenuDelegate ImportStatisticsFromToolsMenu;

		public GlobalToolsNav()
		{
			this.InitializeComponent();
		}

		private void mniDebuggingConsole_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Debug Console Menu Hanlder (CLEAN)");
		}

		/// <summary>
		/// The pairing-barcode item only raises an event, unlike the pairing-cradle item below,
		/// which opens a dialog directly.
		/// </summary>
		private void mniPairingBarcode_Click(object sender, RoutedEventArgs e)
		{
			PrintPairingBarcode();
		}

		private void mniOptions_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("User Preferences/options Menu Hanlder (CLEAN)");
		}

		private void mniHowtoVideos_Click(object sender, RoutedEventArgs e)
		{
            showWebPage("http://www.scannervendor.example/scannerhowtovideos");
		}

        /// <summary>
        /// Passes the address to Process.Start, which hands it to the shell so the default handler
        /// opens it. Failures are shown as a message box instead of escaping the click handler.
        /// </summary>
        private void showWebPage(string URL)
        {
            try
            {
                System.Diagnostics.Process.Start(URL);
            }

            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // The first matching catch handles every Win32Exception, so one with any other
                // error code is swallowed silently and never reaches the general catch below.
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);

            }

            catch (System.Exception other)
            {
                // Any other exception type only shows its message text; the menu stays usable
                // afterwards.
                MessageBox.Show(other.Message);
            }
        }

		private void mniHelpIndex_Click(object sender, RoutedEventArgs e)
		{
			NGHelp.NGHelpProvider.ShowMainHelp();
		}

		/// <summary>
		/// Opens the same help topic as mniGlobalNavHelpOverview_Click below.
		/// </summary>
		private void mniNG123ScanHelp_Click(object sender, RoutedEventArgs e)
		{
			NGHelp.NGHelpProvider.ShowMainHelpAbout();
		}

		/// <summary>
		/// Shares the current-screen help call with mniGlobalNavToolsHelpThisScreen_Click.
		/// </summary>
		private void mniStartTabHelp_Click(object sender, RoutedEventArgs e)
		{
			NGHelp.NGHelpProvider.ShowCurrentScreenHelp();
		}

		private void mniHelpAbout_Click(object sender, RoutedEventArgs e)
		{
			// The About item defers to the host, which decides how to show the About window.
			About123Scan();
		}

		private void mniHelpCheckForUpdates_Click(object sender, RoutedEventArgs e)
		{
			CheckForUpdates();
		}

		private void mniToolsImportPlugIn_Click(object sender, RoutedEventArgs e)
		{
			ImportPlugIn();
		}

        private void DataFormattingLibrary_Click(object sender, RoutedEventArgs e)
        {
            OpenDataFormattingLibrary();
        }

        private void mniGlobalNavToolsResetToFactoryDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Every dialog item follows the same steps: create the dialog, set its Owner to the
            // main window, choose its content with a LoadDialogType and a null second argument,
            // then block in ShowDialog until it closes.
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            // The "as" cast yields null when the main window object is not a Window, and the
            // dialog then opens without an owner.
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.ResetSelectedDevicesToFactoryDefaults, null);

            // ShowDialog is modal, so this handler does not return until the user closes the
            // dialog.
            cpd.ShowDialog();
            cpd = null;

        }

        /// <summary>
        /// USB troubleshooting is reachable from both the tools menu and the help menu; both
        /// handlers pass the same dialog type.
        /// </summary>
        private void mniGlobalNavToolsUSBTroubleshooting_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.USBTroubleshooting, null);
            cpd.ShowDialog();
            cpd = null;

        }

        /// <summary>
        /// RS232 troubleshooting is likewise duplicated in mniGlobalNavHelpTroubleshootRS232_Click
        /// with the same dialog type.
        /// </summary>
        private void mniGlobalNavToolsTroubleshootRS232_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.TroubleshootRS232, null);
            cpd.ShowDialog();
            cpd = null;
        }

        /// <summary>
        /// The pairing cradle item opens the BluetoothConnectSetup dialog type.
        /// </summary>
        private void mniGlobalNavToolsPairingCradleBarcode_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.BluetoothConnectSetup, null);
            cpd.ShowDialog();
            cpd = null;
        }

        /// <summary>
        /// The serial profile items differ only in dialog type: the master item uses the parent
        /// setup, the slave item the child setup.
        /// </summary>
        private void mniGlobalNavToolsSerialProfileMasterBarcode_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.SerialProfileSetupParent, null);
            cpd.ShowDialog();
            cpd = null;
        }

        private void mniGlobalNavToolsSerialProfileSlaveBarcode_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.SerialProfileSetupChild, null);
            cpd.ShowDialog();
            cpd = null;
        }

        private void mniGlobalNavToolsHIDProfileMasterBarcode_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// The HID slave item opens the child HID profile setup.
        /// </summary>
        private void mniGlobalNavToolsHIDProfileSlaveBarcode_Click(object sender, RoutedEventArgs e)
        {
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;

            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.HIDProfileSetupChild, null);
            cpd.ShowDialog();
            cpd = null;
        }

        private void mniGlobalNavToolsHelpThisScreen_Click(object sender, RoutedEventArgs e)
        {
            NGHelp.NGHelpProvider.ShowCurrentScreenHelp();
        }

        private void mniGlobalNavHelpOverview_Click(object sender, RoutedEventArgs e)
        {
            NGHelp.NGHelpProvider.ShowMainHelpAbout();
        }

        /// <summary>
        /// The print-barcodes item raises OpenConfigs rather than opening a dialog, so the host
        /// decides what to show.
        /// </summary>
        private void mniPrintBarcodes_Click(object sender, RoutedEventArgs e)
        {
            OpenConfigs();
        }

        /// <summary>
        /// When the plug-in list fails to open, the user is told why.
        /// </summary>
        private void mniGlobalNavHelpSupportedScannersPlugIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NGApplicationManager.ApplicationManager.GetManager().ShowPluginList();
            }
            catch (Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }

        private void mniGlobalNavHelpUSBTroubleshooting_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog type as the tools-menu USB troubleshooting item above.
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.USBTroubleshooting, null);

            cpd.ShowDialog();
            cpd = null;
        }

        private void mniGlobalNavHelpTroubleshootRS232_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog type as the tools-menu RS232 item above.
            NGDialogs.ConfigPopupDialog cpd = new NGDialogs.ConfigPopupDialog();
            cpd.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            cpd.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.TroubleshootRS232, null);

            cpd.ShowDialog();
            cpd = null;
        }

        private void mniPreferences_Click(object sender, RoutedEventArgs e)
        {
            // Preferences are opened by the host through this event.
            OpenUserPreferences();
        }

        private void mniStagingFlashDrive_Click(object sender, RoutedEventArgs e)
        {

        }

        private void mniImportStatisticsFiles_Click(object sender, RoutedEventArgs e)
        {
            ImportStatisticsFromToolsMenu();
        }

        private void RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions GlobalAction)
        {
            // Builds routed event args that carry the chosen global action; the routed event
            // identity must be set before RaiseEvent, since WPF refuses args that have no
            // RoutedEvent.
            NGGlobalActionsRoutedEventArgs routEvnt = new NGGlobalActionsRoutedEventArgs();
            routEvnt.ConfigMenuAction = GlobalAction;
            routEvnt.RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent;
            // RaiseEvent starts routing from this control, so elements up the tree that listen for
            // this routed event receive the action.
            RaiseEvent(routEvnt);

        }

        private void mniImportStagingFlashDriveFiles_Click(object sender, RoutedEventArgs e)
        {
            // Importing and creating staging flash drive files are both left to the host through
            // separate events.
            ImportStagingFlashDrive();
        }

        private void mniCreateStagingFlashDriveFiles_Click(object sender, RoutedEventArgs e)
        {
            CreateStagingFlashDrive();
        }

	}
}
