/*
 * Checks plug-in import, plug-in selection, firmware comparison, configuration loading and saving,
 * and the typing of files given at start. Each test runs on its own TestEnvironment. Import and
 * Configuration are shorthands that write a file and return the import code or the file path.
 * Several tests read back through _Env.Reload(). The start-file test listens on the shared
 * NGEvents manager and always unhooks in finally.
 */
using System;
using System.IO;
using System.Linq;
using NGApplicationManager;
using NGSolutionGlobals;
using Xunit;
using Codes = NGSolutionGlobals.GlobalEnumerations.IOReturnCodes;
using States = NGSolutionGlobals.GlobalEnumerations.ScannerObjectStates;

namespace NGTests
{
    /// <summary>
    /// The plug-in and configuration jobs: importing plug-ins, the supported and latest plug-in,
    /// opening and saving configurations, and the files given at start.
    /// </summary>
    public class PlugInAndConfigurationTests : IDisposable
    {
        private readonly TestEnvironment _Env = new TestEnvironment();

        public void Dispose()
        {
            _Env.Dispose();
        }

        private Codes Import(string file)
        {
            // The firmware and name outputs are discarded; callers only need the return code.
            string firmware = "", name = "";
            return _Env.Manager.ImportPlugin(file, ref firmware, ref name);
        }

        private string Configuration(string name, string model, string firmware, string parameters)
        {
            // Every configuration gets the name Shop and a notes element, so only the model,
            // firmware and parameters vary between tests.
            return _Env.Write(name, "<configuration name='Shop' model='" + model + "' firmware='" + firmware + "'><notes>n</notes>" + parameters + "</configuration>");
        }

        [Fact]
        public void ImportPluginCopiesItAndGivesFirmwareAndName()
        {
            string firmware = "", name = "";
            Assert.Equal(Codes.IORcSuccess, _Env.Manager.ImportPlugin(_Env.WritePlugin("DS1", "1.0"), ref firmware, ref name));
            Assert.Equal("1.0", firmware);
            Assert.Equal("DS1", name);
            Assert.Single(_Env.Reload().GetPlugIns());
        }

        [Fact]
        public void ImportPluginErrorCodes()
        {
            string plugin = _Env.WritePlugin("DS1", "1.0");
            Assert.Equal(Codes.IORcSuccess, Import(plugin));
            // Importing the same file a second time is expected to give IORcImportAlreadyImported.
            Assert.Equal(Codes.IORcImportAlreadyImported, Import(plugin));
            Assert.Equal(Codes.IORcFileOpenFailed, Import(Path.Combine(_Env.Root, "missing.ngplugin")));
            // A readable file whose root is not a plug-in is reported as corrupt, not as an open
            // failure.
            Assert.Equal(Codes.IOReturnCodeFileCorrupt, Import(_Env.Write("bad.ngplugin", "<configuration model='DS1'/>")));
            string other = _Env.WritePlugin("DS2", "1.0");
            // Holding the file open with FileShare.None makes the import's own open fail, which is
            // expected to map to IORcOpenFailedDeviceLocked.
            using (File.Open(other, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(Codes.IORcOpenFailedDeviceLocked, Import(other));
            }
        }

        [Fact]
        public void ImportPluginThatCannotBeWritten()
        {
            string plugins = Path.Combine(_Env.Root, "appdata", "NGMasterPresenation", "Plugins");
            Directory.CreateDirectory(Path.GetDirectoryName(plugins));
            // A plain file sits where the Plugins folder would be created, so creating that folder
            // fails; this is expected as IORcOpenCreateFailed.
            File.WriteAllText(plugins, "a file where the folder belongs");
            Assert.Equal(Codes.IORcOpenCreateFailed, Import(_Env.WritePlugin("DS1", "1.0")));
        }

        [Fact]
        public void LatestAndSupportedPlugIn()
        {
            _Env.Import("DS1", "1.2");
            // 1.10 must win over 1.2, so firmware is compared part by part as numbers (10 against
            // 2), not as text.
            _Env.Import("DS1", "1.10");
            _Env.Import("DS2", "3.0");
            Assert.Equal("1.10", _Env.Manager.GetLatestPlugIn("DS1").Firmware);
            Assert.False(_Env.Manager.GetLatestPlugIn("XX").IsAvailable);
            _Env.WriteDevice("a", "id='1' model='DS1' serial='A' firmware='1.2'");
            // Scanner a runs 1.2, which has a plug-in, and scanner b runs 9.9, which has none.
            // Both report the model's latest, 1.10, but only a gets a supported plug-in.
            _Env.WriteDevice("b", "id='2' model='DS1' serial='B' firmware='9.9'");
            System.Collections.Generic.List<RSMScanner> scanners;
            _Env.Manager.RSMControl.GetLocalScanners(out scanners);
            Assert.All(scanners, s => Assert.Equal("1.10", s.LatestPlugIn.Firmware));
            Assert.True(_Env.Manager.GetSupportedPlugin(scanners[0]).IsAvailable);
            Assert.Equal("1.2", _Env.Manager.GetSupportedPlugin(scanners[0]).Firmware);
            Assert.False(_Env.Manager.GetSupportedPlugin(scanners[1]).IsAvailable);
            string firmware = "", name = "";
            // After a plug-in whose version list names both 1.2 and 1.3 is imported, 1.3 is
            // expected as the supported plug-in for the scanner running 1.2.
            _Env.Manager.ImportPlugin(_Env.Write("lists.ngplugin", "<plugin model='DS1' firmware='1.3'><version firmware='1.2' capability='BOTH'/><version firmware='1.3' capability='BOTH'/></plugin>"), ref firmware, ref name);
            Assert.Equal("1.3", _Env.Manager.GetSupportedPlugin(scanners[0]).Firmware);
        }

        /// <summary>
        /// The result describes b compared with a. 1.10 against 1.9 is OLDER because 10 is greater
        /// than 9. 1.2 against 1.2.1 is NEWER because the longer version counts as later. R01
        /// against R02 is NEWER.
        /// </summary>
        [Theory]
        [InlineData("1.2", "1.3", GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)]
        [InlineData("1.10", "1.9", GlobalEnumerations.FirmwareCompareReturnCodes.OLDER)]
        [InlineData("TA-005-R01", "TA-005-R01", GlobalEnumerations.FirmwareCompareReturnCodes.SAME)]
        [InlineData("1.2", "1.2.1", GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)]
        [InlineData("1.2.1", "1.2", GlobalEnumerations.FirmwareCompareReturnCodes.OLDER)]
        [InlineData("TA-005-R01", "TA-005-R02", GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)]
        public void CompareFirmwarePartByPart(string a, string b, GlobalEnumerations.FirmwareCompareReturnCodes expected)
        {
            Assert.Equal(expected, _Env.Manager.CompareFirmware(a, b));
        }

        [Fact]
        public void GetScannerStates()
        {
            _Env.Import("DS1", "1.2");
            string parameters = "<parameter id='1' value='0'/>";
            // The states in turn: a missing file, a file that is not a configuration, a file that
            // is not XML, a model with no plug-in, and a parameter id the plug-in does not define.
            Assert.Equal(States.FileNotFoundError, _Env.Manager.GetScanner(Path.Combine(_Env.Root, "none.ngconfig")).State);
            Assert.Equal(States.ScannerExceptionError, _Env.Manager.GetScanner(_Env.Write("x.ngconfig", "<plugin/>")).State);
            Assert.Equal(States.ScannerExceptionError, _Env.Manager.GetScanner(_Env.Write("y.ngconfig", "{")).State);
            Assert.Equal(States.PluginNotFoundError, _Env.Manager.GetScanner(Configuration("p.ngconfig", "DS9", "1.2", parameters)).State);
            Assert.Equal(States.ScannerErrorLoading, _Env.Manager.GetScanner(Configuration("l.ngconfig", "DS1", "1.2", "<parameter id='77' value='0'/>")).State);
            // The only plug-in is 1.2. A configuration for 1.5 sees an older plug-in but still
            // loads as Valid; one for 1.0 sees a newer plug-in.
            Scanner older = _Env.Manager.GetScanner(Configuration("o.ngconfig", "DS1", "1.5", parameters));
            Assert.Equal(States.Valid, older.State);
            Assert.Equal(GlobalEnumerations.PluginStates.OlderPluginAvailable, older.PluginState);
            Assert.Equal(GlobalEnumerations.PluginStates.NewerPluginAvailable, _Env.Manager.GetScanner(Configuration("n.ngconfig", "DS1", "1.0", parameters)).PluginState);
            // Only the two configurations that loaded enter the recent files, newest first; the
            // failed loads are not added.
            Assert.Equal(new[] { "n.ngconfig", "o.ngconfig" }, _Env.Manager.GetRecentFiles().Select(f => Path.GetFileName(f.FilenameWithPath)));
        }

        [Fact]
        public void ConfigurationSavedReadBackAndAddedToRecentFiles()
        {
            _Env.Import("DS1", "1.2");
            Scanner configuration = _Env.Manager.NewConfiguration(_Env.Manager.GetLatestPlugIn("DS1"), "Untitled1");
            configuration.ConfigName = "Front desk";
            configuration.Notes = "by the door";
            // Parameters[1] is the second parameter, id 2, named Illumination. The read-back shows
            // it saved as 1, and id 1 keeps the value 1 it had.
            configuration.Parameters[1].Value = "1";
            string path = Path.Combine(_Env.Root, "front.ngconfig");
            _Env.Manager.SaveConfiguration(configuration, path);
            Scanner read = _Env.Reload().GetScanner(path);
            Assert.Equal(States.Valid, read.State);
            // Saved against plug-in 1.2 and read against the same plug-in, the configuration reads
            // back as Current.
            Assert.Equal(GlobalEnumerations.PluginStates.Current, read.PluginState);
            Assert.Equal(new[] { "Front desk", "by the door", "DS1", "1.2" }, new[] { read.ConfigName, read.Notes, read.Model, read.Firmware });
            Assert.Equal(new[] { "1=1", "2=1" }, read.Parameters.Select(p => p.Id + "=" + p.Value));
            Assert.Equal("Illumination", read.Parameters[1].Name);
            Assert.Equal(path, _Env.Manager.GetRecentFiles()[0].FilenameWithPath);
        }

        [Fact]
        public void FilesGivenAtStartGetTheirTypeAndCheck()
        {
            _Env.Import("DS1", "1.2");
            FileClickedEventArgs raised = null;
            // Only the last raised args are kept, so each check relies on FileClicked raising the
            // event before it returns.
            EventHandler<FileClickedEventArgs> handler = (s, e) => raised = e;
            NGEvents.GetManager().FileClickedEvent += handler;
            try
            {
                Action<string, GlobalEnumerations.FileTypes, Codes> check = (file, type, code) =>
                {
                    NGEvents.GetManager().FileClicked(file);
                    Assert.Equal(file, raised.Filename);
                    Assert.Equal(type, raised.Type);
                    Assert.Equal(code, raised.IOCode);
                };
                check(Configuration("ok.ngconfig", "DS1", "1.2", ""), GlobalEnumerations.FileTypes.ConfigFile, Codes.IORcSuccess);
                check(_Env.Write("bad.ngconfig", "<x/>"), GlobalEnumerations.FileTypes.ConfigFile, Codes.RETURN_VALIDATION_ERROR);
                // The type follows the extension: .ngstage is FlashDrive, .ngrule RuleFile, .xml
                // XmlFile, .ngstat StatFile and anything else InvalidFile. Of these, only the bad
                // configuration, staging and plug-in files are expected to fail validation.
                check(_Env.Write("bad.ngstage", "<x/>"), GlobalEnumerations.FileTypes.FlashDrive, Codes.RETURN_VALIDATION_ERROR);
                check(_Env.WritePlugin("DS2", "1.0"), GlobalEnumerations.FileTypes.PluginFile, Codes.IORcSuccess);
                check(_Env.Write("bad.ngplugin", "<x/>"), GlobalEnumerations.FileTypes.PluginFile, Codes.RETURN_VALIDATION_ERROR);
                check(_Env.Write("r.ngrule", "<rules/>"), GlobalEnumerations.FileTypes.RuleFile, Codes.IORcSuccess);
                check(_Env.Write("r.xml", "<rules/>"), GlobalEnumerations.FileTypes.XmlFile, Codes.IORcSuccess);
                check(_Env.Write("s.ngstat", "<statistics/>"), GlobalEnumerations.FileTypes.StatFile, Codes.IORcSuccess);
                check(_Env.Write("s.txt", "text"), GlobalEnumerations.FileTypes.InvalidFile, Codes.IORcSuccess);
            }
            finally
            {
                // Unhooked in finally so that a failed assertion does not leave the handler on the
                // shared manager.
                NGEvents.GetManager().FileClickedEvent -= handler;
            }
        }
    }
}
