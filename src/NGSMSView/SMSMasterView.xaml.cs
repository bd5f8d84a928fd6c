/*
 * Shows one SMS package for editing, with its name in txtName and its rules in ucRules. Any change
 * clears both the view's IsSaved and the package's GlobalData.IsSaved. SaveSMSPackage writes the
 * package through the application manager and sets IsSaved again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGDialogs;
using NGSolutionGlobals;

namespace NGSMSView
{
    /// <summary>An SMS package: its name and rules, saved to an .ngsms file.</summary>
    public partial class SMSMasterView : UserControl
    {
        public delegate void UpdateTabHeaderDelegate(Guid GUID, string name);
        public event UpdateTabHeaderDelegate SMSPackageNameChanged;
        public delegate void RefreshRecentFileDelegate();
        public event RefreshRecentFileDelegate RefreshRecentFiles;

        private bool _Showing;

        public SMSPackage Sms_Package { get; private set; }
        public bool IsSaved { get; set; }
        public Guid TabGUID { get; set; }
        public string PackageFileName { get; set; }

        public SMSMasterView()
            : this(new SMSPackage())
        {
        }

        public SMSMasterView(SMSPackage package)
        {
            InitializeComponent();
            Sms_Package = package;
            // Rule edits made in the editor count as changes to the package.
            ucRules.Changed += (s, e) => MarkChanged();
            Loaded += (s, e) =>
            {
                // _Showing makes txtName_TextChanged ignore this assignment, so filling in the
                // name does not mark the package changed.
                _Showing = true;
                txtName.Text = Sms_Package.Name;
                _Showing = false;
            };
            ucRules.Show(package);
        }

        private void MarkChanged()
        {
            IsSaved = false;
            Sms_Package.GlobalData.IsSaved = false;
        }

        public void AddRule_Click()
        {
            // AddRule raises Changed, which clears GlobalData.IsSaved. Restoring it keeps the
            // package's flag as it was, while the view's IsSaved stays cleared.
            bool saved = Sms_Package.GlobalData.IsSaved;
            ucRules.AddRule();
            Sms_Package.GlobalData.IsSaved = saved;
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_Showing && txtName.Text != Sms_Package.Name)
            {
                Sms_Package.Name = txtName.Text;
                MarkChanged();
                // The header is found by the GUID of the tab that holds this view.
                SMSPackageNameChanged?.Invoke(TabGUID, txtName.Text);
            }
        }

        /// <summary>Saves the package (asking for a file when untitled); says whether it saved.</summary>
        public bool SaveSMSPackage()
        {
            string path = Sms_Package.FileName;
            // An empty or relative file name counts as untitled, so the user is asked for a path,
            // with the package name plus .ngsms proposed. Cancelling returns false.
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
            {
                path = NGCommonDialogs.SaveFile("Save SMS Package", ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/smspackage/location"),
                    ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/smspackage/filter"), Sms_Package.Name + ".ngsms");
                if (path == null)
                {
                    return false;
                }
            }
            try
            {
                ApplicationManager.GetManager().SaveSMSPackage(Sms_Package, path);
            }
            catch (Exception e)
            {
                // A failed save is shown to the user and leaves IsSaved and PackageFileName
                // unchanged.
                MessageBox.Show("The SMS package could not be saved: " + e.Message);
                return false;
            }
            IsSaved = true;
            PackageFileName = path;
            RefreshRecentFiles?.Invoke();
            return true;
        }

        private void btnAddRule_Click(object sender, RoutedEventArgs e)
        {
            ucRules.AddRule();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveSMSPackage();
        }
    }
}
