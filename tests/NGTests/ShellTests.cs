/*
 * Tests the application manager's shell services: setting lookup in the copied appconfig.xml,
 * preferences, the recent-file list, window placement, version text, vendor texts and help
 * screens. Persistence is checked by saving and then calling Reload, which builds a new manager
 * over the same folders, as a program restart would. The help test changes static NGHelpProvider
 * state, so it removes the screens it added before it ends.
 */
using System;
using System.IO;
using System.Linq;
using NGApplicationManager;
using NGHelp;
using NGSolutionGlobals;
using Xunit;

namespace NGTests
{
    /// <summary>
    /// The shell's jobs: settings, preferences, recent files, window info, the About box's version
    /// and vendor texts, and help.
    /// </summary>
    public class ShellTests : IDisposable
    {
        private readonly TestEnvironment _Env = new TestEnvironment();

        public void Dispose()
        {
            _Env.Dispose();
        }

        [Fact]
        public void SettingNodeExpandsVariablesAndMissingNodeIsNull()
        {
            // The setting holds an environment-variable reference; since APPDATA points under
            // Root, the expanded path must start there and keep no percent sign.
            string location = _Env.Manager.Resources.GetSettingNode("/appconfig/settings/file/statistics/location");
            Assert.StartsWith(Path.Combine(_Env.Root, "appdata"), location);
            Assert.DoesNotContain("%", location);
            // A path with no node gives null rather than an empty string or an exception.
            Assert.Null(_Env.Manager.Resources.GetSettingNode("/appconfig/settings/nothing"));
        }

        [Fact]
        public void PreferenceDefaultsAndSavedValueReadBackByNewLoad()
        {
            Assert.True(_Env.Manager.Resources.Preferences.Count > 0);
            // The default for this preference id comes from the shipped settings.
            Assert.Equal("1", _Env.Manager.Resources.PreferenceGet("100200"));
            _Env.Manager.Resources.PreferenceSet("100200", "0");
            // Without SaveUserData the reloaded manager would read the default value again.
            _Env.Manager.SaveUserData();
            Assert.Equal("0", _Env.Reload().Resources.PreferenceGet("100200"));
        }

        [Fact]
        public void RecentFilesNewestFirstKeepMaximumAndDelete()
        {
            // Adds twelve distinct files, c0 to c11, each becoming the newest entry.
            for (int i = 0; i < 12; i++)
            {
                _Env.Manager.AddToRecentFileList(Path.Combine(_Env.Root, "c" + i + ".ngconfig"), GlobalEnumerations.FileTypes.ConfigFile);
            }
            // Adding c5 again moves it to the front instead of adding a second entry.
            _Env.Manager.AddToRecentFileList(Path.Combine(_Env.Root, "c5.ngconfig"), GlobalEnumerations.FileTypes.ConfigFile);
            var recent = _Env.Reload().GetRecentFiles();
            // The list is capped at ten: c5, c11, c10, c9, c8, c7, c6, c4, c3, c2, so c1 and c0
            // are dropped.
            Assert.Equal(10, recent.Count);
            Assert.Equal(new[] { "c5", "c11", "c10" }, recent.Take(3).Select(f => Path.GetFileNameWithoutExtension(f.FilenameWithPath)));
            // Deleting goes by the entry object, and the removal survives a reload.
            _Env.Manager.DeleteFromRecentFileList(recent[0]);
            Assert.DoesNotContain(_Env.Reload().GetRecentFiles(), f => f.FilenameWithPath.EndsWith("c5.ngconfig"));
        }

        [Fact]
        public void WindowInfoSavedReadBackAndFirstRunOnlyOnFirstLoad()
        {
            double top, left, height, width;
            short state;
            // On fresh user data this is the first run and no window placement is saved yet, so
            // GetWindowInfo returns false.
            Assert.True(_Env.Manager.IsFirstRun());
            Assert.False(_Env.Manager.GetWindowInfo(out top, out left, out height, out width, out state));
            _Env.Manager.SaveWindowInfo(10, 20, 600, 800, 2);
            ApplicationManager next = _Env.Reload();
            Assert.False(next.IsFirstRun());
            Assert.True(next.GetWindowInfo(out top, out left, out height, out width, out state));
            // The short state is widened to double so all five values compare in one assertion.
            Assert.Equal(new double[] { 10, 20, 600, 800, 2 }, new double[] { top, left, height, width, state });
        }

        [Fact]
        public void VersionBuildAndBetaFlag()
        {
            // The version number text is the first three parts of the version and the build number
            // is the fourth.
            _Env.Manager.ProgramVersion = new Version(2, 1, 3, 44);
            Assert.Equal("2.1.3", _Env.Manager.GetApplicationVersionNumber());
            Assert.Equal("44", _Env.Manager.GetApplicationBuildNumber());
            Assert.False(_Env.Manager.IsBeta());
            string settings = Path.Combine(_Env.ProgramFolder, "appconfig.xml");
            // The Replace only acts if the shipped file holds exactly this beta element; otherwise
            // the file is unchanged and the assertion after the reload fails.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<beta>0</beta>", "<beta>1</beta>"));
            Assert.True(_Env.Reload().IsBeta());
        }

        [Fact]
        public void VendorTextsOnlyWithVendorFolder()
        {
            Assert.False(_Env.Manager.IsOEM);
            Assert.Null(_Env.Manager.GetVendorText("product-name"));
            // IsOEM turns true without a Reload, so the manager looks for the vendor folder each
            // time it is asked.
            _Env.Write("program/Vendor/vendor.xml", "<vendor><text key='product-name'>Acme Setup</text><text key='copyright'>(c) Acme</text></vendor>");
            Assert.True(_Env.Manager.IsOEM);
            Assert.Equal("Acme Setup", _Env.Manager.GetVendorText("product-name"));
            Assert.Equal("(c) Acme", _Env.Manager.GetVendorText("copyright"));
        }

        [Fact]
        public void HelpScreensShiftOnRemoveAndDefaultToStart()
        {
            NGHelpProvider.AddTabScreen(1, HelpScreenState.DataView);
            NGHelpProvider.AddTabScreen(2, HelpScreenState.ConfigandStatEnGroup);
            NGHelpProvider.AddTabScreen(3, HelpScreenState.DiscoveredScannerList);
            // Removing tab 2 moves tab 3's screen down to tab 2; tab 3, now empty, and tab 0,
            // never added, both fall back to StartTab.
            NGHelpProvider.RemoveTabScreen(2);
            Assert.Equal(HelpScreenState.DataView, NGHelpProvider.GetTabScreen(1));
            Assert.Equal(HelpScreenState.DiscoveredScannerList, NGHelpProvider.GetTabScreen(2));
            Assert.Equal(HelpScreenState.StartTab, NGHelpProvider.GetTabScreen(3));
            Assert.Equal(HelpScreenState.StartTab, NGHelpProvider.GetTabScreen(0));
            // The page for a screen must exist in the help folder beside the test binaries.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", NGHelpProvider.PageOf(NGHelpProvider.GetTabScreen(2)))));
            // Removes the two screens left, now on tabs 2 and 1, so the static list is empty for
            // other tests.
            NGHelpProvider.RemoveTabScreen(2);
            NGHelpProvider.RemoveTabScreen(1);
        }
    }
}
