// STAND-IN: this is not the real scanner driver. It plays the driver and the attached scanners
// for the program: each attached scanner is an XML file in a devices folder (the folder named by
// the environment variable SCANNER_DRIVER_DEVICES, else devices/ beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace ScannerDriver
{
    /// <summary>
    /// A scanner as the driver lists it. A scanner with a Port is reached over RS232 only.
    /// </summary>
    public class DeviceInfo
    {
        public int Id { get; set; }
        public int Parent { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
        public string Firmware { get; set; }
        public int Bluetooth { get; set; }
        public bool IsCradle { get; set; }
        public string Port { get; set; }
        public string ConfigName { get; set; }
    }

    public class Driver
    {
        private FileSystemWatcher _Watcher;

        /// <summary>Raised when a device file arrives, changes or leaves.</summary>
        public event EventHandler DevicesChanged;

        public static string DevicesFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCANNER_DRIVER_DEVICES");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetDirectoryName(typeof(Driver).Assembly.Location), "devices");
                }
                return folder;
            }
        }

        /// <summary>False when the driver cannot be reached (no devices folder).</summary>
        public bool IsAvailable
        {
            get { return Directory.Exists(DevicesFolder); }
        }

        public List<DeviceInfo> ListDevices()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (string file in Directory.GetFiles(DevicesFolder, "*.xml").OrderBy(f => f))
            {
                XElement root = TryLoad(file);
                if (root != null && root.Name == "scanner")
                {
                    devices.Add(new DeviceInfo
                    {
                        Id = (int?)root.Attribute("id") ?? 0,
                        Parent = (int?)root.Attribute("parent") ?? 0,
                        Model = (string)root.Attribute("model") ?? "",
                        Serial = (string)root.Attribute("serial") ?? "",
                        Firmware = (string)root.Attribute("firmware") ?? "",
                        Bluetooth = (int?)root.Attribute("bluetooth") ?? 0,
                        IsCradle = ((int?)root.Attribute("cradle") ?? 0) == 1,
                        Port = (string)root.Attribute("port") ?? "",
                        ConfigName = (string)root.Attribute("configname") ?? ""
                    });
                }
            }
            return devices;
        }

        public List<string> ListPorts()
        {
            return ListDevices().Where(d => d.Port != "").Select(d => d.Port).ToList();
        }

        public DeviceInfo FindOnPort(string port)
        {
            return ListDevices().FirstOrDefault(d => string.Equals(d.Port, port, StringComparison.OrdinalIgnoreCase));
        }

        public Dictionary<string, string> ReadParameters(int id)
        {
            return Load(id).Elements("parameter").ToDictionary(p => (string)p.Attribute("id"), p => (string)p.Attribute("value"));
        }

        public void WriteParameters(int id, IDictionary<string, string> values, string configName)
        {
            string file = FileOf(id);
            XElement root = XElement.Load(file);
            foreach (KeyValuePair<string, string> value in values)
            {
                XElement parameter = root.Elements("parameter").FirstOrDefault(p => (string)p.Attribute("id") == value.Key);
                if (parameter == null)
                {
                    parameter = new XElement("parameter", new XAttribute("id", value.Key));
                    root.Add(parameter);
                }
                parameter.SetAttributeValue("value", value.Value);
            }
            if (configName != null)
            {
                root.SetAttributeValue("configname", configName);
            }
            root.Save(file);
        }

        /// <summary>
        /// Sends a firmware to the scanner in ten steps, reporting the percent done. Returns false,
        /// with the scanner unchanged, when cancelled() answers true between two steps.
        /// </summary>
        public bool SetFirmware(int id, string firmware, Action<int> progress, Func<bool> cancelled)
        {
            string file = FileOf(id);
            for (int percent = 0; percent <= 100; percent += 10)
            {
                if (cancelled != null && cancelled())
                {
                    return false;
                }
                progress?.Invoke(percent);
                Thread.Sleep(20);
            }
            XElement root = XElement.Load(file);
            root.SetAttributeValue("firmware", firmware);
            root.Save(file);
            return true;
        }

        public List<KeyValuePair<string, string>> ReadCounters(int id)
        {
            return Load(id).Elements("counter").Select(c => new KeyValuePair<string, string>((string)c.Attribute("name"), (string)c.Attribute("value"))).ToList();
        }

        /// <summary>Hands over the scanner's queued scans and removes them from its queue.</summary>
        public List<string> TakeScans(int id)
        {
            string file = FileOf(id);
            XElement root = XElement.Load(file);
            List<string> scans = root.Elements("scan").Select(s => s.Value).ToList();
            if (scans.Count > 0)
            {
                root.Elements("scan").Remove();
                root.Save(file);
            }
            return scans;
        }

        public void StartWatching()
        {
            if (_Watcher == null && IsAvailable)
            {
                _Watcher = new FileSystemWatcher(DevicesFolder, "*.xml");
                _Watcher.Created += (s, e) => DevicesChanged?.Invoke(this, EventArgs.Empty);
                _Watcher.Deleted += (s, e) => DevicesChanged?.Invoke(this, EventArgs.Empty);
                _Watcher.Changed += (s, e) => DevicesChanged?.Invoke(this, EventArgs.Empty);
                _Watcher.Renamed += (s, e) => DevicesChanged?.Invoke(this, EventArgs.Empty);
                _Watcher.EnableRaisingEvents = true;
            }
        }

        public void StopWatching()
        {
            if (_Watcher != null)
            {
                _Watcher.EnableRaisingEvents = false;
                _Watcher.Dispose();
                _Watcher = null;
            }
        }

        private XElement Load(int id)
        {
            return XElement.Load(FileOf(id));
        }

        private string FileOf(int id)
        {
            foreach (string file in Directory.GetFiles(DevicesFolder, "*.xml"))
            {
                XElement root = TryLoad(file);
                if (root != null && ((int?)root.Attribute("id") ?? 0) == id)
                {
                    return file;
                }
            }
            throw new IOException("No scanner with id " + id);
        }

        private static XElement TryLoad(string file)
        {
            try
            {
                return XElement.Load(file);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
