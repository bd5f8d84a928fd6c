/*
 * Shows the manager's data formatting rules sorted by id. The user can import a rule file, after
 * which the outcome is reported in a MessageDialog and the list is refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGDialogs;
using NGSolutionGlobals;

namespace NGDataView
{
    /// <summary>The data formatting rule library: its rules, and import of a rule file.</summary>
    public partial class DataFormattinLibrary : UserControl
    {
        public DataFormattinLibrary()
        {
            InitializeComponent();
            ShowRules();
        }

        private void ShowRules()
        {
            lbRules.ItemsSource = ApplicationManager.GetManager().GetRules().Values.OrderBy(r => r.Id).ToList();
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Null means the dialog was cancelled. Only the first chosen file is imported.
            string[] files = NGCommonDialogs.OpenConfiguration(null, "Rule files (*.ngrule;*.xml)|*.ngrule;*.xml", false);
            if (files == null)
            {
                return;
            }
            Dictionary<int, ADFRule> rules;
            GlobalEnumerations.IOReturnCodes result = ApplicationManager.GetManager().ImportADFRule(files[0], false, out rules);
            MessageDialog dialog = new MessageDialog();
            // Only RETURN_INVALID_DATA shows the error. Every other result is reported as a
            // successful import.
            dialog.SetMessageDialogType(result == GlobalEnumerations.IOReturnCodes.RETURN_INVALID_DATA ? GlobalEnumerations.MessageDialogType.InvalidRuleError : GlobalEnumerations.MessageDialogType.RuleImportSuccessful, files[0]);
            dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            dialog.ShowDialog();
            // The list is rebuilt whatever the result.
            ShowRules();
        }
    }
}
