/*
 * Hosts the application's main tab strip: a start tab, a data view tab built on first load, and a
 * capped number of document tabs for configurations, SMS packages, statistics, staging flash drive
 * packages, a data formatting library and a discovered scanner list. Requests arrive as routed
 * global actions, file-click notifications from the application manager, and public method calls.
 * Open paths raise TabCount first, then a Build method checks the source, puts one screen into a
 * fresh Grid inside a new tab, and appends a drop-down menu entry at the same index. Closing walks
 * these index-aligned collections and asks each screen to save before removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Threading;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;
using NGStartTabContent;
using NGConfigTabContent;
using NGCustomControls;
using System.ComponentModel;
using NGApplicationManager;
using NGDialogs;
using NGCheckForUpdates;
using NGHelp;
using NGDataView;
using NGDiscoveredScannerListContent;
using NGScannerCommunication;
using NGStatisticsView;
using NGSMSView;
using NGStagingFlashDriveView;

namespace NGMasterPresenation
{
    /// <summary>
    /// Interaction logic for MainTabController.xaml
    /// </summary>
    public partial class MainTabController : UserControl
    {
        #region Public Events
        /// <summary>
        /// Raised by QuitApplication, and by GetRSMScanner when building a scanner tab throws
        /// TargetInvocationException. The constructor attaches an empty handler, so raising it with
        /// no outside subscriber does not throw.
        /// </summary>
        public delegate void CloseApplicationCalledDelegate();
        public event CloseApplicationCalledDelegate CloseApplicationCalled;
        /// <summary>
        /// Forwarded unchanged by ucTabStart_ThrowStatusMessage. The constructor attaches an empty
        /// handler, so forwarding works when nothing else has subscribed.
        /// </summary>
        public delegate void ThrowStatusMessageDelgate(String Message);
        public event ThrowStatusMessageDelgate ThrowStatusMessage;
        /// <summary>
        /// Invoked on the UI thread from the file-click handler for plugin files that are not
        /// reported as failing validation.
        /// </summary>
        public delegate void ImportPluginFileDelgate(string filename);
        public event ImportPluginFileDelgate ImportPluginFile;
        public delegate void OpenStatsFileDelegate();
        public event OpenStatsFileDelegate OpenSelectedStatistics;
        #endregion
        #region Private Members
        //Used for tab items
        private ConfigPopupDialog DialogShowingForImport = new ConfigPopupDialog();
        /// <summary>
        /// Set only while ShowLoadConfiguration's modal popup is open and reset to null after it
        /// closes. CloseApplication asks a non-null instance to close and cancels shutdown if it
        /// refuses.
        /// </summary>
        private ConfigPopupDialog DialogShowingConfigLoad;
        /// <summary>
        /// Holds the single-scanner firmware popup for as long as UpdateFirmware shows it, then is
        /// set back to null. CloseApplication checks it the same way as DialogShowingConfigLoad.
        /// </summary>
        private ConfigPopupDialog DialogShowingFirmware;
        /// <summary>
        /// Created up front so that the IsActive checks in AdjustTab and OpenFolderforStagingFiles
        /// always have an object to read. It is replaced each time a folder with staging scanners
        /// is shown.
        /// </summary>
        private ConfigPopupDialog DialogShowingForStagingImport = new ConfigPopupDialog();
        /// <summary>
        /// Scratch value shared by the config and statistics Build methods. It holds the header
        /// text of the tab being built and is overwritten by the next build, so read it only inside
        /// the build that set it.
        /// </summary>
        private String _ConfigurationName = String.Empty;
        /// <summary>
        /// Scratch header text for the SMS and staging Build methods. IsValidSMSPackage and
        /// IsValidStagingPackage return null on rejection, and the build checks that null to undo
        /// its TabCount reservation.
        /// </summary>
        private String _PackageName = String.Empty;
        /// <summary>
        /// Numbers untitled configuration tabs. It is only incremented after use, so the first new
        /// tab is "Untitled1" and the next "Untitled2", and numbers are not reused when tabs close.
        /// </summary>
        private int ConfigTabCounter = 1;
        /// <summary>
        /// Numbers untitled SMS package tabs the same way, giving "Untitled1", "Untitled2" and so
        /// on, independently of the configuration counter.
        /// </summary>
        private int SMSTabCounter = 1;
        private int StatisticsTabCounter = 1;
        /// <summary>
        /// Numbers untitled staging flash drive tabs; it is separate from the SMS counter, so both
        /// kinds can show "Untitled1" at once.
        /// </summary>
        private int StagingTabCounter=1;
        //used for ensuring that if you click another tab while one is busy, it will return focus to that tab
        private int _TotalTabCount = 1;
        /// <summary>
        /// Index of the tab that was selected before the current selection change. The selection
        /// handler restyles that tab's header and then stores the new index here.
        /// </summary>
        private int LastSelectedItem = 0;        
        /// <summary>
        /// Guards the Loaded handler. WPF can raise Loaded again when the control re-enters the
        /// visual tree, and without this flag a second data view tab would be built.
        /// </summary>
        private bool _IsLoaded;
        /// <summary>
        /// The menu button, scroll viewer, items panel and arrow buttons are template parts found
        /// by SetVisibilityBinderForMenu. They stay null until that runs, and remain null if the
        /// template lacks them, so every use checks for null first.
        /// </summary>
        private Button MenuButton;
        private ScrollViewer _ScrollViewer;
        private StackPanel _ScrollStackPanel;
        private System.Windows.Controls.Primitives.RepeatButton MoveLeft;
        private System.Windows.Controls.Primitives.RepeatButton MoveRight;
        #endregion
        #region Delegates
        /// <summary>
        /// Typed delegates that let methods be queued on the Dispatcher with Invoke or BeginInvoke.
        /// Several share the one-string signature and are used interchangeably, for example
        /// OnNewSMSPackageDelegate also carries the staging package builder.
        /// </summary>
        private delegate void OnFileOpenDelegate(String arg);
        private delegate void OnStagingFileOpenDelegate(String arg);
        private delegate void OnStatFileOpenDelegate(List<String> arg);
        private delegate void OnInvalidFileDelegate(String arg);
        private delegate void OnGetRSMScannerDelegate(RSMScanner arg);
        private delegate void OnImportPluginDelegate(String arg);
        private delegate void OnImportRules(string arg);
        private delegate void OnFileOpenErrorDelegate(String arg);
        private delegate void OnNewConfigurationDelegate(String arg);
        private delegate void OnStatisticsOpenDetailsDelegate(RSMScanner arg);
        private delegate void OnStatisticsOpenDelegate(String arg);
        private delegate void OnCreateDataViewDelegate(String arg);
        private delegate void OnNewSMSPackageDelegate(String arg);
        private delegate void OnLoadTabDelegate(NGCustomCloseTabPage arg);
        private delegate void OnShowMaxTabError();
        #endregion
        #region Constructor
        /// <summary>
        /// Order matters: InitializeComponent must run first, because the later steps use named
        /// elements such as txtStart and TabMenuItemListView.
        /// </summary>
        public MainTabController()
        {
            InitializeComponent();
            // Handlers are attached here, but the data view tab is not built until the Loaded
            // event fires.
            GenerateEventHandlers();
            //Set the callbacks to empty first in case the if someone decides to add
            //an event to the event roster.
            ThrowStatusMessage += delegate(String Message) { };
            // With the empty handlers in place, ThrowStatusMessage and CloseApplicationCalled can
            // be raised directly without a null check.
            CloseApplicationCalled += () => { };
            // Adds menu entry 0 for the start tab. From here on, menu entry N matches tab N, and
            // the removals in the close paths depend on that.
            AddStartToMenu();
            //this handles the closing of a tab via the tabs close button OR the navmenu close item
            AddHandler(TabConfig.TabCloseRequestedEvent, new RoutedEventHandler(TabConfig_Closing));            
        }
        #endregion
        #region Utility

        #region EventHandler 
        /// <summary>
        /// Wires the three inputs: the Loaded event, the routed global-action event raised by menus
        /// anywhere below this control, and the file-clicked event of the shared application
        /// manager.
        /// </summary>
        private void GenerateEventHandlers()
        {
            Loaded += new RoutedEventHandler(MainTabController_Loaded);
            // RaiseNGActionRoutedEvent raises this same routed event on this control, so actions
            // chained from code arrive at OnGlobalActionSelected as well.
            AddHandler(NGSolutionGlobals.NGGlobalActionsRoutedEvents.NGActionRoutedEvent, new RoutedEventHandler(OnGlobalActionSelected));
            NGApplicationManager.NGEvents.GetManager().FileClickedEvent += new EventHandler<NGApplicationManager.FileClickedEventArgs>(MainTabController_FileClickedEvent);
        }
        /// <summary>
        /// Builds the data view tab once, on the first Loaded event.
        /// </summary>
        private void MainTabController_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_IsLoaded)
            {
                // The data view tab is built at first load, right after the start tab, so it lands
                // at index 1. CloseApplication reads index 1 as the data view and starts its loop
                // at index 2.
                CreateDataViewTab();
                _IsLoaded = true;
            }
        }
        /// <summary>
        /// Routes a clicked file to a builder by file type and validation code. Dispatcher.Invoke
        /// does not return until the queued call has run at SystemIdle priority; BeginInvoke
        /// returns at once, so in those branches the menu binder refresh runs before the tab
        /// exists.
        /// </summary>
        void MainTabController_FileClickedEvent(object sender, NGApplicationManager.FileClickedEventArgs e)
        {
            switch (e.Type)
            {
                case GlobalEnumerations.FileTypes.ConfigFile:
                    // A validation error shows a message and builds no tab. Any other IO code is
                    // treated as success.
                    switch (e.IOCode)
                    {
                        case GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR:
                            // The error dialog strips the path itself, so the full filename is
                            // passed through.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenErrorDelegate(ShowInvalidConfigurationError), e.Filename);
                            break;
                        default:
                            // The cap of 20 includes the start and data view tabs. Example: with
                            // TabCount at 19 the file is accepted and TabCount becomes 20; the
                            // next request is refused with the max-tab dialog.
                            if (TabCount < 20)
                            {
                                // The slot is reserved before the build runs. If validation inside
                                // BuildNewConfigTab rejects the file, that method lowers TabCount
                                // again.
                                TabCount++;
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewConfigTab), e.Filename);
                                // Invoke has finished the build by now, so the template parts this
                                // refresh looks up reflect the new tab.
                                SetVisibilityBinderForMenu();
                            }
                            else
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnShowMaxTabError(ShowMaxTabError));
                            }
                            break;
                    }
                    break;
                case GlobalEnumerations.FileTypes.PluginFile:
                    switch (e.IOCode)
                    {
                        case GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR:
                            MessageBox.Show("Plugin validation error. Please contact your service provider.");
                            break;
                        default:
                            // The validated plugin path is handed to whoever subscribed to
                            // ImportPluginFile; this control does not import it itself.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnImportPluginDelegate(ImportPluginFile.Invoke), e.Filename);
                            break;
                    }
                    break;
                // Rule files and plain XML files take the same path: both are passed to
                // ImportRules, which reports success or invalid data in a dialog.
                case GlobalEnumerations.FileTypes.RuleFile:
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnImportRules(ImportRules), e.Filename);
                    break;
                case GlobalEnumerations.FileTypes.XmlFile:
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnImportRules(ImportRules), e.Filename);
                    break;
                case GlobalEnumerations.FileTypes.InvalidFile:
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnInvalidFileDelegate(ShowInvalidFileError), e.Filename);
                    break;
                // RSM files open as SMS package tabs. A validation error shows the SMS-specific
                // invalid dialog.
                case GlobalEnumerations.FileTypes.RSMFile:
                    switch (e.IOCode)
                    {
                        case GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR:
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenErrorDelegate(ShowInvalidSMSError), e.Filename);
                            break;
                        default:
                            if (TabCount < 20)
                            {
                                TabCount++;
                                // BeginInvoke queues the build and returns, so a rejected package
                                // lowers TabCount later, after this handler has finished.
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewSMSPackageTab), e.Filename);
                                SetVisibilityBinderForMenu();
                            }
                            else
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnShowMaxTabError(ShowMaxTabError));
                            }
                            break;
                    }                    
                    break;
                // Statistics files are not checked against a validation code here;
                // BuildNewStatisticsTabFromFile validates them itself through IsValidStatsFile.
                case GlobalEnumerations.FileTypes.StatFile:
                    if (TabCount < 20)
                    {
                        TabCount++;
                        List<string> FileName = new List<string>();
                        string StatFile = e.Filename;
                        // The list follows the three-slot layout used by every statistics open
                        // path. Slot 0 is the full path, slot 1 the name without extension, which
                        // becomes the tab header and the name in error messages, and slot 2 is an
                        // empty string passed through to LoadDOM. Example: "C:\s\front.stat" gives
                        // the header "Statistics: front".
                        string ConfigFile = System.IO.Path.GetFileNameWithoutExtension(e.Filename);
                        FileName.Add(StatFile);
                        FileName.Add(ConfigFile);
                        FileName.Add("");
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnStatFileOpenDelegate(BuildNewStatisticsTabFromFile), FileName);
                        SetVisibilityBinderForMenu();
                    }
                    else
                    {
                        ShowMaxTabError();
                    }
                    break;
                // Flash drive files are opened exactly like configuration files, as TabConfig tabs
                // built by BuildNewConfigTab, and share the configuration-invalid message.
                case NGSolutionGlobals.GlobalEnumerations.FileTypes.FlashDrive:
                    switch (e.IOCode)
                    {
                        case GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR:
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenErrorDelegate(ShowInvalidConfigurationError), e.Filename);
                            break;
                        default:
                            if (TabCount < 20)
                            {
                                TabCount++;
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewConfigTab), e.Filename);
                                SetVisibilityBinderForMenu();
                            }
                            else
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnShowMaxTabError(ShowMaxTabError));
                            }
                            break;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Shows the invalid-file message as a modal owned by the main window. ShowDialog blocks
        /// until the user closes it.
        /// </summary>
        private void ShowInvalidFileError(String filename)
        {
            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.InvalidFile,filename);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            continuedialog = null;
        }
        
        /// <summary>
        /// Central switch for routed menu actions. The args are cast with as, and actions that have
        /// no case here are ignored. DataObject carries the payload for the recent-file and RSM
        /// scanner actions.
        /// </summary>
        private void OnGlobalActionSelected(object sender, RoutedEventArgs args)
        {
            NGGlobalActionsRoutedEventArgs e = args as NGGlobalActionsRoutedEventArgs;
            GlobalEnumerations.GlobalActions globalaction = e.ConfigMenuAction;
            switch (globalaction)
            {
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.CreateSMSPackage:
                    CreateNewSMSPackage();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenSMSPackage:
                    OpenSMSPackage();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.NewConfiguration:
                    CreateNewConfiguration();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenConfiguration:
                    OpenConfigurationFile();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenRecentConfiguration:
                    // The recent-file actions carry the clicked FileItem in DataObject. The three
                    // handlers test whether the file still exists before opening it.
                    OpenRecentConfiguration(e.DataObject as FileItem);
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenRecentSMS:
                    OpenRecentSMS(e.DataObject as FileItem);
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenRecentSTAT:
                    OpenRecentSTAT(e.DataObject as FileItem);
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.ModifyConnectedScanners:
                    ModifyConnectedScanners();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.GetParametersSPCI:
                    GetParametersSPCI();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.LoadConfiguration:
                    LoadConfiguration();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.PrintBarcode:
                    PrintBarcodes();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.ViewUSBScanners:
                    // UpdateFirmwareMode does not show the DSL about dialog that ShowAll mode
                    // shows.
                    ViewUSBScanners("", GlobalEnumerations.FindScannerMode.UpdateFirmwareMode);
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.ViewRS232Scanner:
                    ViewRS232Scanner();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.ModifyRuleLibrary:
                    ModifyRuleLibrary();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.FindUSBScanners:
                    FindUSBScanners();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.ImportPlugIn:
                    ImportPlugin();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.GetRSMScanner:
                    GetRSMScanner(e.DataObject as RSMScanner);
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.MainHelp:
                    HelpStartTab();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.NewStat:
                    OpenStatistics();
                    break;
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.OpenStatFiles:
                    OpenStatisticsFromFile();
                    break;
                // Quit only raises CloseApplicationCalled. The subscriber decides how to shut
                // down, and CloseApplication gives it a way to let open tabs cancel.
                case NGSolutionGlobals.GlobalEnumerations.GlobalActions.Quit:
                    QuitApplication();
                    break;
            }
        }
        /// <summary>
        /// Relays a status message from the start tab's content to this control's own
        /// ThrowStatusMessage subscribers.
        /// </summary>
        private void ucTabStart_ThrowStatusMessage(String Message)
        {
            ThrowStatusMessage(Message);
        }

        #region CLOSE TAB EVENTS AND CODE
        //This closes the APP
        public bool CloseApplication()
        {            
            //Double check to see if any dialogs are open and close them
            if (DialogShowingFirmware != null && !DialogShowingFirmware.CloseThisDialog()) return false;
            // Returns true only when every document tab from index 2 on has been closed, and false
            // as soon as anything refuses. An open firmware or load-configuration popup that will
            // not close cancels shutdown before any tab is touched.
            if (DialogShowingConfigLoad != null && !DialogShowingConfigLoad.CloseThisDialog()) return false;

            //The data view tab asks to save its data first
            NGCustomCloseTabPage itemToProcess = ucNGCustomTabControl.Items[1] as NGCustomCloseTabPage;
            // Screens are told apart by the runtime type name of Children[0], the single screen
            // each Build method places in the tab's grid. Index 1 is expected to be the data view
            // tab built at load.
            if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().EndsWith("DataViewMain"))
            {
                // When PromptSaveData returns true, shutdown is cancelled: the data view tab is
                // selected and scrolled into view so the user can deal with the prompt. Otherwise
                // its session is ended and the other tabs are processed.
                if (((itemToProcess.Content as Grid).Children[0] as DataViewMain).PromptSaveData())
                {
                    ucNGCustomTabControl.SelectedIndex = 1;
                    (ucNGCustomTabControl.Items[1] as TabItem).BringIntoView();
                    if (_ScrollStackPanel != null)
                    {
                        // Two PageRight calls repeat the scroll nudge used after choosing a tab
                        // from the drop-down menu, so the selected header renders in place.
                        _ScrollStackPanel.PageRight();
                        _ScrollStackPanel.PageRight();
                    }
                    return false;
                }
                ((itemToProcess.Content as Grid).Children[0] as DataViewMain).TerminateSession();
            }
            
            //no need to check the first tabs since they are the start and data view tabs;
            //closed tabs move the next one into this index
            int TabIndex = 2;
            // TabIndex is never advanced. The loop relies on each removal shifting the next tab
            // into index 2, and on returning false to stop when a tab has to stay open.
            while (ucNGCustomTabControl.Items.Count > TabIndex)
            {
                itemToProcess = ucNGCustomTabControl.Items[TabIndex] as NGCustomCloseTabPage;
                if (itemToProcess != null)
                {
                    // Pending name and note edits are committed, and the header refreshed, before
                    // the save question is asked.
                    if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGConfigTabContent.TabConfig"))
                    {
                        //This saves any changes performned on the Config Name/Note
                        ((itemToProcess.Content as Grid).Children[0] as TabConfig).SaveNameAndNotes();
                        ((itemToProcess.Content as Grid).Children[0] as TabConfig).UpdateConfigurationTabHeader();
                        // ApplicationClosing selects the shutdown wording of the save dialog;
                        // closing a single tab uses CloseAllTabs instead.
                        if (CloseConfigurationTab(((itemToProcess.Content as Grid).Children[0] as TabConfig), GlobalEnumerations.MessageDialogType.ApplicationClosing))
                        {
                            RemoveTabItem(TabIndex);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGDiscoveredScannerListContent.DiscoveredScannerList"))//discovered scanner list
                    {

                        // A busy discovered-scanner list asks before aborting. Yes aborts, here
                        // with AbortAll(true) and its result ignored, then closes the tab; any
                        // other answer cancels shutdown.
                        if (((itemToProcess.Content as Grid).Children[0] as DiscoveredScannerList).IsBusy())
                        {
                            MessageDialog continuedialog = new MessageDialog();
                            continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.CancelDSLAction, null);
                            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                            continuedialog.ShowDialog();
                            if (continuedialog.ActionType == NGSolutionGlobals.GlobalEnumerations.MessageActionType.ActionYes)
                            {
                                continuedialog = null;

                                ((itemToProcess.Content as Grid).Children[0] as DiscoveredScannerList).AbortAll(true);
                                // The same removal sequence runs in every branch: remove the tab,
                                // select the start tab, remove the menu entry at the same index,
                                // lower TabCount, and drop the help screen at that index. All
                                // three index-keyed lists must lose the same position to stay
                                // aligned.
                                ucNGCustomTabControl.Items.Remove(itemToProcess);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(TabIndex);
                                TabCount--;
                                // Clearing the flag lets ModifyConnectedScanners, FindUSBScanners
                                // and LoadConfiguration go back to scanning directly instead of
                                // switching to the discovered-scanner tab.
                                ApplicationManager.GetManager().IsDSLTabOpen = false;
                                NGHelpProvider.RemoveTabScreen(TabIndex);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            //This will stop all event handler listeners in the DiscoveredScannerList
                            ((itemToProcess.Content as Grid).Children[0] as DiscoveredScannerList).StopListener();

                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                            TabCount--;
                            ApplicationManager.GetManager().IsDSLTabOpen = false;
                            NGHelpProvider.RemoveTabScreen(TabIndex);
                        }
                    }
                    else if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGStatisticsView.StatisticsViewScannerList"))
                    {
                        // The scanner list shows a StatisticsMasterView in its nested grid once a
                        // scanner has been opened. If none is open, the tab is removed without
                        // questions.
                        Grid MasterView = ((itemToProcess.Content as Grid).Children[0] as StatisticsViewScannerList).StatsMasterViewGrid;
                        // The listener is stopped before the prompt so the statistics do not
                        // change while the user decides; the cancel answer starts it again.
                        if (((itemToProcess.Content as Grid).Children[0] as StatisticsViewScannerList).StatsScannerOpened)
                        {
                           (MasterView.Children[0] as StatisticsMasterView).StopListener();                            
                           // The prompt names the statistics as Model_SerialNumber. For example,
                           // model "M1" with serial "42" shows "M1_42".
                           if(!(MasterView.Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                           {
                                    MessageDialog SaveDialog = new MessageDialog();
                                    String statisticsname = (MasterView.Children[0] as StatisticsMasterView).StatSC.Model + "_"
                                    + (MasterView.Children[0] as StatisticsMasterView).StatSC.SerialNumber;
                                    SaveDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.SaveStatisticsQuestion, statisticsname);
                                    SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                    SaveDialog.ShowDialog();
                                    // Yes saves to the PC. The tab is removed, and the scanner
                                    // released back to the application manager, only if
                                    // IsSavedToPC is true afterwards.
                                    if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                                    {
                                        SaveDialog = null;
                                        (MasterView.Children[0] as StatisticsMasterView).ucStatistics_SavetoPC();
                                        if ((MasterView.Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                                        {
                                            ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);
                                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                                            ucNGCustomTabControl.SelectedIndex = 0;
                                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                                            TabCount--;
                                            NGHelpProvider.RemoveTabScreen(TabIndex);
                                        }
                                    }
                                    else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                                {
                                    // No discards the statistics, releases the scanner and removes
                                    // the tab.
                                    SaveDialog = null;
                                    ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);
                                    ucNGCustomTabControl.Items.Remove(itemToProcess);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(TabIndex);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(TabIndex);
                                }
                                else
                                {
                                    // Any other answer restarts the listener and cancels shutdown.
                                    SaveDialog = null;
                                    (MasterView.Children[0] as StatisticsMasterView).StartListener();
                                    return false;
                                }
                            }
                            else
                            {
                                    // Statistics already saved to the PC need no question: the
                                    // scanner is released and the tab removed.
                                    ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);
                            

                                ucNGCustomTabControl.Items.Remove(itemToProcess);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(TabIndex);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(TabIndex);
                            }
                        }
                        else
                        {
                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                            TabCount--;
                            NGHelpProvider.RemoveTabScreen(TabIndex);
                        }

                    }
                    else if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGStatisticsView.StatisticsMasterView"))
                    {
                        // A statistics tab opened from a file gets the same save question, but no
                        // listener is stopped and no scanner released here.
                        if (!((itemToProcess.Content as Grid).Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                        {
                            MessageDialog SaveDialog = new MessageDialog();
                            String statisticsname = ((itemToProcess.Content as Grid).Children[0] as StatisticsMasterView).StatSC.Model + "_"
                            + ((itemToProcess.Content as Grid).Children[0] as StatisticsMasterView).StatSC.SerialNumber;
                            SaveDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.SaveStatisticsQuestion, statisticsname);
                            SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                            SaveDialog.ShowDialog();
                            if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                            {
                                SaveDialog = null;
                                ((itemToProcess.Content as Grid).Children[0] as StatisticsMasterView).ucStatistics_SavetoPC();
                                if (((itemToProcess.Content as Grid).Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                                {

                                    ucNGCustomTabControl.Items.Remove(itemToProcess);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(TabIndex);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(TabIndex);
                                }

                            }
                            else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                            {
                                SaveDialog = null;
                                ucNGCustomTabControl.Items.Remove(itemToProcess);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(TabIndex);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(TabIndex);
                            }
                            else
                            {
                                SaveDialog = null;
                                return false;
                            }
                        }
                        else
                        {
                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                            TabCount--;
                            NGHelpProvider.RemoveTabScreen(TabIndex);
                        }
                    }
                    else if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGSMSView.SMSMasterView"))
                    {
                        // SMS tabs test the package's GlobalData.IsSaved, not the screen's own
                        // IsSaved flag. A new untitled package starts with GlobalData.IsSaved
                        // true, so it closes without a question until it has been edited.
                        if (!((itemToProcess.Content as Grid).Children[0] as NGSMSView.SMSMasterView).Sms_Package.GlobalData.IsSaved)
                        {
                            MessageDialog SaveDialog = new MessageDialog();
                            // The dialog names the package by its DisplayFilename.
                            SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveSMSPackage, ((itemToProcess.Content as Grid).Children[0] as NGSMSView.SMSMasterView).Sms_Package.DisplayFilename);
                            SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                            SaveDialog.ShowDialog();
                            if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                            {
                                SaveDialog = null;
                                // The tab is removed only when SaveSMSPackage reports success; a
                                // failed save cancels shutdown so nothing is lost.
                                if (((itemToProcess.Content as Grid).Children[0] as SMSMasterView).SaveSMSPackage())
                                {
                                    ucNGCustomTabControl.Items.Remove(itemToProcess);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(TabIndex);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(TabIndex);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionCancel)
                            {
                                // Cancel stops the shutdown. Any other answer falls to the next
                                // branch and discards the package.
                                return false;
                            }
                            else
                            {
                                ucNGCustomTabControl.Items.Remove(itemToProcess);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(TabIndex);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(TabIndex);
                            }
                        }
                        else
                        {
                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                            TabCount--;
                            NGHelpProvider.RemoveTabScreen(TabIndex);
                        }
                    }
                   
                    //Staging Flash Drive changes
                    else if ((itemToProcess.Content as Grid).Children[0].GetType().ToString().Equals("NGStagingFlashDriveView.SFDMasterView"))
                    {
                        // Staging packages follow the SMS pattern but save to the flash drive and
                        // name the package by Staging_Package.Name in the prompt.
                        if (!((itemToProcess.Content as Grid).Children[0] as SFDMasterView).Staging_Package.GlobalData.IsSaved)
                        {
                            MessageDialog SaveDialog = new MessageDialog();
                            SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveStagingPackage, ((itemToProcess.Content as Grid).Children[0] as SFDMasterView).Staging_Package.Name);
                            SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                            SaveDialog.ShowDialog();
                            if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                            {
                                SaveDialog = null;
                                if (((itemToProcess.Content as Grid).Children[0] as SFDMasterView).SaveStagingPackageToFlashDrive())
                                {
                                    ucNGCustomTabControl.Items.Remove(itemToProcess);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(TabIndex);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(TabIndex);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionCancel)
                            {
                                return false;
                            }
                            else
                            {
                                ucNGCustomTabControl.Items.Remove(itemToProcess);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(TabIndex);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(TabIndex);
                            }
                        }
                        else
                        {
                            ucNGCustomTabControl.Items.Remove(itemToProcess);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(TabIndex);
                            TabCount--;
                            NGHelpProvider.RemoveTabScreen(TabIndex);
                        }
                    }
                    else
                    {
                        // Tab types with nothing to save, such as the Data Formatting Library, are
                        // removed by index without any question.
                        RemoveTabItem(TabIndex);
                    }
                }
            }

            // Reaching here means the loop emptied every position from index 2 on.
            return true;
        }
        /// <summary>
        /// Removes tab and menu entry at the same index and updates the count and help list. The
        /// index &gt; 0 guard protects the start tab, and an out-of-range index changes nothing,
        /// TabCount included.
        /// </summary>
        private void RemoveTabItem(int index)
        {
            if (index > 0 && index < ucNGCustomTabControl.Items.Count)
            {
                ucNGCustomTabControl.Items.RemoveAt(index);
                TabMenuItemListView.Items.RemoveAt(index);
                ucNGCustomTabControl.SelectedIndex = 0;
                TabCount--;
                NGHelpProvider.RemoveTabScreen(index);
            }
        }
        //This closes the specific tab
        private void TabConfig_Closing(object sender, RoutedEventArgs e)
        {
            // The close request's original source must turn into the closing tab's TabGUID string.
            // The Guid constructor throws FormatException for any other text.
            Guid senderguid = new Guid(e.OriginalSource.ToString());
            // Counts positions alongside the foreach, because the menu entries and help screens
            // are removed by index, not by object.
            int itemcounter = 0;
            // Only the tab whose GUID matches is handled. Its content type picks the save rules,
            // which mirror CloseApplication except that refusing leaves the tab open instead of
            // cancelling a shutdown.
            foreach (TabItem TabItemToCheck in ucNGCustomTabControl.Items)
            {
                //With the configuration tab, only close it out IF you already saved it.
                //If this is closing a config, or another scanner that requires close checking
                //verify the "state" of the screen and handle appropriately.
                if (TabItemToCheck is NGCustomCloseTabPage)
                {
                    if ((TabItemToCheck as NGCustomCloseTabPage).TabGUID.Equals(senderguid))
                    {
                        // Name and note edits are committed before CloseConfigurationTab decides
                        // whether to ask about saving.
                        if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGConfigTabContent.TabConfig"))
                        {
                            //This saves any changes performned on the Config Name/Note
                            (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as TabConfig).SaveNameAndNotes();
                            (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as TabConfig).UpdateConfigurationTabHeader();
                            // CloseAllTabs selects the save-dialog wording for closing one tab. A
                            // false result leaves the tab and its menu entry in place.
                            if (CloseConfigurationTab((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as TabConfig), GlobalEnumerations.MessageDialogType.CloseAllTabs))
                            {                                
                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }                            
                        }
                        else if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGDiscoveredScannerListContent.DiscoveredScannerList"))//discovered scanner list
                        {
                            // ClosedOk is true for an idle list, or for a busy list whose abort
                            // succeeds after the user agrees. A refusal or a failed abort keeps
                            // the tab.
                            bool ClosedOk = false;
                            if ((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as DiscoveredScannerList).IsBusy())
                            {
                                MessageDialog continuedialog = new MessageDialog();
                                continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.CancelDSLAction, null);
                                continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                continuedialog.ShowDialog();
                                if (continuedialog.ActionType == NGSolutionGlobals.GlobalEnumerations.MessageActionType.ActionYes)
                                {
                                    continuedialog = null;
                                    // The wait cursor covers AbortAll(false). It is reset to the
                                    // arrow only when the abort reports success.
                                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    ClosedOk = (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as DiscoveredScannerList).AbortAll(false);
                                    if (ClosedOk)
                                    {
                                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    }
                                }
                            }
                            else
                            {
                                ClosedOk = true;
                            }

                            // Listeners are stopped only once closing is certain, so a tab that
                            // stays open keeps receiving scanner events.
                            if (ClosedOk)
                            {
                                //This will stop all event handler listeners in the DiscoveredScannerList
                                (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as DiscoveredScannerList).StopListener();


                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                ApplicationManager.GetManager().IsDSLTabOpen = false;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }

                        }
                        else if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGStatisticsView.StatisticsViewScannerList"))
                        {
                            // Same statistics rules as in CloseApplication, but a cancelled or
                            // failed save simply keeps the tab.
                            Grid MasterView = (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsViewScannerList).StatsMasterViewGrid;
                            if ((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsViewScannerList).StatsScannerOpened)
                            {
                                (MasterView.Children[0] as StatisticsMasterView).StopListener();

                              // The prompt names the statistics as Model_SerialNumber, built the
                              // same way as in CloseApplication.
                              if (!(MasterView.Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                                {
                                    MessageDialog SaveDialog = new MessageDialog();
                                    String statisticsname = (MasterView.Children[0] as StatisticsMasterView).StatSC.Model + "_"
                                        + (MasterView.Children[0] as StatisticsMasterView).StatSC.SerialNumber;
                                    SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveStatisticsQuestion, statisticsname);
                                    SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                    SaveDialog.ShowDialog();
                                    if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                                    {
                                        SaveDialog = null;
                                        (MasterView.Children[0] as StatisticsMasterView).ucStatistics_SavetoPC();
                                        if ((MasterView.Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                                        {
                                            ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);

                                            ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                            ucNGCustomTabControl.SelectedIndex = 0;
                                            TabMenuItemListView.Items.RemoveAt(itemcounter);
                                            TabCount--;
                                            NGHelpProvider.RemoveTabScreen(itemcounter);
                                        }

                                    }
                                    else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                                    {
                                        SaveDialog = null;
                                        ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);

                                        ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                        ucNGCustomTabControl.SelectedIndex = 0;
                                        TabMenuItemListView.Items.RemoveAt(itemcounter);
                                        TabCount--;
                                        NGHelpProvider.RemoveTabScreen(itemcounter);
                                    }
                                    else
                                    {
                                        // Cancel leaves the tab open; the check after this block
                                        // restarts its listener.
                                        SaveDialog = null;
                                    }
                                }
                                else
                                {
                                    ApplicationManager.GetManager().ReleaseStatsViewScanner((MasterView.Children[0] as StatisticsMasterView).StatSC.Scanner);
                                    ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(itemcounter);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(itemcounter);
                                }
                                // If the tab survived a cancelled or failed save, its listener,
                                // stopped before the prompt, is started again.
                                if (ucNGCustomTabControl.Items.Contains(TabItemToCheck))
                                {
                                    (MasterView.Children[0] as StatisticsMasterView).StartListener();
                                }
                            }
                            else
                            {
                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }
                        }
                        else if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGStatisticsView.StatisticsMasterView"))
                        {
                            // File-based statistics tabs ask the same question without stopping a
                            // listener or releasing a scanner.
                            if (!(((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                            {
                                MessageDialog SaveDialog = new MessageDialog();
                                String statisticsname = (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsMasterView).StatSC.Model + "_"
                                    + (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsMasterView).StatSC.SerialNumber;
                                SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveStatisticsQuestion, statisticsname);
                                SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                SaveDialog.ShowDialog();
                                if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                                {
                                    SaveDialog = null;
                                    (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsMasterView).ucStatistics_SavetoPC();
                                    if ((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as StatisticsMasterView).StatSC.IsSavedToPC)
                                    {

                                        ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                        ucNGCustomTabControl.SelectedIndex = 0;
                                        TabMenuItemListView.Items.RemoveAt(itemcounter);
                                        TabCount--;
                                        NGHelpProvider.RemoveTabScreen(itemcounter);
                                    }

                                }
                                else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                                {
                                    SaveDialog = null;
                                    ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(itemcounter);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(itemcounter);
                                }
                                else
                                {
                                    // Cancel keeps the tab open, and nothing else changes.
                                    SaveDialog = null;
                                }
                            }
                            else
                            {

                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }
                        }
                        else if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGSMSView.SMSMasterView"))
                        {
                            // Here No discards the package and any other answer keeps the tab, the
                            // reverse of the branch order in CloseApplication; the outcome per
                            // answer is the same.
                            if (!(((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SMSMasterView).Sms_Package.GlobalData.IsSaved)
                            {
                                MessageDialog SaveDialog = new MessageDialog();
                                SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveSMSPackage, (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SMSMasterView).Sms_Package.DisplayFilename);
                                SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                SaveDialog.ShowDialog();
                                if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                                {
                                    SaveDialog = null;
                                    if ((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SMSMasterView).SaveSMSPackage())
                                    {
                                        ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                        ucNGCustomTabControl.SelectedIndex = 0;
                                        TabMenuItemListView.Items.RemoveAt(itemcounter);
                                        TabCount--;
                                        NGHelpProvider.RemoveTabScreen(itemcounter);
                                    }
                                }
                                else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                                {
                                    SaveDialog = null;
                                    ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(itemcounter);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(itemcounter);
                                }
                                else
                                {
                                    // Any answer other than Yes or No keeps the tab open.
                                    SaveDialog = null;
                                }
                            }
                            else
                            {
                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }
                        }
                        else if (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGStagingFlashDriveView.SFDMasterView"))
                        {
                            // Same rules for a staging package: a Yes whose save to the flash
                            // drive fails keeps the tab open.
                            if (!(((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SFDMasterView).Staging_Package.GlobalData.IsSaved)
                            {
                                MessageDialog SaveDialog = new MessageDialog();
                                SaveDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SaveStagingPackage, (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SFDMasterView).Staging_Package.Name);
                                SaveDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                SaveDialog.ShowDialog();
                                if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                                {
                                    SaveDialog = null;
                                    if ((((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0] as SFDMasterView).SaveStagingPackageToFlashDrive())
                                    {
                                        ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                        ucNGCustomTabControl.SelectedIndex = 0;
                                        TabMenuItemListView.Items.RemoveAt(itemcounter);
                                        TabCount--;
                                        NGHelpProvider.RemoveTabScreen(itemcounter);
                                    }
                                }
                                else if (SaveDialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                                {
                                    SaveDialog = null;
                                    ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                    ucNGCustomTabControl.SelectedIndex = 0;
                                    TabMenuItemListView.Items.RemoveAt(itemcounter);
                                    TabCount--;
                                    NGHelpProvider.RemoveTabScreen(itemcounter);
                                }
                                else
                                {
                                    // Any answer other than Yes or No keeps the staging tab open.
                                    SaveDialog = null;
                                }
                            }
                            else
                            {
                                ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                                ucNGCustomTabControl.SelectedIndex = 0;
                                TabMenuItemListView.Items.RemoveAt(itemcounter);
                                TabCount--;
                                NGHelpProvider.RemoveTabScreen(itemcounter);
                            }
                        }

                        else
                        {
                            // Other tab types are removed without questions.
                            ucNGCustomTabControl.Items.Remove(TabItemToCheck);
                            ucNGCustomTabControl.SelectedIndex = 0;
                            TabMenuItemListView.Items.RemoveAt(itemcounter);
                            TabCount--;
                            NGHelpProvider.RemoveTabScreen(itemcounter);
                        }
                        // Breaking right after the matching tab ends the foreach before it can
                        // advance over the collection that was just changed. WPF throws if an
                        // enumeration continues after its collection changes.
                        break;
                    }
                }
                // Advances for tabs that did not match, keeping itemcounter equal to the current
                // position.
                itemcounter++;
            }
        }
        /// <summary>
        /// Returns true when the tab may close. Only tabs showing the Report or Device view, or
        /// loaded from a scanner, are checked. Among those, a saved tab closes at once; otherwise
        /// Yes returns the result of SaveOnExit, No returns true, and any other answer returns
        /// false.
        /// </summary>
        private bool CloseConfigurationTab(TabConfig configTab, GlobalEnumerations.MessageDialogType messageType)
        {
            //You cannot lose your data if you are viewing a loaded scanner file
            if (configTab.CurrentView == TabConfig.ScreenType.Report || configTab.CurrentView == TabConfig.ScreenType.Device || configTab.IsLoadedFromScanner)
            {
                //Check to see if you saved this tab first
                //loading from scanner will always need to be saved in this manner
                if (configTab.IsSaved)
                {
                    return true;
                }
                else
                {
                    // The dialog shows only the last path segment of the DOM's configuration file
                    // name.
                    String configname = GetShortFileName(configTab.DOMScannerObj.ConfigFileName);
                    MessageDialog saveconfigdialog = new MessageDialog();                    
                    saveconfigdialog.SetMessageDialogType(messageType, configname);
                    saveconfigdialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    saveconfigdialog.ShowDialog();
                    // A failed SaveOnExit keeps the tab, so the unsaved configuration stays
                    // available.
                    if (saveconfigdialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
                    {
                        if (configTab.SaveOnExit())
                        {
                            return true;
                        }
                        else
                        {
                            //Don't continue
                            return false;
                        }
                    }
                    else if (saveconfigdialog.ActionType == GlobalEnumerations.MessageActionType.ActionNo)
                    {
                        // No means the user accepts losing the changes.
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Views other than Report and Device, for tabs not loaded from a scanner, close
                // without any question.
                return true;
            }
        }
        /// <summary>
        /// Returns the text after the last backslash. Example: "C:\data\front.cfg" gives
        /// "front.cfg"; a name with no backslash comes back whole, and a trailing backslash gives
        /// an empty string.
        /// </summary>
        private string GetShortFileName(string FullPath)
        {
            string[] FullPathSplitted;
            string Filename = string.Empty;
            // String.Split returns at least one element, so the length test below passes for any
            // non-null input; a null path throws NullReferenceException here.
            FullPathSplitted = FullPath.Split(new Char[] { '\\' });
            if (FullPathSplitted.Length > 0)
            {
                // Only backslashes split the path; a forward-slash path is returned unchanged.
                Filename = FullPathSplitted[FullPathSplitted.Length - 1];
            }
            return Filename;
        }
        #endregion
        //Check if DSL is loaded
        public bool IsDSLLoaded()
        {
            // Reads the tab control directly, by screen type name, rather than the application
            // manager's IsDSLTabOpen flag.
            foreach (TabItem TabItemToCheck in ucNGCustomTabControl.Items)
            {
                if (TabItemToCheck is NGCustomCloseTabPage && (((TabItemToCheck as NGCustomCloseTabPage).Content as Grid).Children[0].GetType().ToString().Equals("NGDiscoveredScannerListContent.DiscoveredScannerList")))
                {
                    return true;
                }
            }
            return false;
        }

        #region Configuration Menu Handlers
        
        /// <summary>
        /// Creates a new configuration tab
        /// </summary>
        public void CreateNewConfiguration()
        {
            // Passing null makes BuildNewConfigTab take its untitled branch. Background priority
            // with Invoke means the tab exists before the menu binder refresh below runs.
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // No file means no validation step, so this reserved slot is never handed back.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new OnNewConfigurationDelegate(BuildNewConfigTab), null);
                SetVisibilityBinderForMenu();
            }
            else
            {
                ShowMaxTabError();
            }
        }

        /// <summary>
        /// The build is queued with BeginInvoke and the menu binder is not refreshed here. The
        /// untitled package is given one rule at build time if it has none.
        /// </summary>
        public void CreateNewSMSPackage()
        {
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // A null package name selects the untitled branch of BuildNewSMSPackageTab.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new OnNewSMSPackageDelegate(BuildNewSMSPackageTab), null);
            }
            else
            {
                ShowMaxTabError();
            }
        }

        /// <summary>
        /// Lets the user pick SMS package files and opens one tab for each, stopping at the tab
        /// cap. A null result means the dialog was cancelled.
        /// </summary>
        public void OpenSMSPackage()
        {
            String[] filenamearray = null;

            // The start folder and file filter come from the application settings under the
            // smspackage node.
            filenamearray = NGCommonDialogs.OpenSMSPackage(
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/smspackage/location"),
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/smspackage/filter"),
                true);
            
            // Null from the dialog means nothing was chosen, so no tab slot is reserved.
            if (filenamearray == null)
            {
                //we didn't select anything
                return;
            }

            if (filenamearray.Length > 0)
            {
                for (int FileNameIterator = 0; FileNameIterator < filenamearray.Length; FileNameIterator++)
                {                    
                    // Each file reserves its own slot. Example: with TabCount at 18 and three
                    // files chosen, the first goes to 19, the second to 20, and the third triggers
                    // one max-tab dialog before the loop stops.
                    if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
                    {
                        TabCount++;
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewSMSPackageTab), filenamearray[FileNameIterator]);
                        SetVisibilityBinderForMenu();
                    }
                    else
                    {
                        ShowMaxTabError();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new statistics view tab
        /// </summary>
        public void OpenStatistics()
        {
            // Opens the scanner-list statistics view. The builder sets its own header text.
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // Statistics tabs are built with BeginInvoke, so this method returns before the
                // tab exists.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnStatisticsOpenDelegate(BuildNewStatisticsTab), "Statistics View");
                SetVisibilityBinderForMenu();
            }
            else
            {
                ShowMaxTabError();
            }
        }

        /// <summary>
        /// Creates a new statistics tab
        /// </summary>
        public void OpenStatisticsFromFile()
        {
            // First asks where to read statistics from. The popup's ReturnDataObject, when not
            // null, is a StagingStorageType that steers OpenFolderforStatFiles.
            ConfigPopupDialog DialogStatisticsImport = new ConfigPopupDialog();
            DialogStatisticsImport.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            // OpenInternalExternal is the popup mode that offers the local disk or external media.
            DialogStatisticsImport.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.OpenInternalExternal, null);
            DialogStatisticsImport.ShowDialog();
            if (DialogStatisticsImport.ReturnDataObject != null)
            {
                // The choice is kept in the SelectedType field, so the folder-browser callback can
                // repeat the same kind of search later.
                SelectedType = (GlobalEnumerations.StagingStorageType)DialogStatisticsImport.ReturnDataObject;               
                OpenFolderforStatFiles(SelectedType);                
            }          
        }

        /// <summary>
        /// Last storage choice from OpenStatisticsFromFile. It is read by
        /// DialogShowing_OpenFolderBrowser; in OpenFolderforStatFiles a parameter of the same name
        /// hides it.
        /// </summary>
        private GlobalEnumerations.StagingStorageType SelectedType;
        
        /// <summary>
        /// LocalHDD opens one statistics file picked in a file dialog. Any other choice picks a
        /// folder on external media, lists its statistics files in a popup, and opens whichever the
        /// user selects there.
        /// </summary>
        private void OpenFolderforStatFiles(GlobalEnumerations.StagingStorageType SelectedType)
        {
            string ImportFolder = null;
            // A list popup still open from an earlier pass, for example when its own browse button
            // re-entered this method, is closed before a new one is shown.
            if (DialogShowingForImport.IsActive)
            {
                DialogShowingForImport.Close();
            }
            // The local branch imports directly and leaves ImportFolder null, so the folder
            // listing below is skipped.
            if (SelectedType.Equals(GlobalEnumerations.StagingStorageType.LocalHDD))
            {
                String[] filenamearray = null;
                filenamearray = NGCommonDialogs.OpenStatisticsConfiguration(
                                    ApplicationManager.Paths.StatisticsPath,
                                    ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/statistics/filter"),
                                    false);
                // Only the first selected path is used; a null or empty first entry means nothing
                // was chosen.
                if (filenamearray != null && filenamearray[0] != null && filenamearray[0] != "")
                {
                    List<String> FileName = new List<String>();
                    string StatFile = filenamearray[0];
                    // The name without extension becomes the tab header and the name shown in
                    // error messages.
                    string ConfigFile = System.IO.Path.GetFileNameWithoutExtension(filenamearray[0]);
                    FileName.Add(StatFile);
                    FileName.Add(ConfigFile);
                    FileName.Add("");
                    ImportStatisticsFromFile(FileName);
                }
            }

            else
            {
                // With exactly one USB disk the folder picker starts on it; with none or several
                // it opens without a start location. A null drive list leaves ImportFolder null,
                // and nothing further happens.
                string[] usbdrives = NGCommonDialogs.getLogicalUsbDisks();
                if (usbdrives != null)
                {
                    // usbdrives[0] is safe here because the length has just been checked to be
                    // exactly one.
                    if (usbdrives.Length == 1)
                    {
                        ImportFolder = NGCommonDialogs.ImportConfig(GlobalEnumerations.StagingStorageType.ExtMedia, usbdrives[0], true, "Select a folder with statistics files to import", NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window);
                    }
                    else
                    {
                        ImportFolder = NGCommonDialogs.ImportConfig(GlobalEnumerations.StagingStorageType.ExtMedia, null, true, "Select a folder with statistics files to import", NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window);
                    }
                }
            }

            // Null means the folder picker was cancelled or never shown.
            if (ImportFolder != null)
            {
                // The manager lists the statistics files found in the folder; an empty list leads
                // to the message below.
                List<NGSolutionGlobals.ScannerFileItem> AllStatFiles = ApplicationManager.GetManager().GetStatFilesFromFolder(ImportFolder);
                if (AllStatFiles.Count != 0)
                {
                    // A fresh popup is built for each folder, so its event handlers are attached
                    // to a new instance each time.
                    DialogShowingForImport = new ConfigPopupDialog();                    
                    DialogShowingForImport.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.DisplayStatisticsInFolder, ImportFolder);

                    DialogShowingForImport.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    // Choosing files in the popup opens them through ImportStatisticsFromFile with
                    // the same three-slot list; the popup's browse button re-runs this method.
                    DialogShowingForImport.OpenSelectedStatistics += new NGDialogs.ConfigPopupDialog.OpenSelectedStatisticsDelegate(ImportStatisticsFromFile);
                    DialogShowingForImport.OpenFolderBrowser +=new ConfigPopupDialog.OpenFolderBrowserDelegate(DialogShowing_OpenFolderBrowser);
                    DialogShowingForImport.ShowDialog();
                }
                else
                {
                    // An empty folder shows a message. OK re-runs the folder choice recursively,
                    // and any other answer ends the import.
                    MessageDialog continuedialog1 = new MessageDialog();
                    continuedialog1.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.NoFirmwareFilesInFolder, null);
                    continuedialog1.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    continuedialog1.ShowDialog();
                    // Each OK answer recurses once more, so the user can keep trying new folders
                    // until one has files or they give up.
                    if (continuedialog1.ActionType == NGSolutionGlobals.GlobalEnumerations.MessageActionType.ActionOK)
                    {
                        //redisplay the file selection dialog
                        OpenFolderforStatFiles(SelectedType);
                    }
                    continuedialog1 = null;
                }
            }
           
        }
        /// <summary>
        /// Re-runs the folder choice with the storage type the user picked first.
        /// </summary>
        private void DialogShowing_OpenFolderBrowser()
        {
            OpenFolderforStatFiles(SelectedType);
        }
        
        /// <summary>
        /// Opens one statistics file from the three-slot list, applying the tab cap.
        /// </summary>
        private void ImportStatisticsFromFile(List<string> FileName)
        {
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnStatFileOpenDelegate(BuildNewStatisticsTabFromFile), FileName);
                SetVisibilityBinderForMenu();
            }
            else
            {
                ShowMaxTabError();
            }
        }


        /// <summary>
        /// Creates a new  TabItem for the data view.
        /// </summary>
        public void CreateDataViewTab()
        {
            // The data view tab counts toward the cap like any other tab, so after load TabCount
            // is 2.
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // Invoke at Background priority builds the tab before this method continues,
                // keeping it at index 1 behind the start tab.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new OnCreateDataViewDelegate(BuildDataViewTab), "Data view");
                SetVisibilityBinderForMenu();
            }
            else
            {
                ShowMaxTabError();
            }
        }
        /// <summary>
        /// Opens the configuration file and loads it into the program
        /// </summary>
        public void OpenConfigurationFile()
        {
            // Lets the user pick configuration files and opens each one in its own tab. The builds
            // run synchronously through Invoke, so a rejected file has returned its slot before
            // the next file's cap check: with TabCount at 19 and two files where the first is
            // invalid, the count goes back to 19 and the second still opens.
            String[] filenamearray = null;

            filenamearray = NGCommonDialogs.OpenConfiguration(
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/filter"),
                true);
            
            if (filenamearray == null)
            {
                //we didn't select anything
                return;
            }

            if (filenamearray.Length > 0)
            {
                for (int FileNameIterator = 0; FileNameIterator < filenamearray.Length; FileNameIterator++)
                {
                    // The cap is checked per file; the first refusal shows one error and ends the
                    // loop.
                    if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
                    {
                        TabCount++;
                        // SystemIdle priority lets pending UI work finish before the validation
                        // dialogs and tab build run.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewConfigTab), filenamearray[FileNameIterator]);
                        SetVisibilityBinderForMenu();
                    }
                    else
                    {
                        ShowMaxTabError();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// A recent file that no longer exists is reported, removed from the recent list, and the
        /// start tab's list refreshed. Otherwise it opens like any chosen configuration file.
        /// </summary>
        public void OpenRecentConfiguration(FileItem fileitem)
        {
            // The existence check comes before any tab slot is reserved, so a missing file leaves
            // TabCount unchanged.
            if (!File.Exists(fileitem.FilenameWithPath))
            {
                ShowConfigNotFoundError();
                ApplicationManager.GetManager().DeleteFromRecentFileList(fileitem);
                ucTabStart.RefreshRecentFiles();
            }
            else
            {
                if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
                {
                    TabCount++;
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewConfigTab), fileitem.FilenameWithPath);
                    SetVisibilityBinderForMenu();                   
                }
                else
                {
                    // Resets any wait cursor before the modal error appears.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ShowMaxTabError();
                }
            }
        }

        /// <summary>
        /// Resets the cursor and shows the configuration-not-found message. It is also reached from
        /// IsValidConfiguration for a FileNotFoundError state.
        /// </summary>
        private void ShowConfigNotFoundError()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ConfigurationNotFound, null);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            continuedialog = null;
        }
        /// <summary>
        /// Same flow as OpenRecentConfiguration for SMS packages, but the package is built with
        /// Invoke here rather than BeginInvoke.
        /// </summary>
        public void OpenRecentSMS(FileItem fileitem)
        {
            if (!File.Exists(fileitem.FilenameWithPath))
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                MessageDialog continuedialog = new MessageDialog();
                continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SMSPackageNotFound, null);
                continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                continuedialog.ShowDialog();
                continuedialog = null;
                ApplicationManager.GetManager().DeleteFromRecentFileList(fileitem);
                ucTabStart.RefreshRecentFiles();
            }
            else
            {
                if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
                {
                    TabCount++;
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewSMSPackageTab), fileitem.FilenameWithPath);
                    SetVisibilityBinderForMenu();
                }
                else
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ShowMaxTabError();
                }
            }
        }
        /// <summary>
        /// Statistics counterpart: it builds the same three-slot list used by the other statistics
        /// open paths.
        /// </summary>
        public void OpenRecentSTAT(FileItem fileitem)
        {
            if (!File.Exists(fileitem.FilenameWithPath))
            {
                ShowStatFileNotFoundError();
                ApplicationManager.GetManager().DeleteFromRecentFileList(fileitem);
                ucTabStart.RefreshRecentFiles();
            }
            else
            {
                if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
                {
                    TabCount++;
                    // Slot 1 becomes the tab header, for example "Statistics: front" for
                    // "front.stat".
                    List<string> FileName = new List<string>();
                    FileName.Add(fileitem.FilenameWithPath);
                    FileName.Add(System.IO.Path.GetFileNameWithoutExtension(fileitem.FilenameWithPath));
                    FileName.Add("");
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnStatFileOpenDelegate(BuildNewStatisticsTabFromFile), FileName);
                    SetVisibilityBinderForMenu();
                }
                else
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ShowMaxTabError();
                }

            }
        }

        /// <summary>
        /// Keeps a single Data Formatting Library tab. An existing tab is selected, otherwise one
        /// is built here directly instead of through a Build method.
        /// </summary>
        public void OpenDataFormattingLibrary()
        {
            // The search starts at 1 so the start tab is skipped, and tabs are matched by their
            // DisplayValue text.
            for (int i = 1; i < ucNGCustomTabControl.Items.Count; i++)
            {
                if (ucNGCustomTabControl.Items[i].GetType().Name == "NGCustomCloseTabPage"
                    &&
                    (ucNGCustomTabControl.Items[i] as NGCustomCloseTabPage).DisplayValue == "Data Formatting Library")
                {
                    ucNGCustomTabControl.SelectedIndex = i;
                    return;
                }
            }

            // The new tab is appended and its menu entry created last, so menu and tab indices
            // stay aligned.
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                Guid NewGUID = Guid.NewGuid();
                NGCustomCloseTabPage newTab = new NGCustomCloseTabPage("Data Formatting Library");
                newTab.TabGUID = NewGUID;
                newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");
                DataFormattinLibrary DataFormattingLibrarySettings = new DataFormattinLibrary();
                newTab.Content = BuildDefaultGrid();
                (newTab.Content as Grid).Children.Add(DataFormattingLibrarySettings);
                ucNGCustomTabControl.Items.Add(newTab);
                // AdjustTab runs before the selection moves to the new last index.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                    new OnLoadTabDelegate(AdjustTab), newTab);
                ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
                if (_ScrollStackPanel != null)
                {
                    _ScrollStackPanel.PageRight();
                }
                CreateSelectionMenu("Data Formatting Library");
            }
            else
            {
                ShowMaxTabError();
            }
        }
        #endregion
        #region Configuration Menu Helpers
        /// <summary>
        /// Shows the max-tab dialog as a modal owned by the main window. It is public and is also
        /// queued through the Dispatcher by the file-click handler.
        /// </summary>
        public void ShowMaxTabError()
        {
            MessageDialog MaxTabErrorDialog = new MessageDialog();
            MaxTabErrorDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.MaxTabOpen, null);
            MaxTabErrorDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            MaxTabErrorDialog.ShowDialog();
            MaxTabErrorDialog = null;
        }
        /// <summary>
        /// Shows only the last path segment. Callers that already pass a bare name, such as
        /// IsValidStatsFile, get it back unchanged from the split.
        /// </summary>
        private void ShowInvalidConfigurationError(String filename)
        {
            string[] FullPathSplitted;

            string Filename = string.Empty;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            // Splitting on backslash gives at least one element, so the length test always passes
            // for a non-null filename.
            FullPathSplitted = filename.Split(new Char[] { '\\' });
            if (FullPathSplitted.Length > 0)
            {
                Filename = FullPathSplitted[FullPathSplitted.Length - 1];
            }

            MessageDialog InvalidConfigurationDialog = new MessageDialog();
            InvalidConfigurationDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ConfigurationInvalid, Filename);
            InvalidConfigurationDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            InvalidConfigurationDialog.ShowDialog();
            InvalidConfigurationDialog = null;
        }
        /// <summary>
        /// Same short-name logic as ShowInvalidConfigurationError, with the SMS package wording.
        /// </summary>
        private void ShowInvalidSMSError(String filename)
        {
            string[] FullPathSplitted;

            string Filename = string.Empty;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            FullPathSplitted = filename.Split(new Char[] { '\\' });
            if (FullPathSplitted.Length > 0)
            {
                Filename = FullPathSplitted[FullPathSplitted.Length - 1];
            }

            MessageDialog InvalidConfigurationDialog = new MessageDialog();
            InvalidConfigurationDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.SMSPackageInvalid, Filename);
            InvalidConfigurationDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            InvalidConfigurationDialog.ShowDialog();
            InvalidConfigurationDialog = null;
        }
        /// <summary>
        /// Reports a configuration whose plugin is missing, showing only the last path segment.
        /// </summary>
        private void ShowConfigurationPluginNotFoundError(String filename)
        {
            string[] FullPathSplitted;

            string Filename = string.Empty;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            FullPathSplitted = filename.Split(new Char[] { '\\' });
            if (FullPathSplitted.Length > 0)
            {
                Filename = FullPathSplitted[FullPathSplitted.Length - 1];
            }

            MessageDialog ConfigurationPluginNotFoundDialog = new MessageDialog();
            ConfigurationPluginNotFoundDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ConfigurationPluginNotFound, Filename);
            ConfigurationPluginNotFoundDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            ConfigurationPluginNotFoundDialog.ShowDialog();
            ConfigurationPluginNotFoundDialog = null;
        }
        /// <summary>
        /// Reports a configuration that could not be read; it takes no file name.
        /// </summary>
        private void ShowConfigurationReadError()
        {
            MessageDialog ConfigurationPluginNotFoundDialog = new MessageDialog();
            ConfigurationPluginNotFoundDialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ConfigurationReadError, null);
            ConfigurationPluginNotFoundDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            ConfigurationPluginNotFoundDialog.ShowDialog();
            ConfigurationPluginNotFoundDialog = null;
        }
        /// <summary>
        /// This should be used on anything that is loading a configuration to the application outside of loading config from a scanner.
        /// It makes sure that all of the rules are in the program and that the plugin exists.
        /// </summary>
        /// <param name="strConfigLocation"></param>
        /// <returns></returns>
        private string IsValidConfiguration(string strConfigLocation)
        {
            // Reads the configuration through the application manager, which sets the scanner's
            // State and PluginState. Returns the configuration name used as the tab header, or
            // null after showing why the file was rejected; a null manager result returns null
            // with no message.
            ApplicationManager appmgr = ApplicationManager.GetManager();
            Scanner Temp = null;
            //Getting the configuration from within the application manager validates it.
            Temp = appmgr.GetScanner(strConfigLocation);

            // The State checks come first; a plugin-version question is asked only when the file
            // itself loaded.
            if (Temp != null)
            {
                if (Temp.State == GlobalEnumerations.ScannerObjectStates.ScannerExceptionError)
                {
                    ShowInvalidConfigurationError(strConfigLocation);
                    return null;
                }
                else if (Temp.State == GlobalEnumerations.ScannerObjectStates.PluginNotFoundError)
                {
                    ShowConfigurationPluginNotFoundError(strConfigLocation);
                    return null;
                }
                else if (Temp.State == GlobalEnumerations.ScannerObjectStates.FileNotFoundError)
                {
                    ShowConfigNotFoundError();
                    return null;
                }
                else if (Temp.PluginState == GlobalEnumerations.PluginStates.OlderPluginAvailable || Temp.PluginState == GlobalEnumerations.PluginStates.NewerPluginAvailable)
                {
                    // An older or newer plugin needs the user's consent; any answer other than Yes
                    // rejects the file.
                    MessageDialog PluginCompare = new MessageDialog();
                    // The plugin state is mapped to a firmware-compare code, OLDER or NEWER, which
                    // picks the dialog's wording.
                    PluginCompare.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ReadPluginCompatibilityError, Temp.PluginState == GlobalEnumerations.PluginStates.OlderPluginAvailable ? GlobalEnumerations.FirmwareCompareReturnCodes.OLDER : GlobalEnumerations.FirmwareCompareReturnCodes.NEWER);
                    PluginCompare.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    PluginCompare.ShowDialog();
                    if (PluginCompare.ActionType != GlobalEnumerations.MessageActionType.ActionYes)
                    {
                        PluginCompare = null;
                        return null;
                    }
                    else
                    {
                        PluginCompare = null;
                    }
                }
                // This name becomes the tab header and the TabConfig's ConfigFileName.
                return Temp.ConfigName;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Validates a statistics file named by the three-slot list. An empty slot 0 returns false
        /// with no message, and each failing state shows its own dialog where slot 1 supplies a
        /// name.
        /// </summary>
        private bool IsValidStatsFile(List<String> FileName)
        {
            bool bResult = false;
            // Slot 0 must hold a path; the checks below read slot 1, so callers must pass at least
            // two slots.
            if (FileName[0] != null && FileName[0] != "")
            {
                ApplicationManager appmgr = ApplicationManager.GetManager();
                // The new StatScanner is replaced by the out argument; only the returned state is
                // used here.
                StatScanner SSC = new StatScanner();
                GlobalEnumerations.ScannerObjectStates GetSCStatus;
                GetSCStatus = appmgr.GetScannerStatistics(FileName[0], out SSC);
                switch (GetSCStatus)
                {
                    case GlobalEnumerations.ScannerObjectStates.Valid:
                        bResult = true;
                        break;
                    case GlobalEnumerations.ScannerObjectStates.ScannerErrorLoading:
                        ShowConfigurationReadError();
                        bResult = false;
                        break;
                    case GlobalEnumerations.ScannerObjectStates.PluginNotFoundError:
                        // Messages for these states show slot 1 without an extension, or are
                        // skipped when slot 1 is empty.
                        if (FileName[1] != null && FileName[1] != "")
                        {
                            ShowConfigurationPluginNotFoundError(System.IO.Path.GetFileNameWithoutExtension(FileName[1]));
                        }
                        bResult = false;
                        break;
                    
                    case GlobalEnumerations.ScannerObjectStates.FileNotFoundError:
                        ShowStatFileNotFoundError();
                        bResult = false;
                        break;
                    case GlobalEnumerations.ScannerObjectStates.ScannerExceptionError:
                        if (FileName[1] != null && FileName[1] != "")
                        {
                            ShowInvalidConfigurationError(System.IO.Path.GetFileNameWithoutExtension(FileName[1]));
                        }
                        bResult = false;
                        break;
                    case GlobalEnumerations.ScannerObjectStates.FileIsNotSTATISTICSFile:
                        if (FileName[1] != null && FileName[1] != "")
                        {
                            ShowInvalidFileError(System.IO.Path.GetFileName(FileName[1]));
                        }
                        bResult = false;
                        break;
                    default:
                        bResult = false;
                        break;
                }
            }
            return bResult;
        }
        private void ShowStatFileNotFoundError()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            MessageDialog configurationcopiederror = new MessageDialog();
            configurationcopiederror.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.STATFileNotFound, null);
            configurationcopiederror.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            configurationcopiederror.ShowDialog();
            configurationcopiederror = null;
        }

        /// <summary>
        /// Validates an SMS package before it is loaded into the application.
        /// </summary>
        /// <param name="packagename"></param>
        /// <returns></returns>
        private string IsValidSMSPackage(string packagename)
        {
            // Loads the package through the manager with false as the second argument, whereas the
            // builder passes true when it loads the package again for display.
            try
            {
                ApplicationManager appmgr = ApplicationManager.GetManager();
                // A package that throws while loading is handled by the catch below with the same
                // message as an invalid one.
                SMSPackage rsm = appmgr.GetSMSPackage(packagename,false);

                // Any status other than Valid, or an exception while reading, rejects the package
                // with a message.
                if (rsm.Status != GlobalEnumerations.SMSPackageStates.Valid)
                {
                    ShowInvalidSMSError(packagename);
                    return null;
                }
                else
                {
                    // The package's Name becomes the tab header.
                    return rsm.Name;
                }
            }
            catch (Exception)
            {
                ShowInvalidSMSError(packagename);
                return null;
            }
        }
        //Staging Flash Drive changes
        private string IsValidStagingPackage(string packagename)
        {
            // Same check for staging packages, but a rejection shows no message.
            try
            {
                ApplicationManager appmgr = ApplicationManager.GetManager();
                SMSPackage rsm = appmgr.GetSFDPackage(packagename);

                if (rsm.Status != GlobalEnumerations.SMSPackageStates.Valid)
                {
                    // Null tells BuildNewStagingFlashDrivePackageTab to hand back its tab slot.
                    return null;
                }
                else
                {
                    return rsm.Name;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds all of the pieces necessary to have a functioning dataview tab
        /// </summary>
        /// <param name="tabheader"></param>
        private void BuildDataViewTab(String tabheader)
        {
            //Setup the tabitem
            Guid NewGUID = Guid.NewGuid();//add guid to the tab item
            // The tab and its screen get the same GUID. Screens pass it back in rename and close
            // events, and the handlers find their tab by it.
            DataViewMain DataViewScreen = new DataViewMain();

            NGCustomCloseTabPage newTab = new NGCustomCloseTabPage(tabheader);
            newTab.TabGUID = NewGUID;
            // The data view tab is the only one given a Name.
            newTab.Name = "dataViewTab";
            // With the close button hidden, only CloseApplication's explicit data view handling
            // can end this tab's session.
            newTab.HideCloseButton();//Never close the data view tab
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab            
            // The data view screen keeps the GUID so it can identify its own tab.
            DataViewScreen.TabGUID = NewGUID;//add guid to the data view screen for getting these errors

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(DataViewScreen);

            ucNGCustomTabControl.Items.Add(newTab);
            CreateSelectionMenu(tabheader);

            // Invoke waits for AdjustTab, so the scroll adjustment is done before the help screen
            // is registered.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnLoadTabDelegate(AdjustTab), newTab);
            // Count - 1 is the index of the tab just added, which keeps the help list aligned with
            // the tab list.
            NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count -1, HelpScreenState.DataView);
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Builds a file-based statistics tab. If validation fails, the slot reserved by the caller
        /// is returned and nothing is added.
        /// </summary>
        private void BuildNewStatisticsTabFromFile(List<string> FileName)
        {
            // IsValidStatsFile shows its own error dialog, so this branch only undoes the
            // reservation.
            if (!IsValidStatsFile(FileName))
            {
                TabCount--;
                return;
            }
            Guid NewGUID = Guid.NewGuid();//add guid to the tab item
            StatisticsMasterView StatsScannerScreen = new StatisticsMasterView();
            // The header is "Statistics: " plus slot 1, or a numbered "Statistics: Untitled" name
            // when slot 1 is empty.
            if (FileName.Count >= 2)
            {
                if (FileName[1] != null && FileName[1] != "")
                {
                    _ConfigurationName = "Statistics: " + FileName[1];
                }
                else
                {
                    //Check to see if we have unique names
                    _ConfigurationName = "Statistics: Untitled" + StatisticsTabCounter++;
                }
            }

            // Renames raised by the screen are applied to the selected tab by
            // SC_StatTabNameChanged.
            StatsScannerScreen.StatFileTabNameUpdated += new StatisticsMasterView.UpdateStatFileTabNameDelegate(SC_StatTabNameChanged);
            NGCustomCloseTabPage ST_NewTab = new NGCustomCloseTabPage(_ConfigurationName);
            ST_NewTab.TabGUID = NewGUID;
            ST_NewTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab
            StatsScannerScreen.TabGUID = NewGUID;//add guid to the configuration tab for getting these errors

            ST_NewTab.Content = BuildDefaultGrid();
            (ST_NewTab.Content as Grid).Children.Add(StatsScannerScreen);

            ucNGCustomTabControl.Items.Add(ST_NewTab);
            CreateSelectionMenu(_ConfigurationName);

            //Recalculate the screen
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnLoadTabDelegate(AdjustTab), ST_NewTab);
          
            ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;

            NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.ConfigandStatEnGroup);

            //This event handler nees to be wired up before you load the DOM so the control can update the program config file
            StatsScannerScreen.RefreshRecentFiles += new StatisticsMasterView.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);
            // A statistics view loaded from a file already exists on disk, so it starts marked as
            // saved and closes without a save question.
            StatsScannerScreen.StatSC.IsSavedToPC = true;
            StatsScannerScreen.LoadDOM(FileName);
            ucTabStart.RefreshRecentFiles();//Refresh the recent files.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Builds the scanner-list statistics tab under the fixed header "Statistics view". The
        /// tabheader argument is not used.
        /// </summary>
        private void BuildNewStatisticsTab(String tabheader)
        {
            //Setup the tabitem
            Guid NewGUID = Guid.NewGuid();//add guid to the tab item
            StatisticsViewScannerList ScannerListScreen = new StatisticsViewScannerList();
            // The tab later takes the opened scanner's name through StatTabNameChanged.
            _ConfigurationName = "Statistics view";
            ScannerListScreen.StatTabNameChanged += new StatisticsViewScannerList.UpdateStatTabHeaderDelegate(SC_StatTabNameChanged);

            NGCustomCloseTabPage newTab = new NGCustomCloseTabPage(_ConfigurationName);
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab
            ScannerListScreen.TabGUID = NewGUID;
            ScannerListScreen.RefreshRecentFiles += new StatisticsViewScannerList.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(ScannerListScreen);

            ucNGCustomTabControl.Items.Add(newTab);
            CreateSelectionMenu(_ConfigurationName);

            //Recalculate the screen
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                new OnLoadTabDelegate(AdjustTab), newTab);
            ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
            NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.ConfigandStatEnGroup);
        }
        /// <summary>
        /// Renames whichever tab is currently selected, not one found by GUID, so the event must
        /// come from the screen in the selected tab. Example: name "M1_42" gives "Statistics:
        /// M1_42"; an empty name gives the next numbered untitled header.
        /// </summary>
        private void SC_StatTabNameChanged(string name)
        {
            foreach (TabItem TabItemToCheck in ucNGCustomTabControl.Items)
            {
                // Only tabs of type NGCustomCloseTabPage can be renamed; the selected one is
                // updated through the GUID-based rename.
                if (TabItemToCheck is NGCustomCloseTabPage && TabItemToCheck.IsSelected)
                {
                    if (name != null && name != "")
                    {
                        NewConfigTab_UpdateConfigurationName((TabItemToCheck as NGCustomCloseTabPage).TabGUID, "Statistics: " + name);
                    }
                    else
                    {
                        // The untitled counter advances on each empty rename as well as on each
                        // untitled build.
                        NewConfigTab_UpdateConfigurationName((TabItemToCheck as NGCustomCloseTabPage).TabGUID, "Statistics: Untitled" + StatisticsTabCounter++);
                    }
                }
            }
        }
        /// <summary>
        /// Builds an SMS package tab from a file, or an untitled package when the name is null or
        /// empty. A file that fails validation returns the caller's tab slot and restores the
        /// cursor.
        /// </summary>
        private void BuildNewSMSPackageTab(String packagename)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            SMSMasterView SMSScreen;
            Guid NewGUID;
            NGCustomCloseTabPage newTab;
            StackPanel PrevHeader;
            
            // A non-empty name is validated first; IsValidSMSPackage has already shown the error
            // when it returns null.
            if (packagename != null && packagename.Length > 0)
            {
                _PackageName = IsValidSMSPackage(packagename);
                if (_PackageName == null)
                {
                    TabCount--;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
                
                //Setup the tabitem                
                SMSScreen = new SMSMasterView(ApplicationManager.GetManager().GetSMSPackage(packagename,true));
                // Opening a package from a file updates the recent files, so the start tab's list
                // is refreshed.
                ucTabStart.RefreshRecentFiles();//Refresh the recent files.
                SMSScreen.IsSaved = true;
            }
            else
            {
                // Example: the first untitled package is "Untitled1" and is shown with the "SMS:"
                // prefix as "SMS:Untitled1".
                _PackageName = "Untitled" + SMSTabCounter++;
                SMSScreen = new SMSMasterView();
                SMSScreen.Sms_Package.Name = _PackageName;
                // The package starts out counted as saved, so closing an untouched untitled tab
                // asks nothing, while the screen's own IsSaved is false.
                SMSScreen.Sms_Package.GlobalData.IsSaved = true;
                SMSScreen.IsSaved = false;
            }

            //Setup the tabitem
            SMSScreen.SMSPackageNameChanged += new SMSMasterView.UpdateTabHeaderDelegate(NewConfigTab_UpdateConfigurationName);

            NewGUID = Guid.NewGuid();//add guid to the tab item
            SMSScreen.TabGUID = NewGUID;

            // The "SMS:" prefix is passed separately from the name, so renames through the GUID
            // handler keep it.
            newTab = new NGCustomCloseTabPage(_PackageName, "SMS:");
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(SMSScreen);
            SMSScreen.PackageFileName = _PackageName;
            

            //This event handler nees to be wired up before you load the DOM so the control can update the program config file
            SMSScreen.RefreshRecentFiles += new SMSMasterView.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);

            //Hide the header on the tab selected
            if (ucNGCustomTabControl.Items.Count > 1)
            {
                // The current last tab is restyled as deselected because the new tab will take the
                // selection. The Count > 1 test keeps the start tab at index 0 out of this cast.
                PrevHeader = (ucNGCustomTabControl.Items[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).Header as StackPanel;
                if (PrevHeader != null)
                {
                    PrevHeader.Children[0].Visibility = System.Windows.Visibility.Visible;
                    (PrevHeader.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                }
            }

            ucNGCustomTabControl.Items.Add(newTab);
            CreateSelectionMenu(_PackageName, "SMS:");
            // AdjustTab is queued with BeginInvoke, so it runs after this method finishes.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                new OnLoadTabDelegate(AdjustTab), newTab);

            ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;

            // A package with no rules gets one added straight away.
            if (SMSScreen.Sms_Package.Rules.Count <= 0)
            {
                SMSScreen.AddRule_Click();
            }

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Builds a configuration tab from a file, or an untitled one when the name is null or
        /// empty. The file's DOM is loaded before the tab joins the tab control.
        /// </summary>
        private void BuildNewConfigTab(String configname)
        {
            Guid NewGUID;
            TabConfig ucScannerScreen = new TabConfig();
            NGCustomCloseTabPage newTab;
            StackPanel PrevHeader;
            // A non-empty name must pass IsValidConfiguration, which shows its own error before
            // returning null.
            if (configname != null && configname.Length > 0)
            {
                // A file that fails validation builds no tab and returns its slot in TabCount.
                _ConfigurationName = IsValidConfiguration(configname);
                if (_ConfigurationName == null)
                {
                    TabCount--;
                    return;
                }
                ucTabStart.RefreshRecentFiles();//Refresh the recent files.
                ucScannerScreen.IsSaved = true;
            }
            else
            {
                // Untitled tabs start unsaved, so CloseConfigurationTab may ask about saving them.
                _ConfigurationName = "Untitled" + ConfigTabCounter++;
                ucScannerScreen.IsSaved = false;
            }
            
            newTab = new NGCustomCloseTabPage(_ConfigurationName);
            NewGUID = Guid.NewGuid();//add guid to the tab item
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab

            ucScannerScreen.TabGUID = NewGUID;//add guid to the configuration tab for getting these errors
            // The screen's ConfigFileName is the validated configuration name, not the full path
            // that was opened.
            ucScannerScreen.ConfigFileName = _ConfigurationName;
            ucScannerScreen.UpdateConfigurationName +=new TabConfig.UpdateConfigurationNameDelegate(NewConfigTab_UpdateConfigurationName);
            ucScannerScreen.RefreshRecentFiles += new TabConfig.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(ucScannerScreen);
            // Untitled configurations have no file, so no DOM is loaded for them.
            if (configname != null && configname.Length > 0)
            {
                //Load DOM.
                ucScannerScreen.LoadDOM(configname);
            }

            //Hide the header on the tab selected
            if (ucNGCustomTabControl.Items.Count > 1)
            {                
                // The previous last tab is shown as deselected before the new tab is appended and
                // selected.
                PrevHeader = (ucNGCustomTabControl.Items[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).Header as StackPanel;
                if (PrevHeader != null)
                {
                    PrevHeader.Children[0].Visibility = System.Windows.Visibility.Visible;
                    (PrevHeader.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                }
            }

            ucNGCustomTabControl.Items.Add(newTab);
            CreateSelectionMenu(_ConfigurationName);
            // Invoke finishes the scroll adjustment before the selection moves to the new last
            // index.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                new OnLoadTabDelegate(AdjustTab), newTab);
            ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
            // Registers the help screen for the new tab's index, which is Count - 1.
            NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.ConfigandStatEnGroup);
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        //Staging Flash Drive Changes
        private void BuildNewStagingFlashDrivePackageTab(String packagename)
        {
            // Staging counterpart of BuildNewSMSPackageTab: a "Flash Drive:" prefix, its own
            // untitled counter, and a silent rejection from IsValidStagingPackage.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            SFDMasterView SFDScreen;
            Guid NewGUID;
            NGCustomCloseTabPage newTab;
            StackPanel PrevHeader;

            // A rejected package returns the caller's slot and restores the cursor before
            // returning.
            if (packagename != null && packagename.Length > 0)
            {
                _PackageName = IsValidStagingPackage(packagename);
                if (_PackageName == null)
                {
                    TabCount--;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }

                //Setup the tabitem                
                SFDScreen = new SFDMasterView(ApplicationManager.GetManager().GetSFDPackage(packagename));
                ucTabStart.RefreshRecentFiles();//Refresh the recent files.
                SFDScreen.IsSaved = true;
            }
            else
            {
                _PackageName = "Untitled" + StagingTabCounter++;
                SFDScreen = new SFDMasterView();
                SFDScreen.Staging_Package.Name = _PackageName;
                // As with SMS, the package starts counted as saved, so an untouched untitled tab
                // closes without a question.
                SFDScreen.Staging_Package.GlobalData.IsSaved = true;
                SFDScreen.IsSaved = false;
            }

            //Setup the tabitem
            SFDScreen.StagPackageNameChanged += new SFDMasterView.UpdateTabHeaderDelegate(NewConfigTab_UpdateConfigurationName);

            NewGUID = Guid.NewGuid();//add guid to the tab item
            SFDScreen.TabGUID = NewGUID;

            // The "Flash Drive:" prefix stays on the menu entry across renames, for example "Flash
            // Drive:Untitled1".
            newTab = new NGCustomCloseTabPage(_PackageName, "Flash Drive:");
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(SFDScreen);
            SFDScreen.PackageFileName = _PackageName;

            //This event handler nees to be wired up before you load the DOM so the control can update the program config file
            SFDScreen.RefreshRecentFiles += new SFDMasterView.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);

            //Hide the header on the tab selected
            if (ucNGCustomTabControl.Items.Count > 1)
            {
                PrevHeader = (ucNGCustomTabControl.Items[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).Header as StackPanel;
                if (PrevHeader != null)
                {
                    PrevHeader.Children[0].Visibility = System.Windows.Visibility.Visible;
                    (PrevHeader.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                }
            }

            ucNGCustomTabControl.Items.Add(newTab);
            CreateSelectionMenu(_PackageName, "Flash Drive:");
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                new OnLoadTabDelegate(AdjustTab), newTab);

            ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;

            // A package with no rules gets one added straight away.
            if (SFDScreen.Staging_Package.Rules.Count <= 0)
            {
                SFDScreen.AddRule_Click();
            }

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }


        /// <summary>
        /// Build the new config tab from SMB - add more as we need new sources from DSL!
        /// </summary>
        /// <param name="scanner">An RSM scanner to read from</param>
        private void BuildNewConfigTab(RSMScanner scanner)
        {
            //Setup the tabitem
            Guid NewGUID = Guid.NewGuid();//add guid to the tab item            
            // Builds a configuration tab from an RSM-connected scanner. It is marked
            // loaded-from-scanner and unsaved, so CloseConfigurationTab asks about saving it.
            TabConfig ucScannerScreen = new TabConfig();


            // The trimmed scanner configuration name is the header; a blank one falls back to
            // "Untitled_USB".
            if (scanner.ConfigName.Trim() != "")
            {
                _ConfigurationName = scanner.ConfigName.Trim();
            }
            else
            {
                _ConfigurationName = "Untitled_USB";
            }
            // These two flags make CloseConfigurationTab treat the tab as unsaved scanner data.
            ucScannerScreen.IsSaved = false;
            ucScannerScreen.IsLoadedFromScanner = true;
            NGCustomCloseTabPage newTab = new NGCustomCloseTabPage(_ConfigurationName);
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab
            ucScannerScreen.TabGUID = NewGUID;//add guid to the configuration tab for getting these errors
            ucScannerScreen.ConfigFileName = _ConfigurationName;
            ucScannerScreen.UpdateConfigurationName += new TabConfig.UpdateConfigurationNameDelegate(NewConfigTab_UpdateConfigurationName);
            ucScannerScreen.RefreshRecentFiles += new TabConfig.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(ucScannerScreen);

            // The tab is added only when LoadDOM reads the scanner successfully.
            if (scanner != null)
            {
                // Success appends the tab, adjusts scrolling, selects it and only then adds the
                // menu entry; the indices still line up because the menu entry also lands at the
                // end.
                if (ucScannerScreen.LoadDOM(scanner))
                {
                    //Hide the header on the tab selected
                    if (ucNGCustomTabControl.Items.Count > 1)
                    {
                        StackPanel PrevHeader = (ucNGCustomTabControl.Items[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).Header as StackPanel;
                        if (PrevHeader != null)
                        {
                            PrevHeader.Children[0].Visibility = System.Windows.Visibility.Visible;
                            (PrevHeader.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                        }
                    }

                    ucNGCustomTabControl.Items.Add(newTab);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                        new OnLoadTabDelegate(AdjustTab), newTab);
                    ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
                    CreateSelectionMenu(_ConfigurationName);
                    NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.ConfigandStatEnGroup);
                }
                else {
                    // A failed read returns the slot reserved by GetRSMScanner and discards the
                    // built objects.
                    TabCount--;
                    newTab = null;
                    ucScannerScreen = null;
                }
            }
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Build the new config tab from RS232 - add more as we need new sources from DSL!
        /// </summary>
        /// <param name="scanner">An SPCIScanner to read from</param>
        private void BuildNewConfigTab(SPCIScanner scanner)
        {
            //Setup the tabitem
            Guid NewGUID = Guid.NewGuid();//add guid to the tab item            
            // RS232 counterpart of the RSM builder; a blank configuration name becomes
            // "Untitled_RS232".
            TabConfig ucScannerScreen = new TabConfig();


            if (scanner.ConfigName.Trim() != "")
            {
                _ConfigurationName = scanner.ConfigName.Trim();
            }
            else
            {
                // The fallback header for a scanner that reports no configuration name.
                _ConfigurationName = "Untitled_RS232";
            }
            // The tab starts unsaved and marked as loaded from a scanner, so closing it asks about
            // saving.
            ucScannerScreen.IsSaved = false;
            ucScannerScreen.IsLoadedFromScanner = true;
            NGCustomCloseTabPage newTab = new NGCustomCloseTabPage(_ConfigurationName);
            newTab.TabGUID = NewGUID;
            newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab
           
            ucScannerScreen.TabGUID = NewGUID;//add guid to the configuration tab for getting these errors
            ucScannerScreen.ConfigFileName = _ConfigurationName;
            ucScannerScreen.UpdateConfigurationName +=new TabConfig.UpdateConfigurationNameDelegate(NewConfigTab_UpdateConfigurationName);
            ucScannerScreen.RefreshRecentFiles += new TabConfig.RefreshRecentFileDelegate(NewConfigTab_RefreshRecentFiles);           

            newTab.Content = BuildDefaultGrid();
            (newTab.Content as Grid).Children.Add(ucScannerScreen);

            if (scanner != null)
            {
                // The tab is added only when the scanner's DOM loads.
                if (ucScannerScreen.LoadDOM(scanner))
                {
                    //Hide the header on the tab selected
                    if (ucNGCustomTabControl.Items.Count > 1)
                    {
                        StackPanel PrevHeader = (ucNGCustomTabControl.Items[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).Header as StackPanel;
                        if (PrevHeader != null)
                        {
                            PrevHeader.Children[0].Visibility = System.Windows.Visibility.Visible;
                            (PrevHeader.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                        }
                    }

                    ucNGCustomTabControl.Items.Add(newTab);
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                        new OnLoadTabDelegate(AdjustTab), newTab);
                    ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
                    CreateSelectionMenu(_ConfigurationName);
                    NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.ConfigandStatEnGroup);
                }
                else
                {
                    // A failed read discards the new objects; no tab or menu entry was added.
                    newTab = null;
                    ucScannerScreen = null;
                }
            }
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// After a tab is added, scrolls the last header into view, and closes the staging import
        /// popup if it is still open.
        /// </summary>
        private void AdjustTab(NGCustomCloseTabPage Tab)
        {
            // With only the start and data view tabs there is nothing to scroll. The items panel
            // child at Count - 1 is the header of the newest tab.
            if (_ScrollStackPanel != null && ucNGCustomTabControl.Items.Count > 2)
            {
                (_ScrollStackPanel.Children[ucNGCustomTabControl.Items.Count - 1] as NGCustomCloseTabPage).BringIntoView();
                // A PageRight after BringIntoView is the rendering nudge also used after menu
                // selection.
                _ScrollStackPanel.PageRight();//Fix the rendering of the Configuration tab - one of those Aha! moments.
            }
            // Closing the staging popup here means a config tab opened from it dismisses the popup
            // once the tab is in place.
            if (DialogShowingForStagingImport.IsActive)
            {
                DialogShowingForStagingImport.Close();
            }
        }
        /// <summary>
        /// Renames the tab with the given GUID, and its menu entry at the same index, starting at
        /// index 1 so the start tab is skipped.
        /// </summary>
        private void NewConfigTab_UpdateConfigurationName(Guid GUID, string name)
        {
            // Every tab after the start tab is read as an NGCustomCloseTabPage in this loop.
            for (int ConfigurationTabCounter = 1; ConfigurationTabCounter < ucNGCustomTabControl.Items.Count; ConfigurationTabCounter++)
            {
                if ((ucNGCustomTabControl.Items[ConfigurationTabCounter] as NGCustomCloseTabPage).TabGUID == GUID)
                {
                    //Title Name should be loaded with atleast 2 chars
                    if(name.Length == 1)
                    {
                        // A one-character name is padded to two. Example: "A" becomes "A ".
                        name = name + " ";
                    }
                    (ucNGCustomTabControl.Items[ConfigurationTabCounter] as NGCustomCloseTabPage).UpdateHeaderText(name);
                    (TabMenuItemListView.Items[ConfigurationTabCounter] as NGListViewItem).UpdateCaption(name);
                }
            }
        }
        /// <summary>
        /// Screens raise this after saving or loading, so the start tab's recent-file list stays
        /// current.
        /// </summary>
        private void NewConfigTab_RefreshRecentFiles()
        {
            ucTabStart.RefreshRecentFiles();
        }

        #endregion

        #region Scanner Configuration Tab Handlers
        /// <summary>
        /// Opens a configuration tab from an RSM scanner. An exception thrown inside the build
        /// reaches here wrapped as TargetInvocationException by Dispatcher.Invoke; it is logged and
        /// the application is asked to close.
        /// </summary>
        private void GetRSMScanner(RSMScanner scanner)
        {
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                try
                {

                    // The slot is reserved before the build; a failed scanner read inside the
                    // build returns it.
                    TabCount++;
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnGetRSMScannerDelegate(BuildNewConfigTab), scanner);
                }
                catch (System.Reflection.TargetInvocationException)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    Console.WriteLine("TargetInvocationException caught in MainTabController.xaml.cs");
                    // Raises CloseApplicationCalled, leaving the shutdown to its subscriber.
                    CloseApplicationCalled();
                    return;
                }
                SetVisibilityBinderForMenu();
            }
            else
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                ShowMaxTabError();
            }

        }
        #endregion

        #region Global Config Menu Handlers

        /// <summary>
        /// Opens a scanner's configuration for editing. If the discovered-scanner tab is open it is
        /// brought forward instead. Otherwise connected scanners are listed: a single scanner opens
        /// directly after plugin checks, and several are either shown in the discovered-scanner tab
        /// or offered in a chooser.
        /// </summary>
        public void ModifyConnectedScanners()
        {
            //SHOW CONFIGURE CONNECTED SCANNERS DIALOG
            if (!ApplicationManager.GetManager().IsDSLTabOpen)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                List<RSMScanner> AllConnectedScanners;
                ApplicationManager appmgr = ApplicationManager.GetManager();
                // A non-Ok status or a null list ends here with the no-scanners message and its
                // troubleshooting options.
                RSMStatus OpenLocalPortResult = appmgr.RSMControl.GetLocalScanners(out AllConnectedScanners);
                if (OpenLocalPortResult != RSMStatus.Ok || AllConnectedScanners == null)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ShowNoScannersFoundMessage();
                    return;
                }

                //Remove all scanners that have an unplayable Bluetooth State
                int index = 0;
                // The index advances only when nothing is removed, because RemoveAt shifts the
                // next scanner into the current slot. Example: Bluetooth states [0, 2, 1, 3] leave
                // [0, 1].
                while (index < AllConnectedScanners.Count)
                {
                    // Scanners with a Bluetooth state above 1 are removed from the list before any
                    // choice is made.
                    if (AllConnectedScanners[index].BluetoothState > 1)
                    {
                        AllConnectedScanners.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }

                if (OpenLocalPortResult == RSMStatus.Ok && AllConnectedScanners != null)
                {
                    if (AllConnectedScanners.Count > 0)
                    {
                        // A single scanner opens directly when the manager finds a supported
                        // plugin that is available.
                        if (AllConnectedScanners.Count == 1)//only one scanner connected launch the scanner
                        {
                            // The manager picks the plugin that supports this scanner; a null or
                            // unavailable result leads to the fallback checks below.
                            ScannerPlugIn supportedPlugInVersion = appmgr.GetSupportedPlugin(AllConnectedScanners[0]);
                            if (supportedPlugInVersion != null && supportedPlugInVersion.IsAvailable)
                            {
                                GetRSMScanner(AllConnectedScanners[0]);
                            }
                            else
                            {
                                // Without a supported plugin, the scanner's latest plugin can
                                // still be used if the user accepts the compatibility warning.
                                if (AllConnectedScanners[0].LatestPlugIn.IsAvailable)
                                {
                                    if (ShowCompatiblePluginAvailable(AllConnectedScanners[0]) == GlobalEnumerations.MessageActionType.ActionYes)
                                    {
                                        GetRSMScanner(AllConnectedScanners[0]);
                                        return;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    ShowNoPlugInAvailable(AllConnectedScanners[0]);
                                }
                            }                            
                           
                        }
                        else//more than one scanner connected verify if the connected scanners are parents also
                        {

                            #region Verify to see if its all Parent or all with the same parent
                            //numOfScanner with scanner.parentScannerID <= 0 is PARENT
                            int numOfParents = 0;
                            // A ParentScannerID of 0 or less marks a parent scanner.
                            for (int i = 0; i < AllConnectedScanners.Count; i++)
                            {
                                if (AllConnectedScanners[i].ParentScannerID <= 0)
                                {
                                    numOfParents += 1;
                                }
                            }
                            //if all of them are parents no need to prompt the user by showing ConfigurableConnectedScanners
                            if (numOfParents > 1)
                            {
                                // With more than one parent connected, the discovered-scanner tab
                                // lists them all instead of the chooser popup.
                                ViewUSBScanners("", GlobalEnumerations.FindScannerMode.ShowAll);
                            }
                            else
                            {
                                #endregion
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                // With at most one parent, the chooser popup lets the user pick
                                // the scanner to configure.
                                ConfigPopupDialog ConfigureConnectedScannersDialog = new ConfigPopupDialog();                        
                                ConfigureConnectedScannersDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;                        
                                ConfigureConnectedScannersDialog.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.FindUSBScannerConfigurationMode, AllConnectedScanners);
                                ConfigureConnectedScannersDialog.ShowDialog();
                                if (ConfigureConnectedScannersDialog.ReturnDataObject != null)
                                {
                                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    // A non-null ReturnDataObject from this popup is an
                                    // RSMScanner.
                                    RSMScanner rsmscanner = (RSMScanner)ConfigureConnectedScannersDialog.ReturnDataObject;                                

                                    ScannerPlugIn supportedPlugInVersion = appmgr.GetSupportedPlugin(rsmscanner);
                                    if (supportedPlugInVersion != null && supportedPlugInVersion.IsAvailable)
                                    {
                                        GetRSMScanner(rsmscanner);
                                        return;
                                    }
                                    else
                                    {
                                        // A plugin reporting NoPairedScanner gets its own message
                                        // instead of the compatibility question.
                                        if (supportedPlugInVersion != null && supportedPlugInVersion.Status == GlobalEnumerations.ScannerPluginStatuses.NoPairedScanner)
                                        {
                                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                            ShowFirmwareDownloadNoPairedScannerError();
                                            return;
                                        }
                                        // Otherwise the latest plugin is offered when available,
                                        // or the no-plugin message is shown.
                                        if (rsmscanner.LatestPlugIn.IsAvailable)
                                        {
                                            if (ShowCompatiblePluginAvailable(rsmscanner) == GlobalEnumerations.MessageActionType.ActionYes)
                                            {
                                                GetRSMScanner(rsmscanner);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                            ShowNoPlugInAvailable(rsmscanner);
                                        }
                                    }                                 
                                }
                            }                            
                        }
                    }
                    else
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        ShowNoScannersFoundMessage();
                    }
                }
                else
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ShowNoScannersFoundMessage();                   
                }
            }
            else
            {
                // With the discovered-scanner tab already open, it is selected and the DSL about
                // dialog shown, because ShowAll mode is used.
                ViewUSBScanners("", GlobalEnumerations.FindScannerMode.ShowAll);
            }
        }
        /// <summary>
        /// Shows the plugin compatibility warning, worded by comparing the scanner's firmware with
        /// the latest plugin's, and returns Yes only for a Yes answer; any other answer comes back
        /// as No.
        /// </summary>
        private GlobalEnumerations.MessageActionType ShowCompatiblePluginAvailable(RSMScanner scanner)
        {
            MessageDialog CompatiblePluginDialog = new MessageDialog();
            CompatiblePluginDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ReadPluginCompatibilityError,
                ApplicationManager.GetManager().CompareFirmware(scanner.Firmware, scanner.LatestPlugIn.Firmware));
            CompatiblePluginDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            CompatiblePluginDialog.ShowDialog();
            // Every non-Yes result, including closing the dialog, is reported as ActionNo.
            if (CompatiblePluginDialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
            {
                CompatiblePluginDialog = null;
                return GlobalEnumerations.MessageActionType.ActionYes;
            }
            else
            {
                CompatiblePluginDialog = null;
                return GlobalEnumerations.MessageActionType.ActionNo;
            }
        }
        /// <summary>
        /// Asks for RS232 parameters in a popup and builds a configuration tab from the scanner it
        /// returns.
        /// </summary>
        private void GetParametersSPCI()
        {
            ConfigPopupDialog GetParametersSPCIDialog = new ConfigPopupDialog();
            GetParametersSPCIDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            GetParametersSPCIDialog.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.SetParametersSPCIMode, null);
            GetParametersSPCIDialog.ShowDialog();
            // The result must be a runtime type whose name ends in "SPCIScanner"; anything else,
            // including null, builds nothing.
            if (GetParametersSPCIDialog.ReturnDataObject != null &&
                GetParametersSPCIDialog.ReturnDataObject.GetType().ToString().EndsWith("SPCIScanner"))
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // The builder runs directly rather than through the Dispatcher, and TabCount is
                // not checked or raised here.
                BuildNewConfigTab(GetParametersSPCIDialog.ReturnDataObject as SPCIScanner);
            }
            GetParametersSPCIDialog = null;
        }
        /// <summary>
        /// Sends a configuration file to a scanner through the load-configuration popup. This is
        /// refused while the discovered-scanner tab is open.
        /// </summary>
        public void LoadConfiguration()
        {
            // The DSL tab and this flow cannot run together, so the user is told and nothing is
            // opened.
            if (ApplicationManager.GetManager().IsDSLTabOpen)
            {
                MessageDialog continuedialog = new MessageDialog();
                continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.DSLMultipleInstanceNotSupported, null);
                continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                continuedialog.ShowDialog();
                return;
            }
            // Null means the file dialog was cancelled.
            string ConfigurationFile = OpenConfigFileToProgram();
            if (ConfigurationFile != null)
            {
                LoadDOM(ConfigurationFile, true);
            }
        }
        /// <summary>
        /// Shows the load-configuration popup for a checked DOM. A string result of "DSL" asks for
        /// the discovered-scanner tab in firmware mode.
        /// </summary>
        private void ShowLoadConfiguration(String FileName, NGSolutionGlobals.Scanner DOMObject)
        {
            if (DOMObject != null)
            {
                // The flow object carries the context, mode, file path and DOM into the popup.
                FindScannerFlow findflow = new FindScannerFlow();
                DialogShowingConfigLoad = new ConfigPopupDialog();
                findflow.Context = GlobalEnumerations.ScannerContext.DeviceConfigurator;
                findflow.Mode = GlobalEnumerations.FindScannerMode.ShowAll;
                findflow.ConfigurationFile = FileName;
                findflow.ScannerObject = DOMObject;
                DialogShowingConfigLoad.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.ShowLoadConfiguration, findflow);
                DialogShowingConfigLoad.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                DialogShowingConfigLoad.ShowDialog();
                // The type-name test accepts only System.String before comparing the value with
                // "DSL".
                if (DialogShowingConfigLoad.ReturnDataObject != null &&
                    DialogShowingConfigLoad.ReturnDataObject.GetType().ToString().ToUpper().EndsWith("STRING")
                    && (DialogShowingConfigLoad.ReturnDataObject as String).Equals("DSL"))
                {
                    ViewUSBScanners("", GlobalEnumerations.FindScannerMode.UpdateFirmwareMode);
                }
                // Clearing the field tells CloseApplication that no load popup is open anymore.
                DialogShowingConfigLoad = null;
                findflow = null;
            }
        }
        /// <summary>
        /// Opens a configuration in the report popup, which LoadDOM selects when isDefaultMode is
        /// false.
        /// </summary>
        public void PrintBarcodes()
        {
            string ConfigurationFile = OpenConfigFileToProgram();
            if (ConfigurationFile != null)
            {
                LoadDOM(ConfigurationFile, false);
            }
        }
        /// <summary>
        /// Shows a single-choice configuration file dialog and returns the first path, or null when
        /// nothing was chosen.
        /// </summary>
        private string OpenConfigFileToProgram()
        {
            String[] filenamearray = null;

            filenamearray = NGCommonDialogs.OpenConfiguration(
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/filter"),
                false);
            
            // Both a null array and an empty array count as no selection.
            return (filenamearray != null && filenamearray.Length > 0) ? filenamearray[0] : null;
        }

        /// <summary>
        /// The defaultMode flag just means that it calls in the proper workflow path that we want to use when loading.
        /// </summary>
        /// <param name="strConfigLocation"></param>
        /// <param name="isDefaultMode"></param>
        public void LoadDOM(string strConfigLocation, bool isDefaultMode)
        {
            // Reads the file through the manager, rejects error states with a dialog, then shows
            // either the load-configuration flow or the report popup. A null from the manager
            // throws ApplicationException.
            Scanner ucConfigurationScanner = ApplicationManager.GetManager().GetScanner(strConfigLocation);
            if (ucConfigurationScanner != null)
            {
                // Each rejected state shows its own dialog and returns without opening a popup.
                if (ucConfigurationScanner.State == GlobalEnumerations.ScannerObjectStates.ScannerExceptionError)
                {
                    ShowInvalidConfigurationError(strConfigLocation);
                    return;
                }
                else if (ucConfigurationScanner.State == GlobalEnumerations.ScannerObjectStates.PluginNotFoundError)
                {
                    ShowConfigurationPluginNotFoundError(strConfigLocation);
                    return;
                }
                    //Staging Flash Drive changes
                else if (ucConfigurationScanner.State == GlobalEnumerations.ScannerObjectStates.FileAccessError || ucConfigurationScanner.State == GlobalEnumerations.ScannerObjectStates.ScannerErrorLoading)
                {
                    ShowConfigurationReadError();
                    return;
                }
                // isDefaultMode true runs the load-to-scanner flow; false shows the configuration
                // report.
                if (isDefaultMode)
                {
                    ShowLoadConfiguration(strConfigLocation, ucConfigurationScanner);
                }
                else
                {
                    // The report popup receives the already loaded DOM rather than the file path.
                    ConfigPopupDialog ConfigurationReportDialog = new ConfigPopupDialog();
                    ConfigurationReportDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    ConfigurationReportDialog.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.ConfigurationReport, ucConfigurationScanner);
                    ConfigurationReportDialog.ShowDialog();
                    ConfigurationReportDialog = null;
                }
            }
            else
            {
                // The exception propagates to the caller; LoadConfiguration and PrintBarcodes do
                // not catch it.
                throw new ApplicationException("Critical Error");
            }
        }

        /// <summary>
        /// Imports ADF rules from a file and reports the result in a dialog.
        /// </summary>
        private void ImportRules(string FileName)
        {
            Dictionary<int, ADFRule> TempRules = new Dictionary<int, ADFRule>();
            // The rules are read into TempRules through the out parameter; this method only uses
            // the return code.
            GlobalEnumerations.IOReturnCodes RetCode = NGApplicationManager.ApplicationManager.GetManager().ImportADFRule(FileName, false,out TempRules);
            
            // Only RETURN_INVALID_DATA is shown as an invalid-rule error; any other code shows the
            // import-successful dialog.
            if (RetCode == GlobalEnumerations.IOReturnCodes.RETURN_INVALID_DATA)
            {
                //Show Invalid Rule Error
                MessageDialog RuleSourceImportErrorDialog = new MessageDialog();
                RuleSourceImportErrorDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.InvalidRuleError, FileName);
                RuleSourceImportErrorDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                RuleSourceImportErrorDialog.ShowDialog();
            }
            else
            {
                MessageDialog RuleSourceImportErrorDialog = new MessageDialog();
                RuleSourceImportErrorDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.RuleImportSuccessful, FileName);
                RuleSourceImportErrorDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                RuleSourceImportErrorDialog.ShowDialog();
            }
        }
    

        /// <summary>
        /// Re-raises the GetParametersSPCI action as a routed event, so it arrives at
        /// OnGlobalActionSelected and runs GetParametersSPCI.
        /// </summary>
        private void ViewRS232Scanner()
        {
            RaiseNGActionRoutedEvent(NGSolutionGlobals.GlobalEnumerations.GlobalActions.GetParametersSPCI,null);
        }

        /// <summary>
        /// Builds and raises a global-action routed event from this control, with Data as the
        /// DataObject payload.
        /// </summary>
        private void RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions GlobalAction, object Data)
        {
            NGGlobalActionsRoutedEventArgs newEventArgs = new NGGlobalActionsRoutedEventArgs();
            newEventArgs.ConfigMenuAction = GlobalAction;
            newEventArgs.DataObject = Data;
            // Uses the same routed event that GenerateEventHandlers subscribes to, so this control
            // handles what it raises.
            newEventArgs.RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent;
            this.RaiseEvent(newEventArgs);
        }

        private void ModifyRuleLibrary()
        {
            MessageBox.Show("ModifyLIb");
        }

        /// <summary>
        /// Firmware update entry point. It checks that the discovered-scanner tab is closed, lists
        /// connected scanners, filters Bluetooth states above 1, then updates a single scanner
        /// directly or goes through a chooser or the discovered-scanner tab for several.
        /// </summary>
        private void FindUSBScanners()
        {
            // With the discovered-scanner tab open, it is selected in firmware mode instead.
            if (!ApplicationManager.GetManager().IsDSLTabOpen)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                List<RSMScanner> AllConnectedScanners;
                ApplicationManager appmgr = ApplicationManager.GetManager();
                RSMStatus OpenLocalPortResult = appmgr.RSMControl.GetLocalScanners(out AllConnectedScanners);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // A non-Ok status or a null list shows the no-scanners message.
                if (OpenLocalPortResult == RSMStatus.Ok && AllConnectedScanners != null)
                {
                    //Remove all scanners that have an unplayable Bluetooth State
                    int index = 0;
                    while (index < AllConnectedScanners.Count)
                    {
                        if (AllConnectedScanners[index].BluetoothState > 1)
                        {
                            AllConnectedScanners.RemoveAt(index);
                        }
                        else
                        {
                            index++;
                        }
                    }

                    if (OpenLocalPortResult == RSMStatus.Ok && AllConnectedScanners != null)
                    {
                        if (AllConnectedScanners.Count <= 0)
                        {
                            ShowNoScannersFoundMessage();                       
                        }
                        else if (AllConnectedScanners.Count == 1)
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                            // The wait cursor covers the plugin lookup, which asks the application
                            // manager.
                            ScannerPlugIn supportedPlugInVersion = appmgr.GetSupportedPlugin(AllConnectedScanners[0]);
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            if (supportedPlugInVersion != null && supportedPlugInVersion.IsAvailable)
                            {
                                // A ScannerEx wrapping model, serial number and firmware is built
                                // only to ask whether the data view or statistics view has already
                                // selected this scanner.
                                ScannerEx scannerexmain = new ScannerEx(AllConnectedScanners[0].Model,
                                                                    "", "", AllConnectedScanners[0].SerialNumber,
                                                                    "", AllConnectedScanners[0].Firmware, false);
                                scannerexmain.Scanner = AllConnectedScanners[0];

                                //Check if the scanner is already selected..
                                if (ApplicationManager.GetManager().IsSelectedInDataView(scannerexmain) ||
                                    ApplicationManager.GetManager().IsSelectedInStatsView(scannerexmain))
                                {
                                    // A scanner already selected elsewhere is not updated; the
                                    // user is told and the flow ends.
                                    MessageDialog continuedialog = new MessageDialog();
                                    continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ScannerAlreadySelected, scannerexmain);
                                    continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                    continuedialog.ShowDialog();
                                    continuedialog = null;
                                    scannerexmain = null;
                                    return;
                                }
                                if (AllConnectedScanners[0].LatestPlugIn.IsAvailable)
                                {
                                    #region Added for DR Layer FW changes
                                    // A Bluetooth state of exactly 1 needs the manager's
                                    // download-readiness check before the firmware dialog opens.
                                    if (AllConnectedScanners[0].BluetoothState == 1)
                                    {
                                        List<RSMScanner> connectedScanners = new List<RSMScanner>();
                                        connectedScanners.Add(AllConnectedScanners[0]);
                                        // If the scanner is not ready, the update is skipped with
                                        // a message.
                                        if (!ApplicationManager.GetManager().IsBluetoothScannersFirmwareDownloadReady(connectedScanners))
                                        {
                                            MessageDialog MD = new MessageDialog();
                                            MD.SetMessageDialogType(GlobalEnumerations.MessageDialogType.UpdatingFirmwareBluetothSkipped, null);
                                            MD.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                            MD.ShowDialog();
                                            return;
                                        }
                                    }
                                    #endregion
                                    // UpdateFirmware checks the plugin's download capability
                                    // before showing the firmware popup.
                                    UpdateFirmware(AllConnectedScanners[0], supportedPlugInVersion);                                    
                                }
                                else
                                {
                                    ShowFirmwareDownloadNotSupportedError();
                                }
                            }
                            else if (supportedPlugInVersion != null && supportedPlugInVersion.Status == GlobalEnumerations.ScannerPluginStatuses.NoPairedScanner)
                            {
                                ShowFirmwareDownloadNoPairedScannerError();
                            }
                            else
                            {
                                ShowNoPlugInAvailable(AllConnectedScanners[0]);
                            }
                        }
                        else
                        {
                            #region Verify to see if its all Parent or all with the same parent
                            //numOfScanner with scanner.parentScannerID <= 0 is PARENT
                            int numOfParents = 0;
                            // Counts parent scanners, those with ParentScannerID of 0 or less, to
                            // decide between the discovered-scanner tab and the chooser.
                            for (int i = 0; i < AllConnectedScanners.Count; i++)
                            {
                                if (AllConnectedScanners[i].ParentScannerID <= 0)
                                {
                                    numOfParents += 1;
                                }
                            }
                            //if all of them are parents no need to prompt the user by showing ConfigurableConnectedScanners
                            if (numOfParents > 1)
                            {
                                // Several parents go straight to the discovered-scanner tab in
                                // firmware mode.
                                ViewUSBScanners("", GlobalEnumerations.FindScannerMode.UpdateFirmwareMode);
                                return;
                            }
                            #endregion
                            
                            // Before the chooser opens, each parent scanner is checked against the
                            // data and statistics view selections; the first one found selected
                            // ends the flow.
                            foreach (RSMScanner rsmscanner in AllConnectedScanners)
                            {
                                if (rsmscanner.ParentScannerID <= 0)
                                {
                                    ScannerEx scannerexmain = new ScannerEx(rsmscanner.Model,
                                                                    "", "", rsmscanner.SerialNumber,
                                                                    "", rsmscanner.Firmware, false);
                                    scannerexmain.Scanner = rsmscanner;

                                    //Check if the scanner is already selected..
                                    if (ApplicationManager.GetManager().IsSelectedInDataView(scannerexmain) ||
                                        ApplicationManager.GetManager().IsSelectedInStatsView(scannerexmain))
                                    {
                                        MessageDialog continuedialog = new MessageDialog();
                                        continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.ScannerAlreadySelected, scannerexmain);
                                        continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                        continuedialog.ShowDialog();
                                        continuedialog = null;
                                        scannerexmain = null;
                                        return;
                                    }
                                }

                            }
                            // The chooser returns the picked RSMScanner, or null when cancelled.
                            ConfigPopupDialog FindUsbScannersDialog = new ConfigPopupDialog();
                            FindUsbScannersDialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                            // FindConnectedScannerModeSelect is the chooser mode used for firmware
                            // updates.
                            FindUsbScannersDialog.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.FindConnectedScannerModeSelect, AllConnectedScanners);
                            FindUsbScannersDialog.ShowDialog();
                            if (FindUsbScannersDialog.ReturnDataObject != null)
                            {
                                RSMScanner rsmscanner = (RSMScanner)FindUsbScannersDialog.ReturnDataObject;
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                ScannerPlugIn supportedPlugInVersion = appmgr.GetSupportedPlugin(rsmscanner);
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                if (supportedPlugInVersion != null && supportedPlugInVersion.IsAvailable)
                                {
                                    if (rsmscanner.LatestPlugIn.IsAvailable)
                                    {
                                        #region Added for DR Layer FW changes
                                        // The same Bluetooth readiness check as the single-scanner
                                        // path.
                                        if (rsmscanner.BluetoothState == 1)
                                        {
                                            List<RSMScanner> connectedScanners = new List<RSMScanner>();
                                            connectedScanners.Add(rsmscanner);
                                            if (!ApplicationManager.GetManager().IsBluetoothScannersFirmwareDownloadReady(connectedScanners))
                                            {
                                                MessageDialog MD = new MessageDialog();
                                                MD.SetMessageDialogType(GlobalEnumerations.MessageDialogType.UpdatingFirmwareBluetothSkipped, null);
                                                MD.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                                                MD.ShowDialog();
                                                return;
                                            }
                                        }
                                        #endregion
                                        UpdateFirmware(rsmscanner, supportedPlugInVersion);
                                    }
                                    else
                                    {
                                        ShowFirmwareDownloadNotSupportedError();
                                    }
                                }
                                else if (supportedPlugInVersion != null && supportedPlugInVersion.Status == GlobalEnumerations.ScannerPluginStatuses.NoPairedScanner)
                                {
                                    ShowFirmwareDownloadNoPairedScannerError();
                                }
                                else
                                {
                                    ShowNoPlugInAvailable(rsmscanner);
                                }
                            }
                        }
                    }
                    else
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        ShowNoScannersFoundMessage();
                    }                   
                }
                else
                {
                    ShowNoScannersFoundMessage();
                }
            }
            else
            {
                ViewUSBScanners("", GlobalEnumerations.FindScannerMode.UpdateFirmwareMode);
            }
        }

        /// <summary>
        /// Tells the user that no plugin is available for the given scanner.
        /// </summary>
        private void ShowNoPlugInAvailable(RSMScanner scanner)
        {
            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.NoPlugInAvailable, scanner);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            continuedialog = null;
        }
        /// <summary>
        /// Shows the no-scanners dialog with troubleshooting choices: print an OPOS barcode, open
        /// help, or retry. Yes calls FindUSBScanners again, even when the message came from
        /// ModifyConnectedScanners.
        /// </summary>
        private void ShowNoScannersFoundMessage()
        {
            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.TroubleshootNoScannersFound, null);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            // Each choice maps to one action; any other answer just closes the dialog.
            if (continuedialog.ActionType == GlobalEnumerations.MessageActionType.ActionPrintOPOS)
            {
                PrintUSBOPOSBarcode();
            }
            else if (continuedialog.ActionType == GlobalEnumerations.MessageActionType.ActionScannerTroubleshootHelp)
            {
                NGHelpProvider.ShowMainHelpAbout();
            }
            else if (continuedialog.ActionType == GlobalEnumerations.MessageActionType.ActionYes)
            {
                // The retry re-enters the firmware flow, which can show this dialog again.
                FindUSBScanners();
            }
            continuedialog = null;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

        }
        /// <summary>
        /// Shows the USB OPOS barcode popup through the report display call.
        /// </summary>
        private void PrintUSBOPOSBarcode()
        {
            ConfigPopupDialog OPOSBarcodePopup = new ConfigPopupDialog();
            OPOSBarcodePopup.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            OPOSBarcodePopup.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.PrintUSBOPOSBarcode, null);
            OPOSBarcodePopup.ShowDialog();
            OPOSBarcodePopup = null;
        }
        /// <summary>
        /// Opens the single-scanner firmware popup when the plugin allows firmware download. A
        /// string result of "DSL" then switches to the discovered-scanner tab in firmware mode.
        /// </summary>
        public void UpdateFirmware(RSMScanner scanner, ScannerPlugIn plugin)
        {
            // Plugins without a download-capable version get the mismatch message instead.
            if (SupportsFirmwareDownload(plugin))
            {
                DialogShowingFirmware = new ConfigPopupDialog();
                DialogShowingFirmware.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.DownloadSingleFirmware, scanner, plugin);
                // The Tag labels this popup instance.
                DialogShowingFirmware.Tag = "SINGLE SCANNER FIRMWARE DIALOG";
                DialogShowingFirmware.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                DialogShowingFirmware.ShowDialog();
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // The type-name test accepts only System.String before comparing the value with
                // "DSL".
                if (DialogShowingFirmware.ReturnDataObject != null &&
                   DialogShowingFirmware.ReturnDataObject.GetType().ToString().ToUpper().EndsWith("STRING")
                   && (DialogShowingFirmware.ReturnDataObject as String).Equals("DSL"))
                {
                    ViewUSBScanners("", GlobalEnumerations.FindScannerMode.UpdateFirmwareMode);
                }
                // Clearing the field after the popup closes tells CloseApplication there is
                // nothing left to close.
                DialogShowingFirmware = null;
            }
            else
            {
                ShowFirmwareDownloadNotSupportedError();
            }
        }

        /// <summary>
        /// Shown when the plugin reports NoPairedScanner.
        /// </summary>
        private void ShowFirmwareDownloadNoPairedScannerError()
        {
            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(
                GlobalEnumerations.MessageDialogType.SingleFirmwareDownloadNoParentScanner,
                null);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            continuedialog = null;
        }
        /// <summary>
        /// Shown when firmware download is not supported for the scanner or plugin.
        /// </summary>
        private void ShowFirmwareDownloadNotSupportedError()
        {
            MessageDialog continuedialog = new MessageDialog();
            continuedialog.SetMessageDialogType(
                GlobalEnumerations.MessageDialogType.DSLVersionFirmwareFileMismatch,
                null);
            continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            continuedialog.ShowDialog();
            continuedialog = null;
        }

        /// <summary>
        /// Returns true if any version in the plugin's list allows applying firmware, meaning
        /// APPLY_ONLY or BOTH. An empty list returns false.
        /// </summary>
        private bool SupportsFirmwareDownload(ScannerPlugIn plugin)
        {
            // The first matching version ends the search.
            foreach (ScannerPlugInVersion recentVersion in plugin.ScannerPlugInVersionList.Values)
            {
                if (recentVersion.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.APPLY_ONLY ||
                    recentVersion.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.BOTH)
                {
                    return true;
                }
            }
            return false;
        }

        public void ImportPlugin()
        {
            MessageBox.Show("Import plugin");
        }

        public void HelpStartTab()
        {
            NGHelpProvider.ShowCurrentScreenHelp();
        }

        /// <summary>
        /// Asks the application to close by raising CloseApplicationCalled; whether the tabs allow
        /// it is decided when CloseApplication runs.
        /// </summary>
        public void QuitApplication()
        {
            CloseApplicationCalled();
        }

        private void DialogShowing_ScannerTroubleshoot()
        {
            MessageBox.Show("Troubleshooter Handler (CLEAN)");
        }

        /// <summary>
        /// Creates menu entry 0 with the start tab's caption, so menu indices match tab indices.
        /// </summary>
        private void AddStartToMenu()
        {
            CreateSelectionMenu(txtStart.Text);
        }

        //Discovered Scanner list
        private void ViewUSBScanners(string filename, GlobalEnumerations.FindScannerMode Mode)
        {
            // Keeps a single discovered-scanner tab, matched by the "Discovered Scanners"
            // DisplayValue. An existing tab is selected, and the about dialog is shown in ShowAll
            // mode.
            for (int i = 1; i < ucNGCustomTabControl.Items.Count; i++)
            {
                if (ucNGCustomTabControl.Items[i].GetType().Name == "NGCustomCloseTabPage"
                && (ucNGCustomTabControl.Items[i] as NGCustomCloseTabPage).DisplayValue == "Discovered Scanners")
                {
                    ucNGCustomTabControl.SelectedIndex = i;
                    // The about dialog appears only in ShowAll mode, both for an existing tab and
                    // for a new one.
                    if (Mode == GlobalEnumerations.FindScannerMode.ShowAll)
                    {
                        MessageDialog continuedialog = new MessageDialog();
                        continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.DSLAboutDialog, null);
                        continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                        continuedialog.ShowDialog();
                        continuedialog = null;
                    }
                    return;
                }
            }

            // A new discovered-scanner tab counts toward the cap like any other tab.
            if (TabCount < 20)
            {
                TabCount++;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                Guid NewGUID = Guid.NewGuid();//add guid to the tab item
                NGCustomCloseTabPage newTab = new NGCustomCloseTabPage("Discovered Scanners");
                newTab.TabGUID = NewGUID;
                newTab.Template = (ControlTemplate)this.FindResource("TopRoundTab");//Applies the correct custom set up for each tab
                DiscoveredScannerList ScannerList = new DiscoveredScannerList();
                ScannerList.TabGUID = NewGUID;
                // The screen works in the device-configurator context, with the mode passed in by
                // the caller.
                ScannerList.SetScannerContext(NGSolutionGlobals.GlobalEnumerations.ScannerContext.DeviceConfigurator);
                ScannerList.SetScannerAction(Mode);
                // A non-empty filename preselects that file in the list.
                if (filename != "")
                {
                    ScannerList.FileName = filename;
                    ScannerList.IsFileSelected = true;
                }

                newTab.Content = BuildDefaultGrid();
                (newTab.Content as Grid).Children.Add(ScannerList);

                ucNGCustomTabControl.Items.Add(newTab);
                NGHelpProvider.AddTabScreen(ucNGCustomTabControl.Items.Count - 1, HelpScreenState.DiscoveredScannerList);
                // The flag makes ModifyConnectedScanners, FindUSBScanners and LoadConfiguration
                // route to this tab until it is closed.
                NGApplicationManager.ApplicationManager.GetManager().IsDSLTabOpen = true;

                //Recalculate the screen
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                    new OnLoadTabDelegate(AdjustTab), newTab);
                ucNGCustomTabControl.SelectedIndex = ucNGCustomTabControl.Items.Count - 1;
                CreateSelectionMenu("Discovered Scanners");
                // The about dialog follows the build, after the tab is selected.
                if (Mode == GlobalEnumerations.FindScannerMode.ShowAll)
                {
                    MessageDialog continuedialog = new MessageDialog();
                    continuedialog.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.DSLAboutDialog, null);
                    continuedialog.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    continuedialog.ShowDialog();
                    continuedialog = null;
                }
            }
            else
            {
                ShowMaxTabError();
            }
        }

        private void NewConfigTab_UpdateConfigName(string GUID, string name)
        {
            for (int i = 0; i < ucNGCustomTabControl.Items.Count; i++)
            {
                try
                {
                    if ((((ucNGCustomTabControl.Items[i] as NGCustomCloseTabPage)
                        .Content as Grid).Children[0] as TabConfig).TabGUID.ToString() == GUID)
                    {
                        i++;
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Global Config Menu Utilities
        /// <summary>
        /// TabCount begins at 1 to count the Start tab, and every open path refuses a new tab once
        /// it reaches 20. It is incremented before the tab is built, and a build that rejects its
        /// file lowers it again.
        /// </summary>
        public int TabCount
        {
            get { return _TotalTabCount; }
            set { _TotalTabCount = value; }
        }

        public void ucTabStart_DebugConsole()
        {
            MessageBox.Show("Debug Console Handler (CLEAN)");
        }
        public void ucTabStart_Update123Scan()
        {
            MessageBox.Show("Update 123Scan Handler (CLEAN)");            
        }
        public void ucTabStart_UserPreferences()
        {
            MessageBox.Show("USer preferences Handler (CLEAN)");
        }

        #endregion

        #region Tab Menu Generator

        /// <summary>
        /// Prebuilds the grid that goes into a config tab
        /// </summary>
        /// <returns></returns>
        private Grid BuildDefaultGrid()
        {
            // NaN width and height mean automatic sizing, and stretch alignment fills the tab.
            // Each Build method adds exactly one screen, so the close logic can read it as
            // Children[0].
            return new Grid()
            {
                Width = Double.NaN,
                Height = Double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
        }

        /// <summary>
        /// Finds the Menu Close Button and sets up a binding for close button to visibility
        /// </summary>
        private void SetVisibilityBinderForMenu()
        {
            // Looks up named parts of the current control templates. FindName returns null when a
            // template lacks a part, and the later code tolerates that.
            _ScrollViewer = ucNGCustomTabControl.Template.FindName("ScrollPanel", ucNGCustomTabControl) as ScrollViewer;
            _ScrollStackPanel = ucNGCustomTabControl.Template.FindName("ItemsPanel", ucNGCustomTabControl) as StackPanel;

            //If this is null it was Map Mode
            if (_ScrollViewer != null)
            {
                // The arrow buttons are found only together with the scroll viewer;
                // MenuButton_IsVisibleChanged expects them to exist whenever the menu button does.
                MenuButton = _ScrollViewer.Template.FindName("btnMenu", _ScrollViewer) as Button;
                MoveLeft = _ScrollViewer.Template.FindName("rbtnLeft", _ScrollViewer) as System.Windows.Controls.Primitives.RepeatButton;
                MoveRight = _ScrollViewer.Template.FindName("rbtnRight", _ScrollViewer) as System.Windows.Controls.Primitives.RepeatButton;

                if (MenuButton != null)
                {
                    // The handler is removed first so that each call leaves exactly one.
                    MenuButton.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(MenuButton_IsVisibleChanged);
                    MenuButton.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MenuButton_IsVisibleChanged);
                }
            }
        }

        /// <summary>
        /// Appends a menu entry. It must be called once per tab added, in the same order, so that
        /// entry N selects tab N.
        /// </summary>
        private void CreateSelectionMenu(String caption)
        {
            ListViewItem tpl = new NGListViewItem(caption);
            tpl.Style = (Style)FindResource("TabMenuItemList");
            TabMenuItemListView.Items.Add(tpl);
        }
        /// <summary>
        /// The prefix is kept separately so renames through UpdateCaption keep it.
        /// </summary>
        private void CreateSelectionMenu(String caption, String prefix)
        {
            NGListViewItem tpl = new NGListViewItem(caption, prefix);
            tpl.Style = (Style)FindResource("TabMenuItemList");
            TabMenuItemListView.Items.Add(tpl);
        }

        /// <summary>
        /// Enables the scroll arrows only while the menu button is visible, and disables them when
        /// it hides.
        /// </summary>
        private void MenuButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //If this is null it was Map Mode
            if (MenuButton != null)
            {
                //If the menu is visible, enable arrows; disable it otherwise
                if (MenuButton.Visibility == System.Windows.Visibility.Visible)
                {
                    // MoveLeft and MoveRight are used without null checks, so they must have been
                    // found whenever MenuButton is non-null.
                    MoveLeft.IsEnabled = true;
                    MoveRight.IsEnabled = true;
                }
                else
                {
                    MoveLeft.IsEnabled = false;
                    MoveRight.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Collapses the expander as soon as the mouse leaves it.
        /// </summary>
        private void Expander_MouseLeave(object sender, MouseEventArgs e)
        {
            Expander expObj = sender as Expander;
            expObj.IsExpanded = false;
        }

        /// <summary>
        /// Selecting a menu entry selects the tab at the same index, closes the drop-down, and
        /// scrolls the tab into view.
        /// </summary>
        private void TabDropMenuExpander_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListView select = sender as ListView;
            TabDropMenuExpander.IsExpanded = false;
            if (select.SelectedIndex >= 0)
            {
                // Menu and tab indices are assumed equal, which every add and remove path
                // maintains.
                ucNGCustomTabControl.SelectedIndex = select.SelectedIndex;
                (ucNGCustomTabControl.Items[select.SelectedIndex] as TabItem).BringIntoView();

                //Fix the rendering of the Configuration tab - one of those Aha! moments.
                if (_ScrollStackPanel != null)
                {
                    _ScrollStackPanel.PageRight();
                    _ScrollStackPanel.PageRight();
                }
            }
            // The list's selection is cleared so it does not stay highlighted.
            select.SelectedIndex = -1;
        }
        #region Tab Item Menu Handler
        /// <summary>
        /// Restyles tab headers when the selection moves. The previous tab gets the disabled
        /// caption style and its first header child shown; the new tab gets the active style with
        /// its first header child hidden. The neighbours to the right of both have their first
        /// child updated as well.
        /// </summary>
        private void ucNGCustomTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The help provider's current tab follows the selection.
            int CurrentSelection = ucNGCustomTabControl.SelectedIndex;
            NGHelpProvider.CurrentTab = CurrentSelection;

            StackPanel HeaderPanel = null;
            StackPanel HeaderPanelNext = null;
            StackPanel HeaderPanelLastSelected = null;
            StackPanel HeaderPanelLastSelectedNext = null;
            // Nothing happens until there are at least two tabs, and a selection index past the
            // end is ignored.
            if (ucNGCustomTabControl.Items.Count >= 2 && CurrentSelection < ucNGCustomTabControl.Items.Count)
            {
                // Example: moving from tab 3 to tab 5 with 7 tabs styles tab 3 as deselected and
                // shows the first child of tab 4, then styles tab 5 as active and hides the first
                // child of tab 6. Index 0, the start tab, is never restyled.
                if (LastSelectedItem > 0 && CurrentSelection >= 0 && LastSelectedItem < ucNGCustomTabControl.Items.Count)
                {
                    HeaderPanelLastSelected = (ucNGCustomTabControl.Items[LastSelectedItem]
                                            as NGCustomCloseTabPage).Header as StackPanel;
                    if (HeaderPanelLastSelected != null)
                    {
                        HeaderPanelLastSelected.Children[0].Visibility = System.Windows.Visibility.Visible;
                        (HeaderPanelLastSelected.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyleDisabled");
                    }
                }
                // The tab right after the previous selection gets its first header child back.
                if (LastSelectedItem >= 0 && LastSelectedItem < ucNGCustomTabControl.Items.Count - 1)
                {
                    HeaderPanelLastSelectedNext = (ucNGCustomTabControl.Items[LastSelectedItem + 1]
                                        as NGCustomCloseTabPage).Header as StackPanel;
                    if (HeaderPanelLastSelectedNext != null)
                    {
                        HeaderPanelLastSelectedNext.Children[0].Visibility = System.Windows.Visibility.Visible;
                    }
                }
                // A selection of -1, with nothing selected, skips these steps and is stored as
                // LastSelectedItem.
                if (CurrentSelection > 0)
                {
                    HeaderPanel = (ucNGCustomTabControl.Items[CurrentSelection]
                                            as NGCustomCloseTabPage).Header as StackPanel;
                    if (HeaderPanel != null)
                    {
                        HeaderPanel.Children[0].Visibility = System.Windows.Visibility.Hidden;
                        (HeaderPanel.Children[1] as TextBlock).Style = (Style)FindResource("TabHeaderStyle");
                    }
                }
                // The last tab has no right-hand neighbour, so the upper bound is Count - 1.
                if (CurrentSelection >= 0 && CurrentSelection < ucNGCustomTabControl.Items.Count - 1)
                {
                    HeaderPanelNext = (ucNGCustomTabControl.Items[CurrentSelection + 1]
                                        as NGCustomCloseTabPage).Header as StackPanel;
                    if (HeaderPanelNext != null)
                    {
                        HeaderPanelNext.Children[0].Visibility = System.Windows.Visibility.Hidden;
                    }
                }                
            }
            //Store the tab that was just selected
            LastSelectedItem = CurrentSelection;
        }

        //Staging Flash Drive changes
        public void CreateNewStagingFlashDrivePackage()
        {
            // Queues an untitled staging package build with BeginInvoke, reusing the one-string
            // SMS delegate type.
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // A null name selects the untitled branch of BuildNewStagingFlashDrivePackageTab.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new OnNewSMSPackageDelegate(BuildNewStagingFlashDrivePackageTab), null);
            }
            else
            {
                ShowMaxTabError();
            }
        }
        /// <summary>
        /// Starts the staging import by asking for a flash drive or folder.
        /// </summary>
        public void ImportStagingFlashDrivePackage()
        {
            OpenFolderforStagingFiles();                
        }
        /// <summary>
        /// Picks a folder on external media, reads the staging scanner tree from it, and lists the
        /// scanners in a popup. Choosing one opens a configuration tab; the popup's back action
        /// picks a folder again.
        /// </summary>
        private void OpenFolderforStagingFiles()
        {
            string ImportFolder = null;
            if (DialogShowingForStagingImport.IsActive)
            {
                DialogShowingForStagingImport.Close();
            }
            // With exactly one USB disk the picker starts on it; otherwise it opens without a
            // start location. A null drive list leaves ImportFolder null and ends the import.
            string[] usbdrives = NGCommonDialogs.getLogicalUsbDisks();
            if (usbdrives != null)
            {
                if (usbdrives.Length == 1)
                {
                    ImportFolder = NGCommonDialogs.ImportConfig(GlobalEnumerations.StagingStorageType.ExtMedia, usbdrives[0], true
                        , "Select the staging flash drive or the folder containing staging config files to import", NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window);
                }
                else
                {
                    ImportFolder = NGCommonDialogs.ImportConfig(GlobalEnumerations.StagingStorageType.ExtMedia, null, true
                        , "Select a folder containing staging config files to import", NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window);
                }
            }
            if (ImportFolder != null)
            {
                // The tree maps each scanner to a list of scanners under it; an empty tree leads
                // to the no-files message.
                Dictionary<NGSolutionGlobals.RSMScanner, List<NGSolutionGlobals.RSMScanner>> AllSFDScanners = ApplicationManager.GetManager().GetSFDScannerTreeFromPath(ImportFolder);
                if (AllSFDScanners.Count != 0)
                {
                    DialogShowingForStagingImport = new ConfigPopupDialog();
                    DialogShowingForStagingImport.SetDialogDisplayType(GlobalEnumerations.LoadDialogType.DisplayScannersInFolder, ImportFolder);

                    DialogShowingForStagingImport.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    // The selected scanner path is opened as a configuration tab; Back re-runs
                    // this method.
                    DialogShowingForStagingImport.OpenSelectedFlashDr += new NGDialogs.ConfigPopupDialog.OpenSelectedFlashDrDelegate(DialogShowingForStagingImport_OpenSelectedFlashDr);
                    DialogShowingForStagingImport.BackSelectedFlashDr += new NGDialogs.ConfigPopupDialog.BackSelectedFlashDrDelegate(DialogShowingForStagingImport_BackSelectedFlashDr);
                    DialogShowingForStagingImport.ShowDialog();
                }
                else
                {
                    MessageDialog continuedialog1 = new MessageDialog();
                    continuedialog1.SetMessageDialogType(NGSolutionGlobals.GlobalEnumerations.MessageDialogType.NoStgFilesInFlashDrv, null);
                    continuedialog1.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
                    continuedialog1.ShowDialog();
                    // Only the backup-folder answer re-runs the folder choice; any other answer
                    // ends the import.
                    if (continuedialog1.ActionType == NGSolutionGlobals.GlobalEnumerations.MessageActionType.ActionStagingFativeBackupFolder)
                    {
                        //redisplay the file selection dialog
                        OpenFolderforStagingFiles();
                    }
                    continuedialog1 = null;
                }
            }
        }

        /// <summary>
        /// Opens the selected scanner path as a configuration tab, subject to the tab cap.
        /// </summary>
        private void DialogShowingForStagingImport_OpenSelectedFlashDr(string SelectedScannerPath)
        {
            if (TabCount < 20)//verify we are not exceeding the number of tabs that can be opened
            {
                TabCount++;
                // Invoke finishes the build first; AdjustTab then closes the staging popup that
                // raised this event.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnFileOpenDelegate(BuildNewConfigTab), SelectedScannerPath);
                SetVisibilityBinderForMenu();               
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnShowMaxTabError(ShowMaxTabError));
            }
        }
        /// <summary>
        /// Returns to the folder choice when the user goes back from the scanner list.
        /// </summary>
        private void DialogShowingForStagingImport_BackSelectedFlashDr()
        {
            OpenFolderforStagingFiles();
        }


        /// <summary>
        /// Drop-down menu entry that shows a caption in a TextBlock, with an optional prefix joined
        /// directly to it. Example: prefix "SMS:" and caption "Untitled1" show "SMS:Untitled1".
        /// </summary>
        private class NGListViewItem : ListViewItem
        {
            /// <summary>
            /// The caption TextBlock is the item's Content, so changing its Text updates the menu
            /// in place.
            /// </summary>
            private TextBlock mnuCaption;
            private bool _isPrefixed;
            private String _prefix;
            private String _caption;

            public NGListViewItem()
            {
                mnuCaption = new TextBlock();
                this.Content = mnuCaption;
                this.Loaded += new RoutedEventHandler(NGListViewItem_Loaded);
            }

            void NGListViewItem_Loaded(object sender, RoutedEventArgs e)
            {

            }
            public NGListViewItem(String caption)
                : this()
            {
                _caption = caption;
                UpdateCaption(_caption);
            }

            /// <summary>
            /// Sets the prefix before UpdateCaption so the first text already includes it.
            /// </summary>
            public NGListViewItem(String caption, String prefix)
                : this()
            {
                _prefix = prefix;
                _caption = caption;
                _isPrefixed = true;
                UpdateCaption(_caption);
            }

            /// <summary>
            /// Keeps the original prefix when the caption changes, so a rename of an SMS tab stays
            /// prefixed with "SMS:".
            /// </summary>
            public void UpdateCaption(String NewCaption)
            {
                // Without a prefix, the new caption is shown as given.
                mnuCaption.Text = _isPrefixed ? _prefix + NewCaption : NewCaption;
            }
        }
        #endregion
        
        #endregion

        #endregion

        #endregion
    }
}
