using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;

namespace NGDialogs
{
    /// <summary>
    /// Each preference with its value to change (a check box for a 0/1 value); OK saves them
    /// to the user's data.
    /// </summary>
    public partial class PreferencesContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        private readonly Dictionary<string, Control> _Editors = new Dictionary<string, Control>();

        public PreferencesContent(ConfigPopupDialog dialog)
        {
            InitializeComponent();
            _Dialog = dialog;
            foreach (Preference preference in ApplicationManager.GetManager().Resources.Preferences.Values)
            {
                bool isFlag = (preference.Default == "0" || preference.Default == "1") && (preference.Value == "0" || preference.Value == "1");
                Control editor = isFlag
                    ? (Control)new CheckBox { Content = preference.Name, IsChecked = preference.Value == "1", Margin = new Thickness(0, 0, 0, 6) }
                    : new TextBox { Text = preference.Value, Margin = new Thickness(0, 0, 0, 6) };
                if (!isFlag)
                {
                    spPreferences.Children.Add(new TextBlock { Text = preference.Name });
                }
                spPreferences.Children.Add(editor);
                _Editors[preference.Id] = editor;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            foreach (KeyValuePair<string, Control> editor in _Editors)
            {
                CheckBox check = editor.Value as CheckBox;
                manager.Resources.PreferenceSet(editor.Key, check != null ? (check.IsChecked == true ? "1" : "0") : ((TextBox)editor.Value).Text);
            }
            manager.SaveUserData();
            _Dialog.Finish(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Dialog.Finish(null);
        }
    }
}
