/*
 * Edits a staging package in a tab: ucRules shows the package's rules and txtName shows its name.
 * An edit in either clears IsSaved on this view and on the package's GlobalData. A name edit also
 * raises StagPackageNameChanged with TabGUID so the host can retitle the tab. Saving asks for a
 * folder, preselecting the USB disk when exactly one is found, and passes the package and folder
 * to ApplicationManager.SaveStagingFiles. Only a successful save sets IsSaved and stores the
 * folder as PackageFileName.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NGApplicationManager;
using NGDialogs;
using NGSolutionGlobals;

namespace NGStagingFlashDriveView
{
    /// <summary>
    /// A staging package: rules as in an SMS package, saved as one .ngstage file per rule onto a
    /// flash drive or folder.
    /// </summary>
    public partial class SFDMasterView : UserControl
    {
        public delegate void UpdateTabHeaderDelegate(Guid GUID, string name);
        public event UpdateTabHeaderDelegate StagPackageNameChanged;
        public delegate void RefreshRecentFileDelegate();
        public event RefreshRecentFileDelegate RefreshRecentFiles;

        /// <summary>
        /// Set while Loaded copies the package name into txtName, so txtName_TextChanged does not
        /// take that text for a user edit.
        /// </summary>
        private bool _Showing;

        public SMSPackage Staging_Package { get; private set; }
        public bool IsSaved { get; set; }
        public Guid TabGUID { get; set; }
        public string PackageFileName { get; set; }

        public SFDMasterView()
            : this(new SMSPackage())
        {
        }

        public SFDMasterView(SMSPackage package)
        {
            InitializeComponent();
            Staging_Package = package;
            // Any change reported by the rules control marks both this view and the package data
            // unsaved.
            ucRules.Changed += (s, e) =>
            {
                IsSaved = false;
                Staging_Package.GlobalData.IsSaved = false;
            };
            Loaded += (s, e) =>
            {
                _Showing = true;
                txtName.Text = Staging_Package.Name;
                _Showing = false;
            };
            // The rules are shown at construction, but the name is filled only on Loaded.
            ucRules.Show(package);
        }

        public void AddRule_Click()
        {
            // If AddRule raises Changed, that handler clears both flags; only the package's flag
            // is put back here, so the view's own IsSaved stays false.
            bool saved = Staging_Package.GlobalData.IsSaved;
            ucRules.AddRule();
            Staging_Package.GlobalData.IsSaved = saved;
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text equal to the current name is also ignored, so setting the same value does not
            // mark the package unsaved.
            if (!_Showing && txtName.Text != Staging_Package.Name)
            {
                Staging_Package.Name = txtName.Text;
                IsSaved = false;
                Staging_Package.GlobalData.IsSaved = false;
                StagPackageNameChanged?.Invoke(TabGUID, txtName.Text);
            }
        }

        /// <summary>
        /// Asks for the flash drive or folder and writes one staging file per rule there; says
        /// whether it saved.
        /// </summary>
        public bool SaveStagingPackageToFlashDrive()
        {
            string[] drives = NGCommonDialogs.getLogicalUsbDisks();
            // A drive is preselected only when exactly one USB disk is reported; none, several or
            // a null list give null.
            string folder = NGCommonDialogs.ImportConfig(GlobalEnumerations.StagingStorageType.ExtMedia, drives != null && drives.Length == 1 ? drives[0] : null, true,
                "Select the staging flash drive or a folder for the staging files", ApplicationManager.GetManager().MainWindowObject as Window);
            // With no folder returned, nothing is written and IsSaved and PackageFileName keep
            // their values.
            if (folder == null)
            {
                return false;
            }
            try
            {
                List<string> written = ApplicationManager.GetManager().SaveStagingFiles(Staging_Package, folder);
                MessageBox.Show(written.Count + " staging file(s) were written to " + folder + ".");
            }
            catch (Exception e)
            {
                // A failed write shows the message and leaves IsSaved and PackageFileName as they
                // were.
                MessageBox.Show("The staging files could not be written: " + e.Message);
                return false;
            }
            IsSaved = true;
            PackageFileName = folder;
            return true;
        }

        private void btnAddRule_Click(object sender, RoutedEventArgs e)
        {
            // Unlike AddRule_Click, this leaves the Changed handler free to mark the package
            // unsaved.
            ucRules.AddRule();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveStagingPackageToFlashDrive();
        }
    }
}
