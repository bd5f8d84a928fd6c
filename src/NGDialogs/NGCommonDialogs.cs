/*
 * Wraps the standard open, save and folder-browser dialogs and a removable-drive query. The open
 * helpers differ only in the title they pass to OpenFiles. Every dialog method returns null when
 * the user does not confirm. getLogicalUsbDisks returns null only when the drive query throws, so
 * an empty array means no ready removable drive was found.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// The program's file and folder dialogs. Each returns null when the user cancels.
    /// </summary>
    public static class NGCommonDialogs
    {
        /// <summary>
        /// A location that is empty or does not exist is ignored, and the dialog then opens in its
        /// default folder. The result has one path per chosen file, or a single path when multi is
        /// false.
        /// </summary>
        private static string[] OpenFiles(string title, string location, string filter, bool multi)
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = filter ?? "", Multiselect = multi };
            if (!string.IsNullOrEmpty(location) && Directory.Exists(location))
            {
                // GetFullPath resolves a relative location against the current directory before it
                // is given to the dialog.
                dialog.InitialDirectory = Path.GetFullPath(location);
            }
            // ShowDialog returns a nullable bool, and only true counts as a choice.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        public static string[] ImportPlugIn(string location, string filter, bool multi)
        {
            return OpenFiles("Import Plug-in", location, filter, multi);
        }

        public static string[] OpenConfiguration(string location, string filter, bool multi)
        {
            return OpenFiles("Open Configuration", location, filter, multi);
        }

        public static string[] OpenSMSPackage(string location, string filter, bool multi)
        {
            return OpenFiles("Open SMS Package", location, filter, multi);
        }

        public static string[] OpenStatisticsConfiguration(string location, string filter, bool multi)
        {
            return OpenFiles("Open Statistics", location, filter, multi);
        }

        /// <summary>A Save As dialog; the chosen path, or null.</summary>
        public static string SaveFile(string title, string location, string filter, string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog { Title = title, Filter = filter ?? "", FileName = fileName ?? "" };
            if (!string.IsNullOrEmpty(location))
            {
                // Creates the folder if it is missing, so the dialog can start there. An invalid
                // path throws here, before any dialog is shown.
                Directory.CreateDirectory(location);
                dialog.InitialDirectory = Path.GetFullPath(location);
            }
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>The roots of the removable drives; null when they cannot be told.</summary>
        public static string[] getLogicalUsbDisks()
        {
            try
            {
                // Lists only removable drives that are ready, and gives their root folders, such
                // as "E:\".
                return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).Select(d => d.RootDirectory.FullName).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A folder browser starting at startFolder; the chosen folder, or null.</summary>
        public static string ImportConfig(GlobalEnumerations.StagingStorageType storageType, string startFolder, bool showNewFolderButton, string description, Window owner)
        {
            // The WinForms folder browser is disposed when this block ends, whatever the result.
            // An empty startFolder leaves its default starting folder.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = showNewFolderButton;
                if (!string.IsNullOrEmpty(startFolder))
                {
                    dialog.SelectedPath = startFolder;
                }
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
