using System.Collections.Generic;

namespace NGSolutionGlobals.DeviceElements
{
    /// <summary>
    /// An imported plug-in: the scanner model it serves, its firmware, the firmware versions it
    /// offers and the parameters a configuration of that model holds.
    /// </summary>
    public class ScannerPlugIn
    {
        public string Model { get; set; } = "";
        public string Firmware { get; set; } = "";
        public bool IsAvailable { get; set; }
        public GlobalEnumerations.ScannerPluginStatuses Status { get; set; } = GlobalEnumerations.ScannerPluginStatuses.NotAvailable;
        public Dictionary<string, ScannerPlugInVersion> ScannerPlugInVersionList { get; } = new Dictionary<string, ScannerPlugInVersion>();
        public List<PluginParameter> Parameters { get; } = new List<PluginParameter>();
    }

    /// <summary>
    /// One firmware version a plug-in carries, and whether it can be sent to a scanner.
    /// </summary>
    public class ScannerPlugInVersion
    {
        public string Firmware { get; set; } = "";
        public GlobalEnumerations.FirmwareDownloadCapabilities FirmwareDownloadCapability { get; set; }

        public override string ToString()
        {
            return Firmware;
        }
    }

    public class PluginParameter
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Default { get; set; } = "";
    }
}
