using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using NGApplicationManager;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>One labelled barcode of a report.</summary>
    public class ReportBarcode
    {
        public string Label { get; set; }
        public string Data { get; set; }
        public ImageSource Image { get; set; }
    }

    /// <summary>
    /// A printable barcode report: a configuration's parameters (id=value), or one of the fixed
    /// reports that the settings list.
    /// </summary>
    public partial class ReportContent : UserControl
    {
        public ReportContent()
        {
            InitializeComponent();
        }

        /// <summary>One barcode per parameter of the configuration.</summary>
        public void ShowConfiguration(Scanner configuration)
        {
            txtTitle.Text = configuration.ConfigName;
            txtInstructions.Text = "Scan these barcodes in order to set up a " + configuration.Model + " scanner.";
            icBarcodes.ItemsSource = configuration.Parameters.Select(p => MakeBarcode(string.IsNullOrEmpty(p.Name) ? p.Id : p.Name, p.Id + "=" + p.Value)).ToList();
        }

        /// <summary>The fixed report that the settings give for a dialog type; its title, or null.</summary>
        public string ShowFixedReport(GlobalEnumerations.LoadDialogType type)
        {
            XmlElement report = ApplicationManager.GetManager().Resources.GetSettingElement("/appconfig/settings/reports/report[@type='" + type + "']");
            if (report == null)
            {
                txtTitle.Text = type.ToString();
                return null;
            }
            txtTitle.Text = report.GetAttribute("title");
            txtInstructions.Text = report.GetAttribute("instructions");
            List<ReportBarcode> barcodes = new List<ReportBarcode>();
            foreach (XmlElement barcode in report.SelectNodes("barcode"))
            {
                barcodes.Add(MakeBarcode(barcode.GetAttribute("label"), barcode.GetAttribute("data")));
            }
            icBarcodes.ItemsSource = barcodes;
            return txtTitle.Text;
        }

        private static ReportBarcode MakeBarcode(string label, string data)
        {
            ZXing.Presentation.BarcodeWriter writer = new ZXing.Presentation.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions { Height = 60, Margin = 10, PureBarcode = true }
            };
            ReportBarcode barcode = new ReportBarcode { Label = label, Data = data };
            try
            {
                barcode.Image = writer.Write(data);
            }
            catch (System.ArgumentException)
            {
                // A character the barcode type cannot encode: the row keeps its label and text.
            }
            return barcode;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(spReport, txtTitle.Text);
            }
        }
    }
}
