/*
 * Holds the enumerations shared across the program as types nested in GlobalEnumerations, so they
 * are written as GlobalEnumerations.Name.Member. No member has an explicit number, so each
 * member's value is its position counted from zero, and the first member is each enum's default
 * value. Inserting or reordering members therefore changes their numeric values.
 */
namespace NGSolutionGlobals
{
    /// <summary>
    /// The enumerations that every part of the program shares.
    /// </summary>
    public class GlobalEnumerations
    {
        public enum LoadDialogType
        {
            BluetoothConnectSetup,
            CompanyCarrierForPairingConfigDialog,
            ConfigurationReport,
            DisplayScannersInFolder,
            DisplayStatisticsInFolder,
            DownloadSingleFirmware,
            FindConnectedScannerModeSelect,
            FindUSBScannerConfigurationMode,
            GlobalCheckForUpdatesDialog,
            HIDProfileSetupChild,
            OpenInternalExternal,
            PrintUSBOPOSBarcode,
            ResetSelectedDevicesToFactoryDefaults,
            SerialProfileSetupChild,
            SerialProfileSetupParent,
            SetParametersSPCIMode,
            ShowLoadConfiguration,
            TroubleshootRS232,
            USBTroubleshooting,
            UserPreferences
        }

        public enum MessageDialogType
        {
            ApplicationClosing,
            AutoUpdateCheckComplete,
            CancelDSLAction,
            CloseAllTabs,
            ConfigurationFileCorrupt,
            ConfigurationFileOpenFailed,
            ConfigurationInvalid,
            ConfigurationNotFound,
            ConfigurationOpenError,
            ConfigurationOpenFailedLocked,
            ConfigurationPluginNotFound,
            ConfigurationReadError,
            DSLAboutDialog,
            DSLMultipleInstanceNotSupported,
            DSLVersionFirmwareFileMismatch,
            DeviceUnknownFailure,
            DuplicatedPluginImport,
            FirstRunCheckForUpdatesMsgDlg,
            ImportPluginInvalidVersionDialog,
            ImportPluginOverRideValidationDialog,
            InvalidFile,
            InvalidRuleError,
            MaxTabOpen,
            NoFirmwareFilesInFolder,
            NoPlugInAvailable,
            NoStgFilesInFlashDrv,
            ReadPluginCompatibilityError,
            RuleImportSuccessful,
            SMSPackageInvalid,
            SMSPackageNotFound,
            STATFileNotFound,
            SaveSMSPackage,
            SaveStagingPackage,
            SaveStatisticsQuestion,
            ScannerAlreadySelected,
            SingleFirmwareDownloadNoParentScanner,
            TroubleshootNoScannersFound,
            UpdatingFirmwareBluetothSkipped
        }

        public enum MessageActionType
        {
            ActionCancel,
            ActionYes,
            ActionNo,
            ActionOK,
            ActionPrintOPOS,
            ActionScannerTroubleshootHelp,
            ActionStagingFativeBackupFolder
        }

        /// <summary>
        /// GetRSMScanner is what the Discovered Scanners list raises when Configure is clicked,
        /// with the chosen RSMScanner as DataObject.
        /// </summary>
        public enum GlobalActions
        {
            CreateSMSPackage,
            FindUSBScanners,
            GetParametersSPCI,
            GetRSMScanner,
            ImportPlugIn,
            LoadConfiguration,
            MainHelp,
            ModifyConnectedScanners,
            ModifyRuleLibrary,
            NewConfiguration,
            NewStat,
            OpenConfiguration,
            OpenRecentConfiguration,
            OpenRecentSMS,
            OpenRecentSTAT,
            OpenSMSPackage,
            OpenStatFiles,
            PrintBarcode,
            Quit,
            ViewRS232Scanner,
            ViewUSBScanners
        }

        public enum IOReturnCodes
        {
            /// <summary>
            /// IORcSuccess is the only result UpdatesContent treats as a successful plug-in fetch;
            /// any other value is shown to the user.
            /// </summary>
            IORcSuccess,
            IORcFileOpenFailed,
            IORcImportAlreadyImported,
            IORcImportInvalidEncryption,
            IORcImportValidationOverride,
            IORcOpenCreateFailed,
            IORcOpenFailedDeviceLocked,
            IOReturnCodeFileCorrupt,
            IOReturnCodeUnknownFailure,
            RETURN_INVALID_DATA,
            RETURN_VALIDATION_ERROR
        }

        public enum FileTypes
        {
            ConfigFile,
            FlashDrive,
            InvalidFile,
            PluginFile,
            RSMFile,
            RuleFile,
            StatFile,
            XmlFile
        }

        /// <summary>
        /// Only Valid lets a configuration be loaded onto scanners; any other state is shown as the
        /// reason it cannot be.
        /// </summary>
        public enum ScannerObjectStates
        {
            Valid,
            FileAccessError,
            FileIsNotSTATISTICSFile,
            FileNotFoundError,
            PluginNotFoundError,
            ScannerErrorLoading,
            ScannerExceptionError
        }

        public enum PluginStates
        {
            Current,
            NewerPluginAvailable,
            OlderPluginAvailable
        }

        /// <summary>
        /// In CompareFirmware(a, b), NEWER means b is newer than a, and the firmware choice in the
        /// Discovered Scanners list relies on this.
        /// </summary>
        public enum FirmwareCompareReturnCodes
        {
            SAME,
            NEWER,
            OLDER
        }

        public enum SMSPackageStates
        {
            Valid,
            Invalid,
            NotFound
        }

        /// <summary>
        /// The storage choice dialog returns LocalHDD or ExtMedia, or null when cancelled.
        /// </summary>
        public enum StagingStorageType
        {
            ExtMedia,
            LocalHDD
        }

        public enum IOCategory
        {
            PlugInImport
        }

        /// <summary>
        /// UpdatesContent lists updates only for UpdatesAreAvailable and shows the server failure
        /// text only for CheckFailed. NoUpdatesAvailable and Cancelled both show the up-to-date
        /// text.
        /// </summary>
        public enum AutoUpdateState
        {
            NoUpdatesAvailable,
            UpdatesAreAvailable,
            CheckFailed,
            Cancelled
        }

        public enum CheckForUpdatesType
        {
            CheckForAllUpdates
        }

        /// <summary>
        /// There is a single context, and the scanner list ignores the one it is given.
        /// </summary>
        public enum ScannerContext
        {
            DeviceConfigurator
        }

        /// <summary>
        /// The scanner list offers the same actions in either mode.
        /// </summary>
        public enum FindScannerMode
        {
            ShowAll,
            UpdateFirmwareMode
        }

        public enum ScannerPluginStatuses
        {
            Available,
            NotAvailable,
            NoPairedScanner
        }

        /// <summary>
        /// NONE keeps a plug-in version out of the firmware the scanner list will send; APPLY_ONLY
        /// and BOTH both let it through.
        /// </summary>
        public enum FirmwareDownloadCapabilities
        {
            NONE,
            APPLY_ONLY,
            BOTH
        }
    }
}
