/*
 * Finds a file's type with ApplicationManager.GetFileType, checks the file by loading it the way
 * that type is loaded, and raises FileClickedEvent with the outcome. NGEvents is a lazily made
 * single instance reached through GetManager, so handlers attached to it see every file passed
 * through FileClicked.
 */
using System;
using System.Xml.Linq;
using NGSolutionGlobals;

namespace NGApplicationManager
{
    public class FileClickedEventArgs : EventArgs
    {
        public GlobalEnumerations.FileTypes Type { get; set; }
        public GlobalEnumerations.IOReturnCodes IOCode { get; set; }
        public string Filename { get; set; }
    }

    /// <summary>
    /// Announces the files given to the program (on its command line) with their type and the
    /// result of their type's check.
    /// </summary>
    public class NGEvents
    {
        private static NGEvents _Events;

        public event EventHandler<FileClickedEventArgs> FileClickedEvent;

        public static NGEvents GetManager()
        {
            if (_Events == null)
            {
                _Events = new NGEvents();
            }
            return _Events;
        }

        /// <summary>Checks a file by its type and raises FileClickedEvent for it.</summary>
        public FileClickedEventArgs FileClicked(string filename)
        {
            // IOCode starts as success and changes only when the check fails. Types without a case
            // in the switch are always reported as valid.
            FileClickedEventArgs args = new FileClickedEventArgs { Filename = filename, Type = ApplicationManager.GetFileType(filename), IOCode = GlobalEnumerations.IOReturnCodes.IORcSuccess };
            ApplicationManager manager = ApplicationManager.GetManager();
            bool valid = true;
            switch (args.Type)
            {
                case GlobalEnumerations.FileTypes.ConfigFile:
                case GlobalEnumerations.FileTypes.FlashDrive:
                    // Configurations and flash drives count as valid unless loading them leaves
                    // the scanner in its exception-error state.
                    valid = manager.GetScanner(filename).State != GlobalEnumerations.ScannerObjectStates.ScannerExceptionError;
                    break;
                case GlobalEnumerations.FileTypes.PluginFile:
                    valid = ApplicationManager.ReadPlugIn(filename) != null;
                    break;
                case GlobalEnumerations.FileTypes.RSMFile:
                    // An RSM package is valid only when its status is exactly Valid.
                    valid = manager.GetSMSPackage(filename, false).Status == GlobalEnumerations.SMSPackageStates.Valid;
                    break;
            }
            if (!valid)
            {
                args.IOCode = GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR;
            }
            // The args are returned even when no handler is attached, so the caller can read
            // IOCode itself.
            FileClickedEvent?.Invoke(this, args);
            return args;
        }
    }
}
