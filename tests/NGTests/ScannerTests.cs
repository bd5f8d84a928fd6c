/*
 * Tests the scanner communication layer against fake device files written into the environment's
 * devices folder, which the driver reads in place of real hardware. The constructor writes four
 * devices: a cabled scanner, a cradle, a Bluetooth scanner whose parent id is the cradle's, and a
 * scanner on a serial port. Tests change that setup by deleting device files and then query again,
 * because results are recomputed from the folder on each call. Scanners() wraps GetLocalScanners
 * and asserts Ok, so a driver failure stops the test at the query rather than later on a null
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NGScannerCommunication;
using NGSolutionGlobals;
using Xunit;

namespace NGTests
{
    /// <summary>
    /// The scanner jobs: finding the attached scanners, configuring them over USB and RS232,
    /// loading a configuration and sending firmware.
    /// </summary>
    public class ScannerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so every test gets its own temporary folders
        /// and manager and no device file leaks between tests.
        /// </summary>
        private readonly TestEnvironment _Env = new TestEnvironment();

        public ScannerTests()
        {
            // Attributes become RSMScanner fields such as ScannerID, Model and ConfigName, and
            // each parameter child gives the value ReadParameters returns for that id.
            _Env.WriteDevice("cabled", "id='1' parent='0' model='DS1' serial='S1' firmware='1.0' bluetooth='0' configname='Desk'", "<parameter id='1' value='1'/><parameter id='2' value='0'/>");
            _Env.WriteDevice("cradle", "id='2' parent='0' model='CR1' serial='C2' firmware='2.0' bluetooth='0' cradle='1'");
            // parent='2' pairs this Bluetooth scanner with the cradle; deleting either file is how
            // the cradle and readiness tests break the pairing.
            _Env.WriteDevice("bt", "id='3' parent='2' model='DS1' serial='B3' firmware='1.0' bluetooth='1'", "<parameter id='1' value='0'/><parameter id='2' value='0'/>");
            // This device has no id or parent pairing, only a port attribute; the tests expect it
            // only from the serial-port calls and never among the local scanners.
            _Env.WriteDevice("serial", "id='4' model='LS1' serial='R4' firmware='4.0' port='COM1' configname='Dock'", "<parameter id='1' value='5'/>");
        }

        public void Dispose()
        {
            _Env.Dispose();
        }

        private List<RSMScanner> Scanners()
        {
            List<RSMScanner> scanners;
            Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.GetLocalScanners(out scanners));
            return scanners;
        }

        [Fact]
        public void LocalScannersAreTheUsbOnesWithTheirFields()
        {
            List<RSMScanner> scanners = Scanners();
            // OrderBy on a bool puts false first, so the cradle (id 2) goes last and the rest sort
            // by id: S1 (1), B3 (3), C2 (2). R4 is absent, so serial devices are not local
            // scanners.
            Assert.Equal(new[] { "S1", "B3", "C2" }, scanners.OrderBy(s => s.ScannerID == 2).ThenBy(s => s.ScannerID).Select(s => s.SerialNumber));
            RSMScanner bluetooth = scanners.Single(s => s.SerialNumber == "B3");
            // Boxing the five values compares them in one assertion; BluetoothState 1 comes from
            // bluetooth='1' and ParentScannerID 2 from parent='2'.
            Assert.Equal(new object[] { 3, 2, 1, "DS1", "1.0" }, new object[] { bluetooth.ScannerID, bluetooth.ParentScannerID, bluetooth.BluetoothState, bluetooth.Model, bluetooth.Firmware });
            Assert.Equal("Desk", scanners.Single(s => s.SerialNumber == "S1").ConfigName);
            Assert.True(scanners.Single(s => s.SerialNumber == "C2").IsCradle);
        }

        [Fact]
        public void NoDriverMeansNotOk()
        {
            // With the whole devices folder gone the call must return a failing status and leave
            // the out list null, not empty.
            Directory.Delete(_Env.DevicesFolder, true);
            List<RSMScanner> scanners;
            Assert.NotEqual(RSMStatus.Ok, _Env.Manager.RSMControl.GetLocalScanners(out scanners));
            Assert.Null(scanners);
        }

        [Fact]
        public void ParametersWrittenAndReadBack()
        {
            RSMScanner scanner = Scanners().Single(s => s.SerialNumber == "S1");
            // Key 2 already exists with 0 and key 3 is new; the last argument becomes the stored
            // configuration name.
            Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.WriteParameters(scanner, new Dictionary<string, string> { { "2", "7" }, { "3", "x" } }, "Till"));
            Dictionary<string, string> values;
            Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.ReadParameters(scanner, out values));
            // Sorted by key: 1 keeps 1, 2 becomes 7 and 3 is added, so writing merges into the
            // existing values rather than replacing them.
            Assert.Equal(new[] { "1=1", "2=7", "3=x" }, values.OrderBy(v => v.Key).Select(v => v.Key + "=" + v.Value));
            // The scanners are queried again, showing that the name is stored on the device and
            // not only on the local object.
            Assert.Equal("Till", Scanners().Single(s => s.SerialNumber == "S1").ConfigName);
        }

        [Fact]
        public void ScannerReadOnItsSerialPort()
        {
            Assert.Equal(new[] { "COM1" }, _Env.Manager.RSMControl.GetSerialPorts());
            SPCIScanner scanner;
            Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.ReadScannerOnPort("COM1", out scanner));
            Assert.Equal(new[] { "LS1", "4.0", "Dock", "5" }, new[] { scanner.Model, scanner.Firmware, scanner.ConfigName, scanner.Parameters["1"] });
            // A port with no device behind it gives ScannerNotFound rather than a general failure.
            Assert.Equal(RSMStatus.ScannerNotFound, _Env.Manager.RSMControl.ReadScannerOnPort("COM2", out scanner));
        }

        [Fact]
        public void CradleWithoutPairedScannerHasNoSupportedPlugin()
        {
            // Importing a plugin for CR1 with firmware 2.0 matches the cradle's model and
            // firmware.
            _Env.Import("CR1", "2.0");
            RSMScanner cradle = Scanners().Single(s => s.IsCradle);
            Assert.True(_Env.Manager.GetSupportedPlugin(cradle).IsAvailable);
            // Removing bt.xml removes the only scanner whose parent is the cradle, so the plugin
            // is still imported but the status becomes NoPairedScanner and the plugin is no longer
            // available.
            File.Delete(Path.Combine(_Env.DevicesFolder, "bt.xml"));
            Assert.Equal(GlobalEnumerations.ScannerPluginStatuses.NoPairedScanner, _Env.Manager.GetSupportedPlugin(cradle).Status);
            Assert.False(_Env.Manager.GetSupportedPlugin(cradle).IsAvailable);
        }

        [Fact]
        public void BluetoothScannersReadyOnlyWithTheirCradle()
        {
            List<RSMScanner> bluetooth = Scanners().Where(s => s.BluetoothState == 1).ToList();
            Assert.True(_Env.Manager.IsBluetoothScannersFirmwareDownloadReady(bluetooth));
            // The list still holds B3, but readiness is worked out again from the devices, so
            // without the cradle file it turns false.
            File.Delete(Path.Combine(_Env.DevicesFolder, "cradle.xml"));
            Assert.False(_Env.Manager.IsBluetoothScannersFirmwareDownloadReady(bluetooth));
        }

        [Fact]
        public void FirmwareSentWithProgressAndCancelledLeavesItUnchanged()
        {
            RSMScanner scanner = Scanners().Single(s => s.SerialNumber == "S1");
            List<int> progress = new List<int>();
            // The cancel callback always answers false, so the update runs to the end while each
            // progress value is added to the list.
            Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.UpdateFirmware(scanner, "1.1", progress.Add, () => false));
            Assert.Equal(100, progress.Last());
            Assert.True(progress.Count > 2);
            Assert.Equal("1.1", Scanners().Single(s => s.SerialNumber == "S1").Firmware);
            int steps = 0;
            // The cancel callback turns true after the third progress report; the call returns
            // Cancelled and the firmware stays at 1.1, so a cancelled update never applies part of
            // the new version.
            Assert.Equal(RSMStatus.Cancelled, _Env.Manager.RSMControl.UpdateFirmware(scanner, "2.0", p => steps++, () => steps >= 3));
            Assert.Equal("1.1", Scanners().Single(s => s.SerialNumber == "S1").Firmware);
        }

        [Fact]
        public void ConfigurationLoadedOntoSeveralScannersReachesEach()
        {
            _Env.Import("DS1", "1.0");
            // The new configuration takes its parameter list from the imported DS1 plugin, so its
            // first parameter is the first one WritePlugin writes.
            Scanner configuration = _Env.Manager.NewConfiguration(_Env.Manager.GetLatestPlugIn("DS1"), "Shop");
            configuration.Parameters[0].Value = "9";
            // Both S1 and B3 are DS1, so the configuration goes to two scanners.
            foreach (RSMScanner scanner in Scanners().Where(s => s.Model == "DS1"))
            {
                Assert.Equal(RSMStatus.Ok, _Env.Manager.RSMControl.LoadConfiguration(configuration, scanner));
            }
            foreach (RSMScanner scanner in Scanners().Where(s => s.Model == "DS1"))
            {
                Dictionary<string, string> values;
                _Env.Manager.RSMControl.ReadParameters(scanner, out values);
                // S1 had 1 and B3 had 0 for parameter 1; both now read 9. Parameter 2 keeps the
                // plugin default of 0 on both.
                Assert.Equal("9", values["1"]);
                Assert.Equal("0", values["2"]);
                Assert.Equal("Shop", Scanners().Single(s => s.SerialNumber == scanner.SerialNumber).ConfigName);
            }
        }
    }
}
