/*
 * Main application window that hosts the tab controller and the global tools bar, turning their
 * events and keyboard shortcuts into calls on the tab controller, on dialogs and on the
 * application manager. Window closing, the close button, Ctrl+Q and session ending all go through
 * ucMainTabController.CloseApplication, and in Closing and SessionEnding the window bounds and
 * state are saved only when that call returns true. After load, a one-shot timer either offers a
 * first-run update check or, if a preference allows, starts a background update check whose
 * completion is run on the UI thread. The window also hooks its own Win32 message processing so
 * that a maximised window fills the monitor work area, and it shows the system menu when the
 * gdWindowController grid is right-clicked.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NGSolutionGlobals;
using System.Windows.Interop;
using NGDialogs;
using NGApplicationManager;
using NGCheckForUpdates;

namespace NGMasterPresenation
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 values passed to the user32 calls below: WM_SYSCOMMAND is posted with the command
        /// picked from the system menu, TPM_RETURNCMD makes TrackPopupMenu return that command
        /// instead of sending it, and WM_GETMINMAXINFO is the message answered in WinProc.
        /// </summary>
        public const Int32 WM_SYSCOMMAND = 0x112;
        public const Int32 MF_BYPOSITION = 0x400;
        public const Int32 TPM_RETURNCMD = 0x100;
        public const Int32 WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Queues a message to the window without waiting. The right-click handler uses it to hand
        /// the chosen system-menu command back to Windows.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hhwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Shows a popup menu at screen coordinates. With TPM_RETURNCMD it returns the chosen
        /// item's command id, or zero if the menu is dismissed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr TrackPopupMenu(IntPtr hMenu, Int32 wFlags, Int32 x, Int32 y, Int32 nReserved, IntPtr hwnd, ref Rect lprc);

        /// <summary>
        /// With bRevert false, returns the handle of the window's system menu. That handle is
        /// cached in systemMenuHandle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// When this is set to Maximized before the window loads, MainWindow_Loaded maximises the
        /// window. Any other value leaves the state as XAML set it.
        /// </summary>
        public System.Windows.WindowState WindowStateEx;
        /// <summary>
        /// Delegate used by OnUpdateCheckComplete to call CheckForUpdatesComplete through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void OnAutoCheckForUpdatesComplete(AutoUpdateCheckEventArgs Args);
        /// <summary>
        /// Filled in OnApplyTemplate and read by gdWindowController_RightClick. It stays
        /// IntPtr.Zero until OnApplyTemplate runs.
        /// </summary>
        private IntPtr systemMenuHandle;
        /// <summary>
        /// HwndSource of this window, kept from OnSourceInitialized so that WmGetMinMaxInfo can
        /// find the monitor the window is on.
        /// </summary>
        private HwndSource currentHwndSource;
        /// <summary>
        /// One-shot timers created in MainWindow_Loaded. Each tick handler stops its timer before
        /// doing anything else.
        /// </summary>
        private DispatcherTimer _FirstRunCheckUpdatesTimer;
        private DispatcherTimer _AutoCheckForUpdatesTimer;
        /// <summary>
        /// Background checker created in StartAutoCheckForUpdates. CheckForUpdatesComplete reads
        /// its UpdateInfo back.
        /// </summary>
        private AutoCheckForUpdates _AutoCheckUpdates;
        /// <summary>
        /// Update request shared by the manual check and the automatic check. Each path replaces it
        /// before it opens the updates dialog.
        /// </summary>
        private NGSolutionGlobals.CheckForUpdatesInfo _InfoCheckForUpdates;
        /// <summary>
        /// Set through SetMode. While true, btnRestore_Click leaves the window state as it is.
        /// </summary>
        private bool IsMinimumResolution = false;

        public MainWindow()
		{
            // Must come first, because every later step uses named XAML elements such as
            // ucMainTabController and lblApplicationTitle.
            InitializeComponent();

            BuildKeyGestures();

            GenerateEventHandlers();

            // Runs before ShowTitleValue so that an OEM product name placed in lblApplicationTitle
            // is also copied into the window Title.
            SetOEMValues();

            ShowTitleValue();
        }

        /// <summary>
        /// Subscribes this window to its own lifecycle events, to the tab controller's status,
        /// close and plugin-import events, to the tools bar actions and to the system-wide
        /// SessionEnding event. Most tools bar actions are passed straight on to
        /// ucMainTabController.
        /// </summary>
        private void GenerateEventHandlers()
        {
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            this.Closing +=new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            this.ucMainTabController.ThrowStatusMessage += new MainTabController.ThrowStatusMessageDelgate(ucMainTabController_ThrowStatusMessage);

            this.ucMainTabController.CloseApplicationCalled += new MainTabController.CloseApplicationCalledDelegate(ucMainTabController_CloseApplicationCalled);

            this.ucMainTabController.ImportPluginFile += new MainTabController.ImportPluginFileDelgate(ucMainTabController_ImportPluginFile);

            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);

            this.ucGlobalToolsNav.OpenConfigs += new GlobalToolsNav.OpenConfigsDelegate(ucGlobalToolsNav_OpenConfigs);

            this.ucGlobalToolsNav.ImportPlugIn += new GlobalToolsNav.ImportPlugInDelegate(ucGlobalToolsNav_ImportPlugIn);

            this.ucGlobalToolsNav.About123Scan+=new GlobalToolsNav.About123ScanDelegate(ucGlobalToolsNav_About123Scan);

            this.ucGlobalToolsNav.PrintPairingBarcode +=new GlobalToolsNav.PrintPairingBarcodeDelegate(ucGlobalToolsNav_PrintPairingBarcode);

            this.ucGlobalToolsNav.CheckForUpdates +=new GlobalToolsNav.CheckForUpdatesDelegate(ucGlobalToolsNav_GlobalCheckForUpdates);

            this.ucGlobalToolsNav.OpenDataFormattingLibrary +=new GlobalToolsNav.OpenDataFormattingLibraryDelegate(ucGlobalToolsNav_OpenDataFormattingLibrary);

            this.ucGlobalToolsNav.OpenUserPreferences +=new GlobalToolsNav.OpenUserPreferencesDelegate(ucGlobalToolsNav_OpenUserPreferences);

            this.ucGlobalToolsNav.ImportStatisticsFromToolsMenu +=new GlobalToolsNav.ImportStatisticsFromToolsMenuDelegate(ucGlobalToolsNav_ImportStatisticsFromToolsMenu);

            this.ucGlobalToolsNav.CreateStagingFlashDrive += new GlobalToolsNav.CreateStagingFlashDriveDelegate(ucGlobalToolsNav_CreateStagingFlashDrive);

            this.ucGlobalToolsNav.ImportStagingFlashDrive += new GlobalToolsNav.ImportStagingFlashDriveDelegate(ucGlobalToolsNav_ImportStagingFlashDrive);
        }

        /// <summary>
        /// Runs ucMainTabController.PrintBarcodes under a wait cursor and sets the override cursor
        /// back to Arrow afterwards.
        /// </summary>
        private void ucGlobalToolsNav_OpenConfigs() {
            Mouse.OverrideCursor = Cursors.Wait;
            ucMainTabController.PrintBarcodes();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ucGlobalToolsNav_CreateStagingFlashDrive() {
            ucMainTabController.CreateNewStagingFlashDrivePackage();
        }

        private void ucGlobalToolsNav_ImportStagingFlashDrive() {
            ucMainTabController.ImportStagingFlashDrivePackage();
        }

        private void ucGlobalToolsNav_ImportStatisticsFromToolsMenu() {
            ucMainTabController.OpenStatisticsFromFile();    
        }

        /// <summary>
        /// Only in OEM mode are the logo and the title label replaced by the vendor image and
        /// product text from the application manager. Otherwise the XAML values stay.
        /// </summary>
        private void SetOEMValues() {
            if (ApplicationManager.GetManager().IsOEM) {
                this.imgLogo.Source = ApplicationManager.GetManager().GetVendorImage("CompanyLogo-Utility");
                this.lblApplicationTitle.Content = ApplicationManager.GetManager().GetVendorText("product-name");
            }
        }

        /// <summary>
        /// Each shortcut needs two bindings: the KeyBinding turns Ctrl+N, Ctrl+O or Ctrl+Q into an
        /// ApplicationCommands command, and the CommandBinding on this window runs the handler when
        /// that command reaches the window.
        /// </summary>
        private void BuildKeyGestures()
        {
            KeyGesture NewCommand = new KeyGesture(Key.N, ModifierKeys.Control);
            KeyBinding NewKeyBinding = new KeyBinding(ApplicationCommands.New, NewCommand);
            this.InputBindings.Add(NewKeyBinding);

            CommandBinding NewCommandBinding = new CommandBinding(ApplicationCommands.New, NewConfigFile_Executed);
            this.CommandBindings.Add(NewCommandBinding);

            KeyGesture OpenCommand = new KeyGesture(Key.O, ModifierKeys.Control);
            KeyBinding OpenKeyBinding = new KeyBinding(ApplicationCommands.Open, OpenCommand);
            this.InputBindings.Add(OpenKeyBinding);

            CommandBinding OpenCommandBinding = new CommandBinding(ApplicationCommands.Open, OpenConfigFile_Executed);
            this.CommandBindings.Add(OpenCommandBinding);

            KeyGesture QuitCommand = new KeyGesture(Key.Q, ModifierKeys.Control);
            KeyBinding QuitKeyBinding = new KeyBinding(ApplicationCommands.Close, QuitCommand);
            this.InputBindings.Add(QuitKeyBinding);

            CommandBinding QuitCommandBinding = new CommandBinding(ApplicationCommands.Close, QuitApp_Executed);
            this.CommandBindings.Add(QuitCommandBinding);
        }

        private void NewConfigFile_Executed(object target, ExecutedRoutedEventArgs e)
        {
            this.ucMainTabController.CreateNewConfiguration();
        }

        private void OpenConfigFile_Executed(object target, ExecutedRoutedEventArgs e)
        {
            this.ucMainTabController.OpenConfigurationFile();
        }

        /// <summary>
        /// Ctrl+Q takes the same path as the close button, so the tab controller can still refuse
        /// the close.
        /// </summary>
        private void QuitApp_Executed(object target, ExecutedRoutedEventArgs e)
        {
            this.ucMainTabController_CloseApplicationCalled();
        }

        private void ShowTitleValue()
        {
            // The `as` cast gives a null Title when the label content is not a string.
            this.Title = (lblApplicationTitle.Content as String);
        }

        private void ucGlobalToolsNav_About123Scan()
        {
            // Shown modally and owned by this window, so the main window is blocked until the
            // dialog closes.
            About newAboutDialog = new About();
            newAboutDialog.Owner = this;
            newAboutDialog.ShowDialog();
            newAboutDialog = null;
        }

        private void ucGlobalToolsNav_ImportPlugIn()
        {
            ImportPlugIns();
        }

        private void ucGlobalToolsNav_PrintPairingBarcode() {
            // The owner comes from the application manager's MainWindowObject. If that object is
            // not a Window, the `as` cast leaves the dialog without an owner.
            ConfigPopupDialog ngPopUpDialogs = new ConfigPopupDialog();
            ngPopUpDialogs.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            ngPopUpDialogs.SetReportDialogDisplayType(NGSolutionGlobals.GlobalEnumerations.LoadDialogType.CompanyCarrierForPairingConfigDialog, null);
            ngPopUpDialogs.ShowDialog();
            ngPopUpDialogs = null;
        }

        private void ucGlobalToolsNav_GlobalCheckForUpdates() {
            // Starts a fresh request for all update types and stores it in _InfoCheckForUpdates
            // before showing the updates dialog modally. The first-run timer also calls this
            // method.
            ConfigPopupDialog configPopupDialog = new ConfigPopupDialog();
            _InfoCheckForUpdates = new NGSolutionGlobals.CheckForUpdatesInfo();
            _InfoCheckForUpdates.UpdateType = GlobalEnumerations.CheckForUpdatesType.CheckForAllUpdates;
            configPopupDialog.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.GlobalCheckForUpdatesDialog, _InfoCheckForUpdates);
            configPopupDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            configPopupDialog.ShowDialog();
            // ReturnDataObject set to true means the dialog needs the application to close, for example
            // so an update can install. The close still goes through CloseApplication.
            if ((configPopupDialog.ReturnDataObject != null) && ((bool)configPopupDialog.ReturnDataObject == true)) {
                ucMainTabController_CloseApplicationCalled();
            }
            configPopupDialog = null;
        }

        /// <summary>
        /// Wraps the given action in NGGlobalActionsRoutedEventArgs and raises NGActionRoutedEvent
        /// from this window. Handlers registered for that routed event along its route receive the
        /// action.
        /// </summary>
        private void RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions GlobalAction) {

            NGGlobalActionsRoutedEventArgs args = new NGGlobalActionsRoutedEventArgs();

            args.ConfigMenuAction = GlobalAction;

            args.RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent;

            this.RaiseEvent(args);
        }

        private void ucGlobalToolsNav_OpenDataFormattingLibrary()
        {
            this.ucMainTabController.OpenDataFormattingLibrary();
        }

        private void ucGlobalToolsNav_OpenUserPreferences()
        {
            // The preferences dialog opens only when the application manager has at least one
            // preference loaded. Otherwise a message box is shown instead.
            if (ApplicationManager.GetManager().Resources.Preferences.Count > 0)
            {
                ConfigPopupDialog ngPopUpDialogs = new ConfigPopupDialog();
                ngPopUpDialogs.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                ngPopUpDialogs.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.UserPreferences, null);
                ngPopUpDialogs.ShowDialog();
            }
            else
                MessageBox.Show("Application error. Preferences currupted");

        }

        /// <summary>
        /// When CloseApplication returns true, the window state is stored as 0 for normal, 1 for
        /// minimised or 2 for maximised, together with the current Top, Left, Height and Width.
        /// When it returns false, the close is cancelled and nothing is saved.
        /// </summary>
        private void MainWindow_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (this.ucMainTabController.CloseApplication())
            {
                short AppState = 0;
                //Save the window info before exiting the application
                if (this.WindowState == System.Windows.WindowState.Minimized)
                    AppState = 1;
                else if (this.WindowState == System.Windows.WindowState.Maximized)
                    AppState = 2;

                ApplicationManager.GetManager().SaveWindowInfo(this.Top, this.Left, this.Height, this.Width, AppState);
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// The window is shown before either timer ticks, so the update dialogs open over a visible
        /// main window. The 250 ms first-run delay and the 1000 ms automatic delay both start when
        /// the window loads.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.WindowStateEx == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Maximized;

            if (ApplicationManager.GetManager().IsFirstRun()) {
                    _FirstRunCheckUpdatesTimer = new DispatcherTimer();
                    _FirstRunCheckUpdatesTimer.Interval = TimeSpan.FromMilliseconds(250);
                    _FirstRunCheckUpdatesTimer.Tick += new EventHandler(timerCheckForUpdates_Tick);
                    _FirstRunCheckUpdatesTimer.Start();
                } else {

                // The automatic check runs only when this stored preference equals the string "1".
                // Any other value, including a missing one, skips it.
                if (ApplicationManager.GetManager().Resources.PreferenceGet("100200") == "1") {
                    _AutoCheckForUpdatesTimer = new DispatcherTimer();
                    _AutoCheckForUpdatesTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    _AutoCheckForUpdatesTimer.Tick += new EventHandler(timerAutoCheckForUpdates_Tick);
                    _AutoCheckForUpdatesTimer.Start();
                }
            }
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so dialogs can be shown directly. The timer is
        /// stopped first because ShowDialog keeps processing messages and the timer would otherwise
        /// tick again while the dialog is open. Only ActionOK goes on to the full updates dialog.
        /// </summary>
        private void timerCheckForUpdates_Tick(object sender, EventArgs e) {
            _FirstRunCheckUpdatesTimer.Stop();
            MessageDialog Dialog = new MessageDialog();

            Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.FirstRunCheckForUpdatesMsgDlg, null);
            Dialog.Owner = this;
            Dialog.ShowDialog();

            if (Dialog.ActionType == GlobalEnumerations.MessageActionType.ActionOK)
                ucGlobalToolsNav_GlobalCheckForUpdates();

            Dialog = null;
        }

        private void timerAutoCheckForUpdates_Tick(object sender, EventArgs e) {
            _AutoCheckForUpdatesTimer.Stop();
            StartAutoCheckForUpdates();
        }

        /// <summary>
        /// The order matters: the checker is created, told to cancel any earlier check, and
        /// subscribed to before StartAutoCheckForUpdates is called, so that a completion event
        /// cannot be missed. The request asks for all updates and sets DisplayClosingConfirmation
        /// as the auto-install mode.
        /// </summary>
        private void StartAutoCheckForUpdates() {
            _InfoCheckForUpdates = new NGSolutionGlobals.CheckForUpdatesInfo();
            _AutoCheckUpdates = new AutoCheckForUpdates();
            _AutoCheckUpdates.CancelCheckForUpdates();
            StartAutoUpdateListeners();
            _InfoCheckForUpdates.UpdateType = NGSolutionGlobals.GlobalEnumerations.CheckForUpdatesType.CheckForAllUpdates;
            _AutoCheckUpdates.UpdateInfo = _InfoCheckForUpdates;
            _AutoCheckUpdates.UpdateInfo.AutoInstallMode = NGSolutionGlobals.CheckForUpdatesInfo.CheckForUpdatesMode.DisplayClosingConfirmation;
            _AutoCheckUpdates.StartAutoCheckForUpdates();
        }

        private void StartAutoUpdateListeners() {
            _AutoCheckUpdates.AutoUpdateCheckCompleteEvent += new AutoCheckForUpdates.AutoUpdateCheckCompleteEventHandler(OnUpdateCheckComplete);
        }

        /// <summary>
        /// A new delegate instance removes the earlier subscription because delegates with the same
        /// target and method compare equal. This makes the completion handler run once per check.
        /// </summary>
        private void StopAutoUpdateListeners() {
            _AutoCheckUpdates.AutoUpdateCheckCompleteEvent -= new AutoCheckForUpdates.AutoUpdateCheckCompleteEventHandler(OnUpdateCheckComplete);
        }

        public void OnUpdateCheckComplete(Object sender, AutoUpdateCheckEventArgs e) {
            // Dispatcher.Invoke runs CheckForUpdatesComplete on this window's UI thread and blocks
            // the caller until it returns. SystemIdle priority makes it wait until pending UI work
            // is done.
            Dispatcher.Invoke(DispatcherPriority.SystemIdle, new OnAutoCheckForUpdatesComplete(CheckForUpdatesComplete), e);
        }

        /// <summary>
        /// Only the UpdatesAreAvailable state shows anything; every other state ends the check
        /// silently. On ActionYes, the checker's UpdateInfo becomes _InfoCheckForUpdates and is
        /// shown in the updates dialog, where a true ReturnDataObject closes the application. Any
        /// other answer calls CancelUpdateProcess on the application manager.
        /// </summary>
        private void CheckForUpdatesComplete(AutoUpdateCheckEventArgs Args) {
            StopAutoUpdateListeners();
            if (Args.UpdateState == GlobalEnumerations.AutoUpdateState.UpdatesAreAvailable) {
                MessageDialog Dialog = new MessageDialog();
                Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.AutoUpdateCheckComplete, Args);
                Dialog.Owner = this;
                Dialog.ShowDialog();

                if (Dialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes) {
                    ConfigPopupDialog configPopupDialog = new ConfigPopupDialog();
                    _InfoCheckForUpdates = _AutoCheckUpdates.UpdateInfo;
                    configPopupDialog.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.GlobalCheckForUpdatesDialog, _InfoCheckForUpdates);
                    configPopupDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                    configPopupDialog.ShowDialog();
                    if ((configPopupDialog.ReturnDataObject != null) && ((bool)configPopupDialog.ReturnDataObject == true)) {
                        ucMainTabController_CloseApplicationCalled();
                    }
                    configPopupDialog = null;
                    
                } else {
                    NGApplicationManager.ApplicationManager.GetManager().CancelUpdateProcess();
                }

                Dialog = null;
            }
        }

        public void OnUpdateComplete(Object sender, AutoUpdateCompleteEventArgs e) {


        }

        public void OnUpdateProgressChanged(Object sender, AutoUpdateProgressEventArgs e) {


        }

        /// <summary>
        /// Switches btnRestore between the contents "2" and "1", depending on whether the window is
        /// maximised after the size change.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.btnRestore.Content = "2";
            else
                this.btnRestore.Content = "1";
        }

        /// <summary>
        /// Uses the same close check and state encoding as MainWindow_Closing. Setting e.Cancel
        /// asks Windows not to end the session while the tab controller refuses to close.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            if (this.ucMainTabController.CloseApplication())
            {
                short AppState = 0;

                if (this.WindowState == System.Windows.WindowState.Minimized)
                    AppState = 1;
                else if (this.WindowState == System.Windows.WindowState.Maximized)
                    AppState = 2;

                ApplicationManager.GetManager().SaveWindowInfo(this.Top, this.Left, this.Height, this.Width, AppState);
            }
            else
                e.Cancel = true;

        }

        /// <summary>
        /// Imports one file chosen inside the tab controller. ImportPlugin fills PluginName and
        /// Firmware through ref, and these values feed the result message.
        /// </summary>
        private void ucMainTabController_ImportPluginFile(String filename)
        {
            String Firmware = String.Empty;
            String PluginName = String.Empty;

            ShowPluginImportMessage(ApplicationManager.GetManager().ImportPlugin(filename, ref Firmware, ref PluginName), PluginName, Firmware);
        }

        /// <summary>
        /// Close raises Closing, so MainWindow_Closing calls CloseApplication a second time before
        /// it saves the window info.
        /// </summary>
        private void ucMainTabController_CloseApplicationCalled()
        {
            if (this.ucMainTabController.CloseApplication())
            {
                this.Close();
            }
        }

        private void ucMainTabController_ThrowStatusMessage(String Message)
        {
            //Show Status Bar Message
            this.ShowStatusBarMessage(Message);
        }

        public void SetMode(bool bIsMinimumResolution)
        {
            this.IsMinimumResolution = bIsMinimumResolution;
        }

        /// <summary>
        /// The plugin folder and file filter come from the application settings nodes. A null
        /// result from the file dialog ends the import with no message. Every selected file is
        /// imported in turn under a wait cursor, with one result dialog per file; the cursor is
        /// reset before each dialog so that the user can interact with it.
        /// </summary>
        public void ImportPlugIns()
        {
            String Firmware = String.Empty;
            String PluginName = String.Empty;
            String[] PluginFileName = null;

            PluginFileName = NGCommonDialogs.ImportPlugIn(ApplicationManager.GetManager().Resources.GetSettingNode(@"/appconfig/settings/file/plugin/location"), ApplicationManager.GetManager().Resources.GetSettingNode(@"/appconfig/settings/file/plugin/filter"), true);

            if (PluginFileName == null)
                return;

            if (PluginFileName.Length > 0)
            {
                for (int i = 0; i < PluginFileName.Length; i++)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    GlobalEnumerations.IOReturnCodes RetVal = ApplicationManager.GetManager().ImportPlugin(PluginFileName[i], ref Firmware, ref PluginName);
                    Mouse.OverrideCursor = Cursors.Arrow;
                    ShowPluginImportMessage(RetVal, PluginName, Firmware);
                }
            }
        }

        /// <summary>
        /// Maps an import return code to a message dialog type. The code names and firmware go in
        /// as a string array for two codes, the file name alone for duplicates, and the
        /// PlugInImport category for open and failure codes. For any code not listed,
        /// SetMessageDialogType is not called before ShowDialog. The FileName parameter receives
        /// the plugin name from both callers.
        /// </summary>
        private void ShowPluginImportMessage(GlobalEnumerations.IOReturnCodes ReturnCode, String FileName, String Firmware)
        {
            MessageDialog Dialog = new MessageDialog();

            switch (ReturnCode)
            {
                case GlobalEnumerations.IOReturnCodes.IORcImportInvalidEncryption:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ImportPluginOverRideValidationDialog, new String[] { FileName, Firmware });
                    break;

                case GlobalEnumerations.IOReturnCodes.IORcImportValidationOverride:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ImportPluginInvalidVersionDialog, new String[] {FileName, Firmware});
                    break;

                case GlobalEnumerations.IOReturnCodes.IORcOpenCreateFailed:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ConfigurationOpenError, GlobalEnumerations.IOCategory.PlugInImport);
                    break;

                case GlobalEnumerations.IOReturnCodes.IORcFileOpenFailed:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ConfigurationFileOpenFailed, GlobalEnumerations.IOCategory.PlugInImport);
                    break;

                case GlobalEnumerations.IOReturnCodes.IOReturnCodeFileCorrupt:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ConfigurationFileCorrupt, GlobalEnumerations.IOCategory.PlugInImport);
                    break;

                case GlobalEnumerations.IOReturnCodes.IOReturnCodeUnknownFailure:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.DeviceUnknownFailure, GlobalEnumerations.IOCategory.PlugInImport);
                    break;

                case GlobalEnumerations.IOReturnCodes.IORcOpenFailedDeviceLocked:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ConfigurationOpenFailedLocked, GlobalEnumerations.IOCategory.PlugInImport);
                    break;
                case GlobalEnumerations.IOReturnCodes.IORcImportAlreadyImported:
                    Dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.DuplicatedPluginImport, FileName);
                    break;
            }

            Dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            Dialog.ShowDialog();
            Dialog = null;
        }

        private void ShowStatusBarMessage(String Message)
        {
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Does nothing in minimum-resolution mode. Otherwise Normal becomes Maximized, while both
        /// Maximized and Minimized become Normal.
        /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsMinimumResolution)
            {
                switch (this.WindowState)
                {
                    case WindowState.Normal:
                        {
                            this.WindowState = WindowState.Maximized;

                            break;
                        }
                    case WindowState.Maximized:
                        {
                            this.WindowState = WindowState.Normal;

                            break;
                        }
                    case WindowState.Minimized:
                        {
                            this.WindowState = WindowState.Normal;

                            break;
                        }
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.ucMainTabController_CloseApplicationCalled();
        }

        /// <summary>
        /// Dragging is allowed only for a window that is not maximised and only with the left
        /// button. DragMove returns once the button is released, and MouseLeave puts the Arrow
        /// cursor back.
        /// </summary>
        private void gdWindowController_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState != WindowState.Maximized)
                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    Mouse.OverrideCursor = Cursors.SizeAll;
                    this.DragMove();
                }
        }

        private void gdWindowController_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The menu position is the window's Left and Top plus the click point inside the window.
        /// For example, Left 100 and Top 50 with a click at (20, 10) opens the menu at (120, 60). A
        /// non-zero command is posted as WM_SYSCOMMAND, so Windows carries out the chosen item,
        /// such as move, size or close.
        /// </summary>
        private void gdWindowController_RightClick(object sender, MouseButtonEventArgs e)
        {
            Rect r = new Rect();

            Mouse.OverrideCursor = Cursors.Arrow;

            IntPtr command = TrackPopupMenu(systemMenuHandle, TPM_RETURNCMD, (int)(this.Left + e.GetPosition(this).X), (int)(this.Top + e.GetPosition(this).Y), 0, this.Handle, ref r);
            if (command != IntPtr.Zero)
            {
                PostMessage(this.Handle, WM_SYSCOMMAND, command, systemMenuHandle);
            }
            //show context menu usign Trackpopupmenu of Windows
        }

        public override void OnApplyTemplate()
        {
            // Caches the system menu handle for the right-click handler. Handle is IntPtr.Zero if
            // no window handle exists yet.
            systemMenuHandle = GetSystemMenu(this.Handle, false);
        }

        /// <summary>
        /// The HWND exists from this point on, so this is where the message hook can be attached
        /// and the HwndSource stored for WmGetMinMaxInfo.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            currentHwndSource = HwndSource.FromHwnd(handle);
            currentHwndSource.AddHook(WinProc);
            base.OnSourceInitialized(e);
        }

        [System.Security.SecurityCritical]
        private bool WmGetMinMaxInfo(IntPtr lParam)
        {
            NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)NativeMethods.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));
            IntPtr monitor = NativeMethods.MonitorFromWindow(currentHwndSource.Handle, NativeMethods.MONITOR_DEFAULTTONEAREST);
            NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
            NativeMethods.GetMonitorInfo(monitor, monitorInfo);
            mmi.ptMaxPosition.x = Math.Abs(monitorInfo.rcMonitor.left - monitorInfo.rcWork.left);
            mmi.ptMaxPosition.y = Math.Abs(monitorInfo.rcMonitor.top - monitorInfo.rcWork.top);
            mmi.ptMaxSize.x = Math.Abs(monitorInfo.rcWork.left - monitorInfo.rcWork.right);
            mmi.ptMaxSize.y = Math.Abs(monitorInfo.rcWork.top - monitorInfo.rcWork.bottom);
            Marshal.StructureToPtr(mmi, lParam, true);

            return true;

        }

        [System.Security.SecurityCritical]
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr retInt = IntPtr.Zero;

            // WM_GETMINMAXINFO comes before the window changes state, so it is answered in every
            // state; the limits it sets apply only to the maximised window.
            if (msg == WM_GETMINMAXINFO)
            {
                switch (msg)
                {
                    case WM_GETMINMAXINFO:

                        handled = WmGetMinMaxInfo(lParam);
                        return retInt;

                    default:
                        break;
                }
            }
          

            // Every other message returns zero with handled left false, so WPF processes it as
            // usual.
            return retInt;
        }

        /// <summary>
        /// Creates a new WindowInteropHelper on each read. The result is IntPtr.Zero until the
        /// window's source has been created.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

    }
}
