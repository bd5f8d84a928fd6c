/*
 * Wraps the scanner driver for the rest of the program and turns the driver's failures into
 * RSMStatus codes. Each RSMControl owns one Driver, whose DevicesChanged is passed on as
 * ScannersChanged while ListenForScanners is on. Scanners that are found become RSMScanner objects
 * carrying the newest plug-in from LatestPlugInLookup, and later calls address them by ScannerID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;
using ScannerDriver;

namespace NGScannerCommunication
{
    /// <summary>
    /// Results of the calls below; Ok is the only success.
    /// </summary>
    public enum RSMStatus
    {
        Ok,
        DriverNotAvailable,
        ScannerNotFound,
        Cancelled,
        Failed
    }

    /// <summary>
    /// The program's talk with the attached scanners, through the scanner driver.
    /// </summary>
    public class RSMControl
    {
        private readonly Driver _Driver = new Driver();

        /// <summary>Gives the newest imported plug-in of a model (set by the application manager).</summary>
        public Func<string, ScannerPlugIn> LatestPlugInLookup { get; set; }

        /// <summary>Raised when scanners arrive, change or leave while ListenForScanners is on.</summary>
        public event EventHandler ScannersChanged;

        public RSMControl()
        {
            // Raised with this control as sender, on whatever thread the driver raises
            // DevicesChanged.
            _Driver.DevicesChanged += (s, e) => ScannersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lists the USB-attached scanners (not the RS232 ones), each with its newest plug-in.
        /// </summary>
        public RSMStatus GetLocalScanners(out List<RSMScanner> scanners)
        {
            // scanners stays null for any status but Ok, so callers must check the status before
            // using it.
            scanners = null;
            if (!_Driver.IsAvailable)
            {
                return RSMStatus.DriverNotAvailable;
            }
            try
            {
                scanners = _Driver.ListDevices().Where(d => d.Port == "").Select(ToScanner).ToList();
                return RSMStatus.Ok;
            }
            catch (Exception)
            {
                // Any driver exception while listing becomes Failed.
                return RSMStatus.Failed;
            }
        }

        public RSMStatus ReadParameters(RSMScanner scanner, out Dictionary<string, string> parameters)
        {
            parameters = null;
            try
            {
                parameters = _Driver.ReadParameters(scanner.ScannerID);
                return RSMStatus.Ok;
            }
            catch (Exception)
            {
                // A failure is put down to the driver when the driver is no longer available, and
                // to the scanner otherwise. Writing parameters and sending firmware follow the
                // same rule.
                return _Driver.IsAvailable ? RSMStatus.ScannerNotFound : RSMStatus.DriverNotAvailable;
            }
        }

        /// <summary>Writes parameter values (id to value) and the configuration name to the scanner.</summary>
        public RSMStatus WriteParameters(RSMScanner scanner, IDictionary<string, string> parameters, string configName)
        {
            try
            {
                _Driver.WriteParameters(scanner.ScannerID, parameters, configName);
                return RSMStatus.Ok;
            }
            catch (Exception)
            {
                return _Driver.IsAvailable ? RSMStatus.ScannerNotFound : RSMStatus.DriverNotAvailable;
            }
        }

        /// <summary>Writes a configuration's parameter values and name to the scanner.</summary>
        public RSMStatus LoadConfiguration(Scanner configuration, RSMScanner scanner)
        {
            // ToDictionary runs before WriteParameters and its try block, so two parameters with
            // the same Id throw ArgumentException to the caller instead of returning a status.
            return WriteParameters(scanner, configuration.Parameters.ToDictionary(p => p.Id, p => p.Value), configuration.ConfigName);
        }

        /// <summary>
        /// Sends a firmware to the scanner, reporting percent done; cancelled() stops it with the
        /// scanner unchanged.
        /// </summary>
        public RSMStatus UpdateFirmware(RSMScanner scanner, string firmware, Action<int> progress, Func<bool> cancelled)
        {
            try
            {
                // A false result from the driver is reported as Cancelled.
                if (!_Driver.SetFirmware(scanner.ScannerID, firmware, progress, cancelled))
                {
                    return RSMStatus.Cancelled;
                }
                // The scanner object takes the new firmware only after success, so it matches the
                // device without a new scan.
                scanner.Firmware = firmware;
                return RSMStatus.Ok;
            }
            catch (Exception)
            {
                return _Driver.IsAvailable ? RSMStatus.ScannerNotFound : RSMStatus.DriverNotAvailable;
            }
        }

        public RSMStatus ReadCounters(RSMScanner scanner, out List<KeyValuePair<string, string>> counters)
        {
            counters = null;
            try
            {
                counters = _Driver.ReadCounters(scanner.ScannerID);
                return RSMStatus.Ok;
            }
            catch (Exception)
            {
                // Every failure here is reported as ScannerNotFound, even when the driver is gone.
                return RSMStatus.ScannerNotFound;
            }
        }

        /// <summary>Hands over the data the scanner has scanned since the last call.</summary>
        public List<string> TakeScannedData(RSMScanner scanner)
        {
            try
            {
                return _Driver.TakeScans(scanner.ScannerID);
            }
            catch (Exception)
            {
                // A failure gives an empty list, the same result as a scanner that scanned
                // nothing.
                return new List<string>();
            }
        }

        public List<string> GetSerialPorts()
        {
            return _Driver.IsAvailable ? _Driver.ListPorts() : new List<string>();
        }

        /// <summary>Reads the scanner on an RS232 port with its parameters.</summary>
        public RSMStatus ReadScannerOnPort(string port, out SPCIScanner scanner)
        {
            scanner = null;
            if (!_Driver.IsAvailable)
            {
                return RSMStatus.DriverNotAvailable;
            }
            // Unlike the calls above, this method lets exceptions from FindOnPort and
            // ReadParameters reach the caller.
            DeviceInfo device = _Driver.FindOnPort(port);
            if (device == null)
            {
                return RSMStatus.ScannerNotFound;
            }
            scanner = new SPCIScanner { Port = device.Port, ConfigName = device.ConfigName, Model = device.Model, SerialNumber = device.Serial, Firmware = device.Firmware };
            foreach (KeyValuePair<string, string> parameter in _Driver.ReadParameters(device.Id))
            {
                scanner.Parameters[parameter.Key] = parameter.Value;
            }
            return RSMStatus.Ok;
        }

        public void ListenForScanners()
        {
            _Driver.StartWatching();
        }

        public void StopListening()
        {
            _Driver.StopWatching();
        }

        private RSMScanner ToScanner(DeviceInfo device)
        {
            RSMScanner scanner = new RSMScanner
            {
                ScannerID = device.Id,
                ParentScannerID = device.Parent,
                Model = device.Model,
                SerialNumber = device.Serial,
                Firmware = device.Firmware,
                BluetoothState = device.Bluetooth,
                IsCradle = device.IsCradle,
                ConfigName = device.ConfigName
            };
            // When no lookup is set, or it finds no plug-in for the model, LatestPlugIn keeps the
            // value RSMScanner gives it by default.
            ScannerPlugIn latest = LatestPlugInLookup?.Invoke(device.Model);
            if (latest != null)
            {
                scanner.LatestPlugIn = latest;
            }
            return scanner;
        }
    }
}
