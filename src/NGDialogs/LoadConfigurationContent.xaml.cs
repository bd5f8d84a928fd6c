/*
 * Loads the configuration held by a FindScannerFlow onto attached scanners. The constructor lists
 * only local scanners of the same model whose BluetoothState is at most 1. Load sends the
 * configuration to each selected scanner in turn on the UI thread and writes one result line per
 * scanner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// Lists the attached scanners of the configuration's model; Load writes the configuration's
    /// parameters to each chosen one and reports each result.
    /// </summary>
    public partial class LoadConfigurationContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        private readonly FindScannerFlow _Flow;

        public LoadConfigurationContent(ConfigPopupDialog dialog, FindScannerFlow flow)
        {
            InitializeComponent();
            _Dialog = dialog;
            _Flow = flow;
            txtConfiguration.Text = "Load " + flow.ScannerObject.ConfigName + " onto these " + flow.ScannerObject.Model + " scanners:";
            List<RSMScanner> scanners;
            // If the scanner query does not return Ok, the list stays empty and the note below is
            // shown.
            if (ApplicationManager.GetManager().RSMControl.GetLocalScanners(out scanners) == RSMStatus.Ok)
            {
                lbScanners.ItemsSource = scanners.Where(s => s.Model == flow.ScannerObject.Model && s.BluetoothState <= 1).ToList();
            }
            if (lbScanners.Items.Count == 0)
            {
                lbResults.Items.Add("No attached scanner of this model.");
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Clearing also removes the "No attached scanner" note, so results start fresh on each
            // click.
            lbResults.Items.Clear();
            // The selection is copied first, so the loop does not enumerate the live SelectedItems
            // collection. A failed load is only reported and does not stop the remaining scanners.
            foreach (RSMScanner scanner in lbScanners.SelectedItems.Cast<RSMScanner>().ToList())
            {
                RSMStatus status = ApplicationManager.GetManager().RSMControl.LoadConfiguration(_Flow.ScannerObject, scanner);
                lbResults.Items.Add(scanner.Model + " " + scanner.SerialNumber + ": " + (status == RSMStatus.Ok ? "loaded" : "failed (" + status + ")"));
            }
        }

        private void btnDSL_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish("DSL");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
