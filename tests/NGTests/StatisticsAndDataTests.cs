/*
 * Tests statistics reading and saving, the statistics and data view selections, stat file
 * discovery and rule import, against two fake DS1 scanners whose device files hold counters and
 * scans. Statistics files are plain XML written by the test; whether they open as valid depends on
 * their root element and on an imported plugin for the scanner's model and firmware. Reading a
 * scanner's statistics or selecting it in the data view marks it as selected until it is released,
 * and the selection checks take a ScannerEx, built from an RSMScanner by Ex().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NGSolutionGlobals;
using Xunit;
using States = NGSolutionGlobals.GlobalEnumerations.ScannerObjectStates;

namespace NGTests
{
    /// <summary>The statistics, data view and data formatting library jobs.</summary>
    public class StatisticsAndDataTests : IDisposable
    {
        private readonly TestEnvironment _Env = new TestEnvironment();

        public StatisticsAndDataTests()
        {
            // A1 has a Decodes count of 12 and two scans in order; B2 has 3 and one scan, so any
            // result from B2 would show in the assertions.
            _Env.WriteDevice("a", "id='1' model='DS1' serial='A1' firmware='1.0'", "<counter name='Decodes' value='12'/><scan>first</scan><scan>second</scan>");
            _Env.WriteDevice("b", "id='2' model='DS1' serial='B2' firmware='1.0'", "<counter name='Decodes' value='3'/><scan>other</scan>");
        }

        public void Dispose()
        {
            _Env.Dispose();
        }

        /// <summary>
        /// Unlike ScannerTests this does not assert the status, so a driver failure shows as an
        /// exception from Single.
        /// </summary>
        private RSMScanner Scanner(string serial)
        {
            List<RSMScanner> scanners;
            _Env.Manager.RSMControl.GetLocalScanners(out scanners);
            return scanners.Single(s => s.SerialNumber == serial);
        }

        private static ScannerEx Ex(RSMScanner scanner)
        {
            // Only the model, serial number and firmware are taken from the scanner; the other
            // string arguments are empty and the flag false.
            return new ScannerEx(scanner.Model, "", "", scanner.SerialNumber, "", scanner.Firmware, false);
        }

        [Fact]
        public void StatisticsFileStates()
        {
            StatScanner stats;
            // A missing file gives FileNotFoundError, while both XML with another root and text
            // that is not XML give FileIsNotSTATISTICSFile.
            Assert.Equal(States.FileNotFoundError, _Env.Manager.GetScannerStatistics(Path.Combine(_Env.Root, "none.ngstat"), out stats));
            Assert.Equal(States.FileIsNotSTATISTICSFile, _Env.Manager.GetScannerStatistics(_Env.Write("c.ngstat", "<configuration/>"), out stats));
            Assert.Equal(States.FileIsNotSTATISTICSFile, _Env.Manager.GetScannerStatistics(_Env.Write("t.ngstat", "text"), out stats));
            string file = _Env.Write("s.ngstat", "<statistics model='DS1' serial='A1' firmware='1.0'><counter name='Decodes' value='12'/></statistics>");
            // The file is well formed, but with no DS1 1.0 plugin it fails with
            // PluginNotFoundError, and failed opens are not added to the recent files.
            Assert.Equal(States.PluginNotFoundError, _Env.Manager.GetScannerStatistics(file, out stats));
            Assert.Empty(_Env.Manager.GetRecentFiles());
            _Env.Import("DS1", "1.0");
            // With the plugin imported the same file is Valid, counts as already saved, and is
            // added to the recent files as a StatFile.
            Assert.Equal(States.Valid, _Env.Manager.GetScannerStatistics(file, out stats));
            Assert.True(stats.IsSavedToPC);
            Assert.Equal("Decodes=12", stats.Counters.Select(c => c.Key + "=" + c.Value).Single());
            Assert.Equal(GlobalEnumerations.FileTypes.StatFile, _Env.Manager.GetRecentFiles().Single().Type);
        }

        [Fact]
        public void CountersReadFromScannerHeldSavedAndReadBack()
        {
            _Env.Import("DS1", "1.0");
            RSMScanner scanner = Scanner("A1");
            // Reading statistics from the scanner is what selects it in the statistics view; B2 is
            // never read and stays unselected.
            Assert.False(_Env.Manager.IsSelectedInStatsView(Ex(scanner)));
            StatScanner stats = _Env.Manager.ReadScannerStatistics(scanner);
            Assert.Equal("Decodes=12", stats.Counters.Select(c => c.Key + "=" + c.Value).Single());
            // Statistics read from the device count as unsaved until SaveStatistics writes them.
            Assert.False(stats.IsSavedToPC);
            Assert.True(_Env.Manager.IsSelectedInStatsView(Ex(scanner)));
            Assert.False(_Env.Manager.IsSelectedInStatsView(Ex(Scanner("B2"))));
            string path = Path.Combine(_Env.Root, "a1.ngstat");
            _Env.Manager.SaveStatistics(stats, path);
            Assert.True(stats.IsSavedToPC);
            Assert.Equal(path, _Env.Manager.GetRecentFiles()[0].FilenameWithPath);
            StatScanner read;
            Assert.Equal(States.Valid, _Env.Manager.GetScannerStatistics(path, out read));
            // Reading the saved file back gives the model, serial number, firmware and counter
            // value of the device.
            Assert.Equal(new[] { "DS1", "A1", "1.0", "12" }, new[] { read.Model, read.SerialNumber, read.Firmware, read.Counters[0].Value });
            _Env.Manager.ReleaseStatsViewScanner(scanner);
            Assert.False(_Env.Manager.IsSelectedInStatsView(Ex(scanner)));
        }

        [Fact]
        public void StatFilesFromFolderAreOnlyStatisticsFiles()
        {
            // Only a.ngstat qualifies: b.ngstat has another root, c.ngconfig has another
            // extension, and d.ngstat lies in a subfolder, which the search does not enter.
            _Env.Write("f/a.ngstat", "<statistics model='DS1' serial='A1'/>");
            _Env.Write("f/b.ngstat", "<configuration/>");
            _Env.Write("f/c.ngconfig", "<statistics model='DS1' serial='C'/>");
            _Env.Write("f/sub/d.ngstat", "<statistics model='DS1' serial='D'/>");
            ScannerFileItem file = _Env.Manager.GetStatFilesFromFolder(Path.Combine(_Env.Root, "f")).Single();
            Assert.Equal(new[] { "a.ngstat", "DS1", "A1" }, new[] { Path.GetFileName(file.FilenameWithPath), file.Model, file.SerialNumber });
        }

        [Fact]
        public void ScansHandedOverOnlyForScannersSelectedInTheDataView()
        {
            RSMScanner a = Scanner("A1");
            // With no scanner selected there is nothing to collect.
            Assert.Empty(_Env.Manager.CollectDataViewScans());
            _Env.Manager.SelectInDataView(a);
            Assert.True(_Env.Manager.IsSelectedInDataView(Ex(a)));
            Assert.False(_Env.Manager.IsSelectedInDataView(Ex(Scanner("B2"))));
            List<ScannedData> scans = _Env.Manager.CollectDataViewScans();
            // Only A1's scans come back, in device order, each labelled with model and serial
            // number separated by a space.
            Assert.Equal(new[] { "first", "second" }, scans.Select(s => s.Data));
            Assert.All(scans, s => Assert.Equal("DS1 A1", s.Scanner));
            // A second collect is empty, so each scan is handed over only once.
            Assert.Empty(_Env.Manager.CollectDataViewScans());
            _Env.Manager.ReleaseDataViewScanner(a);
            Assert.False(_Env.Manager.IsSelectedInDataView(Ex(a)));
        }

        [Fact]
        public void RuleFilesJoinTheLibrary()
        {
            Dictionary<int, ADFRule> rules;
            // Two rules with ids 1 and 2; the dictionary returned is keyed by rule id.
            string first = _Env.Write("a.ngrule", "<rules><rule id='1' name='Strip' criteria='len>3' action='trim'/><rule id='2' name='Pad' criteria='*' action='pad'/></rules>");
            Assert.Equal(GlobalEnumerations.IOReturnCodes.IORcSuccess, _Env.Manager.ImportADFRule(first, false, out rules));
            Assert.Equal(new[] { 1, 2 }, rules.Keys.OrderBy(k => k));
            Assert.Equal("trim", rules[1].Action);
            // A file with another root gives RETURN_INVALID_DATA and an empty dictionary rather
            // than null.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.RETURN_INVALID_DATA, _Env.Manager.ImportADFRule(_Env.Write("b.xml", "<configuration/>"), false, out rules));
            Assert.Empty(rules);
            // Reuses id 1 with a different name; the library still holds Strip afterwards, so an
            // existing id is not overwritten.
            string repeat = _Env.Write("c.xml", "<rules><rule id='1' name='Upper' criteria='*' action='upper'/></rules>");
            _Env.Manager.ImportADFRule(repeat, false, out rules);
            Assert.Equal("Strip", _Env.Manager.GetRules()[1].Name);
        }
    }
}
