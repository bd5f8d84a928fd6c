/*
 * Lets the user choose an RS232 port and read the scanner on it. A successful read finishes the
 * dialog with the SPCIScanner. A failed read leaves the dialog open with the status message, so
 * another port can be tried.
 */
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>Lists the RS232 ports and returns the SPCIScanner read on the chosen one.</summary>
    public partial class SerialPortContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;

        public SerialPortContent(ConfigPopupDialog dialog)
        {
            InitializeComponent();
            _Dialog = dialog;
            cbPorts.ItemsSource = ApplicationManager.GetManager().RSMControl.GetSerialPorts();
            cbPorts.SelectedIndex = 0;
            // Checked after preselecting the first port, so an empty list shows the status
            // message.
            if (cbPorts.Items.Count == 0)
            {
                txtStatus.Text = "No RS232 port has a scanner.";
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            string port = cbPorts.SelectedItem as string;
            if (port == null)
            {
                return;
            }
            SPCIScanner scanner;
            // The read runs on the UI thread, so the window does not respond until it returns.
            RSMStatus status = ApplicationManager.GetManager().RSMControl.ReadScannerOnPort(port, out scanner);
            if (status == RSMStatus.Ok)
            {
                _Dialog.Finish(scanner);
            }
            else
            {
                txtStatus.Text = "No scanner could be read on " + port + " (" + status + ").";
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
