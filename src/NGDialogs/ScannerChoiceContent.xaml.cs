/*
 * Lets the user pick one scanner from a list. The first entry is preselected. OK finishes the
 * dialog with the selected RSMScanner, and Cancel finishes with null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>Lists scanners; OK returns the chosen RSMScanner.</summary>
    public partial class ScannerChoiceContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;

        public ScannerChoiceContent(ConfigPopupDialog dialog, List<RSMScanner> scanners)
        {
            InitializeComponent();
            _Dialog = dialog;
            lbScanners.ItemsSource = scanners;
            lbScanners.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list nothing is selected, so OK does nothing and the dialog stays
            // open.
            if (lbScanners.SelectedItem != null)
            {
                _Dialog.Finish(lbScanners.SelectedItem);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
