/*
 * Shows one check box per stored preference, checked when its value is "1". OK writes every box
 * back as "1" or "0" and saves the user data before finishing the dialog with true. Cancel
 * finishes with null and writes nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;

namespace NGDialogs
{
    /// <summary>
    /// Each preference, a 0/1 flag, as a check box; OK saves them to the user's data.
    /// </summary>
    public partial class PreferencesContent : UserControl
    {
        private readonly ConfigPopupDialog _Dialog;
        /// <summary>
        /// Maps each preference Id to its check box, so OK can write the values back under the same
        /// keys.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _Editors = new Dictionary<string, CheckBox>();

        public PreferencesContent(ConfigPopupDialog dialog)
        {
            InitializeComponent();
            _Dialog = dialog;
            foreach (Preference preference in ApplicationManager.GetManager().Resources.Preferences.Values)
            {
                // Any stored value other than "1" shows as unchecked, and OK will then save it as
                // "0".
                CheckBox editor = new CheckBox { Content = preference.Name, IsChecked = preference.Value == "1", Margin = new Thickness(0, 0, 0, 6) };
                spPreferences.Children.Add(editor);
                _Editors[preference.Id] = editor;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            foreach (KeyValuePair<string, CheckBox> editor in _Editors)
            {
                // IsChecked is a nullable bool, so an undetermined box is saved as "0". Every
                // preference is written, whether or not it changed.
                manager.Resources.PreferenceSet(editor.Key, editor.Value.IsChecked == true ? "1" : "0");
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
