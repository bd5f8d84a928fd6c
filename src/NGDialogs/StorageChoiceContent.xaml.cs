/*
 * Lets the user pick where the files are kept. Each button closes the owning dialog through
 * Finish: the two storage buttons pass LocalHDD or ExtMedia, and Cancel passes null, so the caller
 * gets either a StagingStorageType or null.
 */
using System.Windows;
using System.Windows.Controls;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>Asks where files are: returns the StagingStorageType chosen, or nothing.</summary>
    public partial class StorageChoiceContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;

        public StorageChoiceContent(ConfigPopupDialog dialog)
        {
            InitializeComponent();
            _Dialog = dialog;
        }

        private void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(GlobalEnumerations.StagingStorageType.LocalHDD);
        }

        private void btnExternal_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(GlobalEnumerations.StagingStorageType.ExtMedia);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
