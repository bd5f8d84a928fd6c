/*
 * Shows the available updates and installs the ones the user ticks. The constructor reuses the
 * updates already in the info it is given, or runs a check itself, and adds one ticked check box
 * per update, with the UpdateItem in its Tag. btnUpdate_Click reads those tags back. The value
 * handed to the dialog's Finish is true only when an application installer was started, and null
 * otherwise.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NGApplicationManager;
using NGCheckForUpdates;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// Lists what the update feed offers that is newer than what is here; Update fetches each
    /// chosen item: plug-ins are imported, a newer application is started and the dialog returns
    /// true so that the program closes (in DisplayClosingConfirmation mode only when the user
    /// agrees).
    /// </summary>
    public partial class UpdatesContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        private readonly CheckForUpdatesInfo _Info;

        public UpdatesContent(ConfigPopupDialog dialog, CheckForUpdatesInfo info)
        {
            InitializeComponent();
            _Dialog = dialog;
            // A null info is replaced by an empty one, which has no updates and so leads to a
            // fresh check below.
            _Info = info ?? new CheckForUpdatesInfo();
            GlobalEnumerations.AutoUpdateState state = GlobalEnumerations.AutoUpdateState.UpdatesAreAvailable;
            // Updates already present are taken as available without asking the server again. Only
            // an empty list leads to a check, which runs on the UI thread with the wait cursor
            // shown until it returns.
            if (_Info.Updates.Count == 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                state = new AutoCheckForUpdates { UpdateInfo = _Info }.CheckForUpdates();
                Mouse.OverrideCursor = null;
            }
            switch (state)
            {
                case GlobalEnumerations.AutoUpdateState.UpdatesAreAvailable:
                    txtStatus.Text = "These updates are available:";
                    foreach (UpdateItem item in _Info.Updates)
                    {
                        spUpdates.Children.Add(new CheckBox { Content = item.ToString(), IsChecked = true, Tag = item, Margin = new Thickness(0, 0, 0, 4) });
                    }
                    break;
                case GlobalEnumerations.AutoUpdateState.CheckFailed:
                    txtStatus.Text = "The update server could not be reached.";
                    btnUpdate.IsEnabled = false;
                    break;
                // NoUpdatesAvailable and Cancelled both land here.
                default:
                    txtStatus.Text = "The program and its plug-ins are up to date.";
                    btnUpdate.IsEnabled = false;
                    break;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool closeProgram = false;
            foreach (UpdateItem item in spUpdates.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (UpdateItem)c.Tag))
            {
                // The question is asked only for an application in DisplayClosingConfirmation
                // mode. Any answer but Yes skips that item, and the remaining ticked items still
                // run.
                if (item.IsApplication && _Info.AutoInstallMode == CheckForUpdatesInfo.CheckForUpdatesMode.DisplayClosingConfirmation
                    && MessageBox.Show("Installing " + item + " closes the program. Install it now?", "Updates", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    continue;
                }
                try
                {
                    GlobalEnumerations.IOReturnCodes result = AutoCheckForUpdates.Download(item);
                    if (item.IsApplication)
                    {
                        // UseShellExecute has the shell open the fetched file, as if it had been
                        // double-clicked.
                        Process.Start(new ProcessStartInfo(item.LocalFile) { UseShellExecute = true });
                        closeProgram = true;
                    }
                    else if (result != GlobalEnumerations.IOReturnCodes.IORcSuccess)
                    {
                        MessageBox.Show("The plug-in " + item.Model + " " + item.Version + " could not be imported (" + result + ").");
                    }
                }
                catch (Exception ex)
                {
                    // A failure ends only this item; the loop goes on with the next ticked update.
                    MessageBox.Show("The update " + item + " could not be fetched: " + ex.Message);
                }
            }
            // A boxed true tells the caller to close the program; null means nothing needs
            // closing.
            _Dialog.Finish(closeProgram ? (object)true : null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
