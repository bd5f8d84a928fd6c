/*
 * Rebuilds the Start tab's recent-file list on every Loaded. It turns clicks into
 * NGActionRoutedEvent requests that are raised from this control. Job buttons carry an action name
 * in their Tag. Recent-file items carry their FileItem in the Tag, and the action used to open the
 * file is chosen by file type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NGApplicationManager;
using NGSolutionGlobals;

namespace NGStartTabContent
{
    /// <summary>
    /// The Start tab: a button per job, each raising NGActionRoutedEvent with its action, and the
    /// recent files, each opening with its action and FileItem.
    /// </summary>
    public partial class TabStart : UserControl
    {
        public TabStart()
        {
            InitializeComponent();
            Loaded += (s, e) => RefreshRecentFiles();
        }

        public void RefreshRecentFiles()
        {
            // Cleared first because the list is rebuilt on each Loaded and on each outside call,
            // which would otherwise add duplicates.
            lbRecentFiles.Items.Clear();
            foreach (FileItem file in ApplicationManager.GetManager().GetRecentFiles())
            {
                // Only ConfigFile, FlashDrive, RSMFile and StatFile entries are listed; recent
                // files of any other type are skipped.
                if (file.Type == GlobalEnumerations.FileTypes.ConfigFile || file.Type == GlobalEnumerations.FileTypes.FlashDrive
                    || file.Type == GlobalEnumerations.FileTypes.RSMFile || file.Type == GlobalEnumerations.FileTypes.StatFile)
                {
                    lbRecentFiles.Items.Add(new ListBoxItem { Content = file.ToString(), ToolTip = file.FilenameWithPath, Tag = file });
                }
            }
        }

        private void RaiseAction(GlobalEnumerations.GlobalActions action, object data)
        {
            RaiseEvent(new NGGlobalActionsRoutedEventArgs { RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent, ConfigMenuAction = action, DataObject = data });
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be a string holding the exact name of a GlobalActions member;
            // a missing tag or an unknown name throws from Enum.Parse, and a non-string tag fails
            // the cast.
            RaiseAction((GlobalEnumerations.GlobalActions)Enum.Parse(typeof(GlobalEnumerations.GlobalActions), (string)((Button)sender).Tag), null);
        }

        private void OpenSelected()
        {
            ListBoxItem item = lbRecentFiles.SelectedItem as ListBoxItem;
            // Nothing happens when no recent file is selected.
            if (item == null)
            {
                return;
            }
            FileItem file = (FileItem)item.Tag;
            switch (file.Type)
            {
                case GlobalEnumerations.FileTypes.RSMFile:
                    RaiseAction(GlobalEnumerations.GlobalActions.OpenRecentSMS, file);
                    break;
                case GlobalEnumerations.FileTypes.StatFile:
                    RaiseAction(GlobalEnumerations.GlobalActions.OpenRecentSTAT, file);
                    break;
                // ConfigFile and FlashDrive entries both open through OpenRecentConfiguration.
                default:
                    RaiseAction(GlobalEnumerations.GlobalActions.OpenRecentConfiguration, file);
                    break;
            }
        }

        private void lbRecentFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelected();
        }

        private void lbRecentFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OpenSelected();
            }
        }
    }
}
