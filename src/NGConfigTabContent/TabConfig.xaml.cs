/*
 * Holds one scanner configuration in a tab and moves between three screens by collapsing every
 * panel except the current one. A configuration can come from a file, from a USB scanner read
 * through RSMControl, from an RS232 scanner, or from a plug-in picked in the model list. Every
 * route ends in Show, which fills the fields and switches to the Device screen. IsSaved tracks
 * whether the shown configuration matches a file: opening a file sets it, loading from a scanner
 * or typing clears it, and a successful SaveOnExit sets it again. After saving, RefreshRecentFiles
 * and UpdateConfigurationName let the host refresh its list and the tab header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGCustomControls;
using NGDialogs;
using NGScannerCommunication;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGConfigTabContent
{
    /// <summary>
    /// A configuration tab: the scanner model is chosen first (for a new one), then the Device
    /// screen edits name, notes and parameter values, and the Report screen shows its barcodes.
    /// </summary>
    public partial class TabConfig : UserControl
    {
        public enum ScreenType
        {
            ModelSelect,
            Device,
            Report
        }

        /// <summary>
        /// Shares the close-tab routed event of NGCustomCloseTabPage, so a handler for that event
        /// also hears it when this control raises it.
        /// </summary>
        public static readonly RoutedEvent TabCloseRequestedEvent = NGCustomCloseTabPage.CloseTabRequestedEvent.AddOwner(typeof(TabConfig));

        public delegate void UpdateConfigurationNameDelegate(Guid GUID, string name);
        public event UpdateConfigurationNameDelegate UpdateConfigurationName;
        public delegate void RefreshRecentFileDelegate();
        public event RefreshRecentFileDelegate RefreshRecentFiles;

        /// <summary>
        /// True while Show writes the fields, so Value_Changed ignores those writes.
        /// </summary>
        private bool _Showing;

        public ScreenType CurrentView { get; private set; } = ScreenType.ModelSelect;
        public bool IsSaved { get; set; }
        public bool IsLoadedFromScanner { get; set; }
        public Scanner DOMScannerObj { get; private set; }
        public Guid TabGUID { get; set; }
        /// <summary>The tab's name until it is saved, then the file's path.</summary>
        public string ConfigFileName { get; set; }

        public TabConfig()
        {
            InitializeComponent();
            // Lists every imported plug-in sorted by model, and each item's Tag carries the
            // plug-in that btnChooseModel_Click reads back.
            lbPlugIns.ItemsSource = ApplicationManager.GetManager().GetPlugIns().OrderBy(p => p.Model).Select(p => new ListBoxItem { Content = p.Model + "  (firmware " + p.Firmware + ")", Tag = p }).ToList();
        }

        /// <summary>Opens a configuration file on the Device screen, saved.</summary>
        public void LoadDOM(string path)
        {
            Scanner scanner = ApplicationManager.GetManager().GetScanner(path);
            ConfigFileName = path;
            // A file that has just been opened matches its contents, so it starts as saved.
            IsSaved = true;
            Show(scanner, ScreenType.Device);
        }

        /// <summary>A configuration read from a USB scanner through RSMControl, not saved.</summary>
        public bool LoadDOM(RSMScanner scanner)
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            ScannerPlugIn plugin = manager.GetSupportedPlugin(scanner);
            // Prefers the plug-in that matches the scanner. When that plug-in is not imported,
            // falls back to the scanner's LatestPlugIn.
            if (!plugin.IsAvailable)
            {
                plugin = scanner.LatestPlugIn;
            }
            if (!plugin.IsAvailable)
            {
                MessageBox.Show("No plug-in is imported for the scanner " + scanner.Model + ".");
                return false;
            }
            Dictionary<string, string> values;
            // Reads the scanner's values into a dictionary keyed by parameter id. Any status other
            // than Ok stops the load with a message.
            RSMStatus status = manager.RSMControl.ReadParameters(scanner, out values);
            if (status != RSMStatus.Ok)
            {
                MessageBox.Show("The scanner " + scanner.Model + " " + scanner.SerialNumber + " could not be read (" + status + ").");
                return false;
            }
            return LoadFromScanner(plugin, scanner.ConfigName, values);
        }

        /// <summary>A configuration read from an RS232 scanner, not saved.</summary>
        public bool LoadDOM(SPCIScanner scanner)
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            // Takes the plug-in for the exact model and firmware, or else the latest plug-in for
            // the model.
            ScannerPlugIn plugin = manager.GetPlugIn(scanner.Model, scanner.Firmware) ?? manager.GetLatestPlugIn(scanner.Model);
            if (!plugin.IsAvailable)
            {
                MessageBox.Show("No plug-in is imported for the scanner " + scanner.Model + ".");
                return false;
            }
            return LoadFromScanner(plugin, scanner.ConfigName, scanner.Parameters);
        }

        private bool LoadFromScanner(ScannerPlugIn plugin, string configName, Dictionary<string, string> values)
        {
            // Starts from a new configuration of the plug-in. Parameters the scanner did not
            // report keep the values NewConfiguration gave them, and values for ids the plug-in
            // lacks are ignored.
            Scanner configuration = ApplicationManager.GetManager().NewConfiguration(plugin, ConfigFileName);
            if (!string.IsNullOrWhiteSpace(configName))
            {
                // A blank name from the scanner keeps the new configuration's own name; any other
                // name is trimmed.
                configuration.ConfigName = configName.Trim();
            }
            foreach (ConfigParameter parameter in configuration.Parameters)
            {
                string value;
                if (values.TryGetValue(parameter.Id, out value))
                {
                    parameter.Value = value;
                }
            }
            // A configuration read from a scanner has no file yet, so it starts as unsaved.
            IsLoadedFromScanner = true;
            IsSaved = false;
            Show(configuration, ScreenType.Device);
            return true;
        }

        private void Show(Scanner configuration, ScreenType screen)
        {
            // _Showing must stay true while the boxes are filled, or their TextChanged events
            // could mark the configuration unsaved.
            _Showing = true;
            DOMScannerObj = configuration;
            txtName.Text = configuration.ConfigName;
            txtNotes.Text = configuration.Notes;
            txtModel.Text = "Scanner model " + configuration.Model + ", firmware " + configuration.Firmware;
            icParameters.ItemsSource = configuration.Parameters;
            _Showing = false;
            // The screen switches only after the fields are filled and _Showing is cleared.
            ShowScreen(screen);
        }

        private void ShowScreen(ScreenType screen)
        {
            CurrentView = screen;
            dpModelSelect.Visibility = screen == ScreenType.ModelSelect ? Visibility.Visible : Visibility.Collapsed;
            dpDevice.Visibility = screen == ScreenType.Device ? Visibility.Visible : Visibility.Collapsed;
            dpReport.Visibility = screen == ScreenType.Report ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnChooseModel_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = lbPlugIns.SelectedItem as ListBoxItem;
            if (item != null)
            {
                // Nothing happens when no model is selected. IsSaved is not changed here.
                Show(ApplicationManager.GetManager().NewConfiguration((ScannerPlugIn)item.Tag, ConfigFileName), ScreenType.Device);
            }
        }

        /// <summary>A change the user types marks the configuration unsaved; one the screen makes does not.</summary>
        private void Value_Changed(object sender, TextChangedEventArgs e)
        {
            // Keyboard focus tells typing apart from text set in code, such as Show filling the
            // boxes.
            if (!_Showing && ((TextBox)sender).IsKeyboardFocusWithin)
            {
                IsSaved = false;
            }
        }

        /// <summary>Takes the name and notes from the screen into the configuration.</summary>
        public void SaveNameAndNotes()
        {
            if (DOMScannerObj != null)
            {
                // The name is trimmed, while the notes are kept exactly as typed.
                DOMScannerObj.ConfigName = txtName.Text.Trim();
                DOMScannerObj.Notes = txtNotes.Text;
            }
        }

        /// <summary>Names the tab after the configuration.</summary>
        public void UpdateConfigurationTabHeader()
        {
            // An empty name leaves the header unchanged.
            if (DOMScannerObj != null && !string.IsNullOrEmpty(DOMScannerObj.ConfigName))
            {
                UpdateConfigurationName?.Invoke(TabGUID, DOMScannerObj.ConfigName);
            }
        }

        /// <summary>Saves (asking for a file for an untitled one); says whether it saved.</summary>
        public bool SaveOnExit()
        {
            if (DOMScannerObj == null)
            {
                return false;
            }
            SaveNameAndNotes();
            ApplicationManager manager = ApplicationManager.GetManager();
            string path = ConfigFileName;
            // A file dialog is needed when there is no name, when the name is not a full path, or
            // when its type is neither a configuration file nor a flash drive. For example, an
            // untitled tab called "Configuration 1" is not rooted, so the user is asked for a
            // file.
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path) || ApplicationManager.GetFileType(path) != GlobalEnumerations.FileTypes.ConfigFile && ApplicationManager.GetFileType(path) != GlobalEnumerations.FileTypes.FlashDrive)
            {
                path = NGCommonDialogs.SaveFile("Save Configuration", manager.Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                    "Configurations (*.ngconfig)|*.ngconfig", DOMScannerObj.ConfigName + ".ngconfig");
                // A cancelled dialog returns false and leaves the tab's state as it was.
                if (path == null)
                {
                    return false;
                }
            }
            try
            {
                // A failed write shows the message and returns false, leaving ConfigFileName and
                // IsSaved unchanged.
                manager.SaveConfiguration(DOMScannerObj, path);
            }
            catch (Exception e)
            {
                MessageBox.Show("The configuration could not be saved: " + e.Message);
                return false;
            }
            // Only after a successful write does the tab take the path, count as saved and stop
            // counting as read from a scanner.
            ConfigFileName = path;
            IsSaved = true;
            IsLoadedFromScanner = false;
            RefreshRecentFiles?.Invoke();
            UpdateConfigurationTabHeader();
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveOnExit();
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // Copies the typed name and notes into the configuration first, so the report shows
            // the current text.
            SaveNameAndNotes();
            ucReport.ShowConfiguration(DOMScannerObj);
            ShowScreen(ScreenType.Report);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to the Device screen without reloading, so edits stay in place.
            ShowScreen(ScreenType.Device);
        }
    }
}
