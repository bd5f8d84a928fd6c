/*
 * Builds a modal message window for a given message type and records which button closed it.
 * SetMessageDialogType picks the text for the type and a set of buttons. Each button carries its
 * own MessageActionType, and SetButtons turns those pairs into buttons. Clicking any button stores
 * that action in ActionType and closes the window, so the caller reads ActionType after the window
 * is shown. In this file Action is an alias for the message action enum, not System.Action.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGCheckForUpdates;
using NGSolutionGlobals;
using Action = NGSolutionGlobals.GlobalEnumerations.MessageActionType;

namespace NGDialogs
{
    /// <summary>
    /// A message with the buttons its caller tests for. ActionType tells the button pressed;
    /// it is ActionCancel until one is.
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// Closing the window without pressing a button leaves this at ActionCancel, so callers
        /// treat that the same as a Cancel button.
        /// </summary>
        public GlobalEnumerations.MessageActionType ActionType { get; private set; } = Action.ActionCancel;

        public MessageDialog()
        {
            InitializeComponent();
            // Gives the window a single OK button, so it can be closed even if
            // SetMessageDialogType is never called.
            SetButtons(new[] { Tuple.Create("OK", Action.ActionOK) });
        }

        /// <summary>Shows the text and buttons of a message type; data names its file, scanner or plug-in.</summary>
        public void SetMessageDialogType(GlobalEnumerations.MessageDialogType type, object data)
        {
            Tuple<string, Action>[] ok = { Tuple.Create("OK", Action.ActionOK) };
            Tuple<string, Action>[] yesNo = { Tuple.Create("Yes", Action.ActionYes), Tuple.Create("No", Action.ActionNo) };
            Tuple<string, Action>[] yesNoCancel = { Tuple.Create("Yes", Action.ActionYes), Tuple.Create("No", Action.ActionNo), Tuple.Create("Cancel", Action.ActionCancel) };
            // The description of data is built once and used by whichever message includes a name.
            // Null or unrecognised data gives an empty string.
            string name = Describe(data);
            string text;
            // Types that do not set buttons below keep this single OK button.
            Tuple<string, Action>[] buttons = ok;
            switch (type)
            {
                case GlobalEnumerations.MessageDialogType.ApplicationClosing:
                case GlobalEnumerations.MessageDialogType.CloseAllTabs:
                    // Closing the application and closing all tabs show the same save question
                    // with Yes, No and Cancel.
                    text = "The configuration " + name + " has changes that are not saved. Save them?";
                    buttons = yesNoCancel;
                    break;
                case GlobalEnumerations.MessageDialogType.SaveSMSPackage:
                    text = "The SMS package " + name + " has changes that are not saved. Save them?";
                    buttons = yesNoCancel;
                    break;
                case GlobalEnumerations.MessageDialogType.SaveStagingPackage:
                    text = "The staging package " + name + " is not saved to a flash drive. Save it now?";
                    buttons = yesNoCancel;
                    break;
                case GlobalEnumerations.MessageDialogType.SaveStatisticsQuestion:
                    text = "The statistics " + name + " are not saved. Save them?";
                    buttons = yesNoCancel;
                    break;
                case GlobalEnumerations.MessageDialogType.AutoUpdateCheckComplete:
                    AutoUpdateCheckEventArgs found = data as AutoUpdateCheckEventArgs;
                    // Each available update is placed on its own line. If data is not
                    // AutoUpdateCheckEventArgs or has no UpdateInfo, the list is left blank and
                    // the question is still asked.
                    text = "Updates are available:\n" + (found != null && found.UpdateInfo != null ? string.Join("\n", found.UpdateInfo.Updates.Select(u => u.ToString())) : "") + "\nSee them now?";
                    buttons = yesNo;
                    break;
                case GlobalEnumerations.MessageDialogType.CancelDSLAction:
                    text = "The discovered scanners tab is still loading or updating scanners. Stop it?";
                    buttons = yesNo;
                    break;
                case GlobalEnumerations.MessageDialogType.ReadPluginCompatibilityError:
                    // Only the OLDER compare code gives "an older". Any other value, including
                    // null or a value of another type, gives "a newer".
                    text = "No plug-in matches this firmware, but " + (data is GlobalEnumerations.FirmwareCompareReturnCodes && (GlobalEnumerations.FirmwareCompareReturnCodes)data == GlobalEnumerations.FirmwareCompareReturnCodes.OLDER ? "an older" : "a newer")
                        + " plug-in of the same model is available. Open it with that plug-in?";
                    buttons = yesNo;
                    break;
                case GlobalEnumerations.MessageDialogType.FirstRunCheckForUpdatesMsgDlg:
                    text = "Check for updates to the program and its plug-ins now?";
                    // "Not now" reports ActionCancel, so callers cannot tell it apart from the
                    // window being closed.
                    buttons = new[] { Tuple.Create("OK", Action.ActionOK), Tuple.Create("Not now", Action.ActionCancel) };
                    break;
                case GlobalEnumerations.MessageDialogType.TroubleshootNoScannersFound:
                    text = "No scanners were found. Check the cable, or scan the USB OPOS barcode so that the scanner can be found.";
                    // Four choices. "Search again" reports ActionYes, and the other two choices
                    // have their own action values.
                    buttons = new[] { Tuple.Create("Search again", Action.ActionYes), Tuple.Create("Print OPOS barcode", Action.ActionPrintOPOS), Tuple.Create("Troubleshooting help", Action.ActionScannerTroubleshootHelp), Tuple.Create("Cancel", Action.ActionCancel) };
                    break;
                case GlobalEnumerations.MessageDialogType.NoFirmwareFilesInFolder:
                    text = "The folder holds no statistics files. Choose another folder?";
                    buttons = new[] { Tuple.Create("OK", Action.ActionOK), Tuple.Create("Cancel", Action.ActionCancel) };
                    break;
                case GlobalEnumerations.MessageDialogType.NoStgFilesInFlashDrv:
                    text = "The drive or folder holds no staging files.";
                    // "Choose another folder" reports ActionStagingFativeBackupFolder, which the
                    // caller tests for.
                    buttons = new[] { Tuple.Create("Choose another folder", Action.ActionStagingFativeBackupFolder), Tuple.Create("Cancel", Action.ActionCancel) };
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationFileCorrupt:
                    text = "The file is not a valid plug-in.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationFileOpenFailed:
                    text = "The plug-in file could not be opened.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationOpenError:
                    text = "The plug-in could not be copied into the program's plug-ins.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationOpenFailedLocked:
                    text = "The plug-in file is in use by another program.";
                    break;
                case GlobalEnumerations.MessageDialogType.DeviceUnknownFailure:
                    text = "The plug-in could not be imported.";
                    break;
                case GlobalEnumerations.MessageDialogType.DuplicatedPluginImport:
                    text = "The plug-in " + name + " is already imported.";
                    break;
                case GlobalEnumerations.MessageDialogType.ImportPluginInvalidVersionDialog:
                case GlobalEnumerations.MessageDialogType.ImportPluginOverRideValidationDialog:
                    text = "The plug-in " + name + " could not be validated.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationInvalid:
                    text = "The file " + name + " is not a valid configuration.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationNotFound:
                    text = "The configuration file was not found.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationPluginNotFound:
                    text = "No plug-in is imported for the scanner model of " + name + ". Import one with Tools > Import Plug-in.";
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationReadError:
                    text = "The file could not be read, or holds values that its plug-in does not know.";
                    break;
                case GlobalEnumerations.MessageDialogType.DSLAboutDialog:
                    text = "The Discovered Scanners tab lists the attached scanners. Select scanners to configure them, load a configuration or update their firmware.";
                    break;
                case GlobalEnumerations.MessageDialogType.DSLMultipleInstanceNotSupported:
                    text = "Close the Discovered Scanners tab before loading a configuration.";
                    break;
                case GlobalEnumerations.MessageDialogType.DSLVersionFirmwareFileMismatch:
                    text = "The scanner's plug-in offers no firmware that can be sent to it.";
                    break;
                case GlobalEnumerations.MessageDialogType.InvalidFile:
                    text = "The file " + name + " is not a file this program opens.";
                    break;
                case GlobalEnumerations.MessageDialogType.InvalidRuleError:
                    text = "The file " + name + " is not a valid rule file.";
                    break;
                case GlobalEnumerations.MessageDialogType.RuleImportSuccessful:
                    text = "The rules of " + name + " were added to the data formatting library.";
                    break;
                case GlobalEnumerations.MessageDialogType.MaxTabOpen:
                    text = "No more tabs can be opened. Close a tab first.";
                    break;
                case GlobalEnumerations.MessageDialogType.NoPlugInAvailable:
                    text = "No plug-in is imported for the scanner " + name + ".";
                    break;
                case GlobalEnumerations.MessageDialogType.SMSPackageInvalid:
                    text = "The file " + name + " is not a valid SMS package.";
                    break;
                case GlobalEnumerations.MessageDialogType.SMSPackageNotFound:
                    text = "The SMS package file was not found.";
                    break;
                case GlobalEnumerations.MessageDialogType.STATFileNotFound:
                    text = "The statistics file was not found.";
                    break;
                case GlobalEnumerations.MessageDialogType.ScannerAlreadySelected:
                    text = "The scanner " + name + " is in use by the data view or a statistics tab.";
                    break;
                case GlobalEnumerations.MessageDialogType.SingleFirmwareDownloadNoParentScanner:
                    text = "The cradle has no paired scanner.";
                    break;
                case GlobalEnumerations.MessageDialogType.UpdatingFirmwareBluetothSkipped:
                    text = "The Bluetooth scanner's cradle is not attached, so its firmware cannot be updated.";
                    break;
                default:
                    // Any type without its own case shows its enum name as the text, with an OK
                    // button.
                    text = type.ToString();
                    break;
            }
            txtMessage.Text = text;
            SetButtons(buttons);
        }

        /// <summary>
        /// Turns the message data into the name used in the text. A string array is joined with
        /// spaces after empty entries are dropped, so { "Cfg1", "", "v2" } gives "Cfg1 v2". Either
        /// scanner type gives its model and serial number. A plain string is used as it is, and
        /// anything else gives an empty string.
        /// </summary>
        private static string Describe(object data)
        {
            if (data is string[] texts)
            {
                return string.Join(" ", texts.Where(t => !string.IsNullOrEmpty(t)));
            }
            if (data is RSMScanner scanner)
            {
                return scanner.Model + " " + scanner.SerialNumber;
            }
            if (data is ScannerEx scannerEx)
            {
                return scannerEx.Model + " " + scannerEx.SerialNumber;
            }
            return data as string ?? "";
        }

        /// <summary>
        /// Replaces all current buttons, so each call to SetMessageDialogType shows only its own
        /// set. Buttons appear in array order.
        /// </summary>
        private void SetButtons(Tuple<string, Action>[] buttons)
        {
            wpButtons.Children.Clear();
            foreach (Tuple<string, Action> button in buttons)
            {
                Button control = new Button { Content = button.Item1, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
                // Each button's handler captures its own copy of the action to record.
                Action action = button.Item2;
                control.Click += (s, e) =>
                {
                    ActionType = action;
                    Close();
                };
                wpButtons.Children.Add(control);
            }
        }
    }
}
