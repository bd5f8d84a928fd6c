using System.Collections.Generic;
using NGSolutionGlobals.DeviceElements;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A scanner attached to this computer, as the driver reports it.
    /// </summary>
    public class RSMScanner
    {
        public int ScannerID { get; set; }
        public string ConfigName { get; set; } = "";
        public int BluetoothState { get; set; }
        public int ParentScannerID { get; set; }
        public bool IsCradle { get; set; }
        public ScannerPlugIn LatestPlugIn { get; set; } = new ScannerPlugIn();
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string Firmware { get; set; } = "";
        /// <summary>The staging file that describes this scanner, for a staging tree.</summary>
        public string FileName { get; set; } = "";

        public override string ToString()
        {
            return Model + "  " + SerialNumber + "  " + Firmware + "  " + ConfigName;
        }
    }

    /// <summary>
    /// A scanner read over an RS232 port, with the parameters it holds.
    /// </summary>
    public class SPCIScanner
    {
        public string Port { get; set; } = "";
        public string ConfigName { get; set; } = "";
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string Firmware { get; set; } = "";
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A scanner as the data and statistics views hold it.
    /// </summary>
    public class ScannerEx
    {
        public ScannerEx(string model, string configName, string configFile, string serialNumber, string plugin, string firmware, bool isSelected)
        {
            Model = model;
            ConfigName = configName;
            ConfigFile = configFile;
            SerialNumber = serialNumber;
            PlugIn = plugin;
            Firmware = firmware;
            IsSelected = isSelected;
        }

        public string Model { get; set; }
        public string ConfigName { get; set; }
        public string ConfigFile { get; set; }
        public string SerialNumber { get; set; }
        public string PlugIn { get; set; }
        public string Firmware { get; set; }
        public bool IsSelected { get; set; }
        public RSMScanner Scanner { get; set; }
    }

    /// <summary>
    /// One parameter of a configuration: its id, the plug-in's name for it, and its value.
    /// </summary>
    public class ConfigParameter
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// A configuration: the scanner model and firmware it is for, its name and notes, and its
    /// parameter values.
    /// </summary>
    public class Scanner
    {
        public GlobalEnumerations.ScannerObjectStates State { get; set; }
        public GlobalEnumerations.PluginStates PluginState { get; set; }
        public string ConfigName { get; set; } = "";
        public string ConfigFileName { get; set; } = "";
        public string Model { get; set; } = "";
        public string Firmware { get; set; } = "";
        public string Notes { get; set; } = "";
        public ScannerPlugIn PlugIn { get; set; }
        public List<ConfigParameter> Parameters { get; } = new List<ConfigParameter>();
    }

    /// <summary>
    /// The counters read from one scanner, or from a statistics file.
    /// </summary>
    public class StatScanner
    {
        public bool IsSavedToPC { get; set; }
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string Firmware { get; set; } = "";
        public RSMScanner Scanner { get; set; }
        public List<KeyValuePair<string, string>> Counters { get; } = new List<KeyValuePair<string, string>>();
    }

    public class FindScannerFlow
    {
        public GlobalEnumerations.ScannerContext Context { get; set; }
        public GlobalEnumerations.FindScannerMode Mode { get; set; }
        public string ConfigurationFile { get; set; }
        public Scanner ScannerObject { get; set; }
    }
}
