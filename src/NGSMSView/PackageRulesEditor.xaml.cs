/*
 * Builds one editable row per rule of the shown package and writes each edit straight into the
 * SMSRule behind that row. Show must come before AddRule, because AddRule adds to the shown
 * package's rule list. Every edit passes through Update, which applies it and raises Changed only
 * when the value really differs. Adding and removing rows raise Changed as well.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGDialogs;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGSMSView
{
    /// <summary>
    /// Edits a package's rules: each names a scanner model (from the imported plug-ins), a
    /// configuration file and a firmware. Changed is raised on every change.
    /// </summary>
    public partial class PackageRulesEditor : UserControl
    {
        private SMSPackage _Package;

        public event EventHandler Changed;

        public PackageRulesEditor()
        {
            InitializeComponent();
        }

        public void Show(SMSPackage package)
        {
            _Package = package;
            // Old rows are dropped, so showing another package leaves none of the previous one
            // behind.
            spRules.Children.Clear();
            foreach (SMSRule rule in package.Rules)
            {
                spRules.Children.Add(MakeRow(rule));
            }
        }

        public void AddRule()
        {
            SMSRule rule = new SMSRule();
            _Package.Rules.Add(rule);
            spRules.Children.Add(MakeRow(rule));
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private Grid MakeRow(SMSRule rule)
        {
            Grid row = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            // NaN marks the column that takes the remaining width as a star; the other columns
            // have fixed widths.
            foreach (double width in new[] { 140.0, double.NaN, 30.0, 170.0, 70.0 })
            {
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = double.IsNaN(width) ? new GridLength(1, GridUnitType.Star) : new GridLength(width) });
            }
            // The model list holds each imported plug-in model once, sorted. Because it is
            // editable, it also accepts a model typed by hand.
            ComboBox model = new ComboBox { ItemsSource = ApplicationManager.GetManager().GetPlugIns().Select(p => p.Model).Distinct().OrderBy(m => m).ToList(), Text = rule.Model, IsEditable = true, Margin = new Thickness(0, 0, 4, 0) };
            TextBox configuration = new TextBox { Text = rule.Configuration, Margin = new Thickness(0, 0, 4, 0) };
            Button browse = new Button { Content = "...", Margin = new Thickness(0, 0, 4, 0) };
            ComboBox firmware = new ComboBox { IsEditable = true, Text = rule.Firmware, Margin = new Thickness(0, 0, 4, 0) };
            Button remove = new Button { Content = "Remove" };
            // The firmware choices are the version keys of every plug-in of the rule's model, plus
            // each plug-in's own Firmware, without repeats; for example, keys A and B with
            // Firmware B give A, B. This runs again whenever the model changes.
            Action fillFirmware = () => firmware.ItemsSource = ApplicationManager.GetManager().GetPlugIns().Where(p => p.Model == rule.Model)
                .SelectMany(p => p.ScannerPlugInVersionList.Keys.Concat(new[] { p.Firmware })).Distinct().ToList();
            // Items and texts are set before any handler is attached, so building a row raises no
            // Changed.
            fillFirmware();
            Action<string> setModel = chosen => Update(() =>
            {
                rule.Model = chosen;
                fillFirmware();
            }, chosen != null && chosen != rule.Model);
            // A pick from the list arrives through SelectionChanged and typed text through
            // LostFocus. A null pick, or the same model again, changes nothing.
            model.SelectionChanged += (s, e) => setModel(model.SelectedItem as string);
            model.LostFocus += (s, e) => setModel(model.Text);
            // Browse sets configuration.Text, so a file chosen there reaches the rule through this
            // handler.
            configuration.TextChanged += (s, e) => Update(() => rule.Configuration = configuration.Text, rule.Configuration != configuration.Text);
            firmware.LostFocus += (s, e) => Update(() => rule.Firmware = firmware.Text, rule.Firmware != firmware.Text);
            firmware.SelectionChanged += (s, e) => Update(() => rule.Firmware = (string)firmware.SelectedItem, firmware.SelectedItem != null && (string)firmware.SelectedItem != rule.Firmware);
            browse.Click += (s, e) =>
            {
                string[] files = NGCommonDialogs.OpenConfiguration(ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                    ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/filter"), false);
                if (files != null)
                {
                    configuration.Text = files[0];
                }
            };
            remove.Click += (s, e) =>
            {
                _Package.Rules.Remove(rule);
                spRules.Children.Remove(row);
                Changed?.Invoke(this, EventArgs.Empty);
            };
            Control[] cells = { model, configuration, browse, firmware, remove };
            for (int i = 0; i < cells.Length; i++)
            {
                Grid.SetColumn(cells[i], i);
                row.Children.Add(cells[i]);
            }
            return row;
        }

        /// <summary>
        /// The caller works out the flag before the change is made, so it compares the new value
        /// with the old one.
        /// </summary>
        private void Update(Action change, bool changed)
        {
            if (changed)
            {
                change();
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
