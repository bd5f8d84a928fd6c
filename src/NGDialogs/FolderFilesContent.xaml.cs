/*
 * Shows the files in a folder as a tree and lets the user open one or go elsewhere. In statistics
 * mode the tree is a flat list of statistics files. In staging mode it has two levels: each parent
 * scanner file, expanded, with its child scanner files below it. Each tree node stores its file
 * path in Tag. Open finishes the dialog with that path and then raises the dialog's
 * statistics-open or staging-open event. The second button finishes with null and then raises the
 * folder-browser event or the staging back event.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// The statistics files of a folder, or its staging tree (parents with their children).
    /// Open raises the dialog's open event with the chosen file; the other button raises the
    /// folder-browser (statistics) or back (staging) event.
    /// </summary>
    public partial class FolderFilesContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        private readonly bool _IsStatistics;

        public FolderFilesContent(ConfigPopupDialog dialog, GlobalEnumerations.LoadDialogType type, string folder)
        {
            InitializeComponent();
            _Dialog = dialog;
            // Every load type other than DisplayStatisticsInFolder is treated as staging.
            _IsStatistics = type == GlobalEnumerations.LoadDialogType.DisplayStatisticsInFolder;
            txtFolder.Text = folder;
            if (_IsStatistics)
            {
                foreach (ScannerFileItem file in ApplicationManager.GetManager().GetStatFilesFromFolder(folder))
                {
                    tvFiles.Items.Add(new TreeViewItem { Header = file.ToString(), Tag = file.FilenameWithPath });
                }
            }
            else
            {
                btnOtherFolder.Content = "Back";
                foreach (KeyValuePair<RSMScanner, List<RSMScanner>> parent in ApplicationManager.GetManager().GetSFDScannerTreeFromPath(folder))
                {
                    // Parents and children both carry a FileName in Tag, so either one can be
                    // opened.
                    TreeViewItem item = new TreeViewItem { Header = Describe(parent.Key), Tag = parent.Key.FileName, IsExpanded = true };
                    foreach (RSMScanner child in parent.Value)
                    {
                        item.Items.Add(new TreeViewItem { Header = Describe(child), Tag = child.FileName });
                    }
                    tvFiles.Items.Add(item);
                }
            }
        }

        private static string Describe(RSMScanner scanner)
        {
            return scanner.ConfigName + "  (" + scanner.Model + ", firmware " + scanner.Firmware + ")";
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = tvFiles.SelectedItem as TreeViewItem;
            if (item == null)
            {
                return;
            }
            // Every node built in the constructor holds a string in Tag, so this cast is expected
            // to succeed.
            string path = (string)item.Tag;
            // The dialog's result is set before the event is raised, and both buttons keep this
            // order.
            _Dialog.Finish(path);
            if (_IsStatistics)
            {
                // The event receives three entries: the full path, the file name without folder or
                // extension, and an empty string. For example, a path ending in
                // "\stats\shift1.stat" gives "shift1" as the second entry.
                _Dialog.RaiseOpenSelectedStatistics(new List<string> { path, Path.GetFileNameWithoutExtension(path), "" });
            }
            else
            {
                _Dialog.RaiseOpenSelectedFlashDr(path);
            }
        }

        private void btnOtherFolder_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
            if (_IsStatistics)
            {
                _Dialog.RaiseOpenFolderBrowser();
            }
            else
            {
                _Dialog.RaiseBackSelectedFlashDr();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
