/*
 * Manages the imported scanner plug-ins, which are plug-in XML files copied into a Plugins folder
 * under UserDataFolder. Nothing is cached: GetPlugIns reads every .ngplugin file on each call, and
 * the lookups for the latest, a specific or a supported plug-in all filter that fresh list.
 * CompareFirmware orders firmware strings and decides which plug-in counts as newest, here and
 * when configurations are read. ImportPlugin checks a file with ReadPlugIn before copying it in,
 * and ShowPluginList shows the folder's current contents in a modal window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGApplicationManager
{
    public partial class ApplicationManager
    {
        /// <summary>
        /// Imported plug-ins are the .ngplugin files at the top of this folder; ImportPlugin
        /// creates it on first use.
        /// </summary>
        private string PluginFolder
        {
            get { return Path.Combine(UserDataFolder, "Plugins"); }
        }

        /// <summary>Reads a plug-in file; null when it is not one.</summary>
        internal static ScannerPlugIn ReadPlugIn(string file)
        {
            XElement root;
            try
            {
                // Any load failure, from a missing file to malformed XML, gives null, so callers
                // cannot tell the causes apart.
                root = XElement.Load(file);
            }
            catch (Exception)
            {
                return null;
            }
            string model = (string)root.Attribute("model");
            string firmware = (string)root.Attribute("firmware");
            // Model and firmware must both be present, since plug-ins are matched on them
            // throughout.
            if (root.Name != "plugin" || string.IsNullOrEmpty(model) || string.IsNullOrEmpty(firmware))
            {
                return null;
            }
            ScannerPlugIn plugin = new ScannerPlugIn { Model = model, Firmware = firmware, IsAvailable = true, Status = GlobalEnumerations.ScannerPluginStatuses.Available };
            foreach (XElement version in root.Elements("version"))
            {
                GlobalEnumerations.FirmwareDownloadCapabilities capability;
                // An absent or unknown capability leaves the enum's default value, as the parse
                // result is not checked.
                Enum.TryParse((string)version.Attribute("capability"), out capability);
                ScannerPlugInVersion pluginVersion = new ScannerPlugInVersion { Firmware = (string)version.Attribute("firmware") ?? "", FirmwareDownloadCapability = capability };
                // Versions are keyed by firmware, so a repeated firmware keeps the last entry and
                // a version without one is stored under an empty key.
                plugin.ScannerPlugInVersionList[pluginVersion.Firmware] = pluginVersion;
            }
            foreach (XElement parameter in root.Elements("parameter"))
            {
                plugin.Parameters.Add(new PluginParameter { Id = (string)parameter.Attribute("id") ?? "", Name = (string)parameter.Attribute("name") ?? "", Default = (string)parameter.Attribute("default") ?? "" });
            }
            return plugin;
        }

        /// <summary>The imported plug-ins.</summary>
        public List<ScannerPlugIn> GetPlugIns()
        {
            if (!Directory.Exists(PluginFolder))
            {
                return new List<ScannerPlugIn>();
            }
            // Files that ReadPlugIn rejects are dropped without notice; the list is in the order
            // Directory.GetFiles gives, not sorted here.
            return Directory.GetFiles(PluginFolder, "*.ngplugin").Select(ReadPlugIn).Where(p => p != null).ToList();
        }

        /// <summary>The newest imported plug-in of a model, or an unavailable one.</summary>
        public ScannerPlugIn GetLatestPlugIn(string model)
        {
            return Latest(model, p => true);
        }

        /// <summary>
        /// Walks the model's plug-ins that pass the filter and takes one whenever CompareFirmware
        /// says it is newer than the current pick; on SAME the earlier one stays. Example: firmware
        /// 1.9, 1.10 and 1.2 pick 1.10, since parts compare as numbers. With no match it returns a
        /// plug-in holding only the model.
        /// </summary>
        private ScannerPlugIn Latest(string model, Func<ScannerPlugIn, bool> filter)
        {
            ScannerPlugIn latest = null;
            foreach (ScannerPlugIn plugin in GetPlugIns().Where(p => p.Model == model && filter(p)))
            {
                if (latest == null || CompareFirmware(latest.Firmware, plugin.Firmware) == GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)
                {
                    latest = plugin;
                }
            }
            return latest ?? new ScannerPlugIn { Model = model };
        }

        /// <summary>The imported plug-in for a model and firmware, or null.</summary>
        public ScannerPlugIn GetPlugIn(string model, string firmware)
        {
            return GetPlugIns().FirstOrDefault(p => p.Model == model && p.Firmware == firmware);
        }

        /// <summary>
        /// The newest plug-in of the scanner's model that serves its firmware (its own firmware
        /// or one it lists). A cradle with no paired scanner has none: status NoPairedScanner.
        /// </summary>
        public ScannerPlugIn GetSupportedPlugin(RSMScanner scanner)
        {
            if (scanner.IsCradle)
            {
                List<RSMScanner> scanners;
                // A cradle counts as paired when any local scanner names it as parent; a failed
                // query of local scanners is treated as unpaired too.
                if (RSMControl.GetLocalScanners(out scanners) != NGScannerCommunication.RSMStatus.Ok || !scanners.Any(s => s.ParentScannerID == scanner.ScannerID))
                {
                    return new ScannerPlugIn { Model = scanner.Model, Status = GlobalEnumerations.ScannerPluginStatuses.NoPairedScanner };
                }
            }
            // A plug-in serves the scanner when its own firmware matches or its version list has
            // the scanner's firmware as a key; the newest such plug-in wins.
            return Latest(scanner.Model, p => p.Firmware == scanner.Firmware || p.ScannerPlugInVersionList.ContainsKey(scanner.Firmware));
        }

        /// <summary>
        /// Compares two firmware versions part by part (parts split at '.', '-' and '_', numbers
        /// compared as numbers): NEWER when b is newer than a, OLDER when older, else SAME.
        /// </summary>
        public GlobalEnumerations.FirmwareCompareReturnCodes CompareFirmware(string a, string b)
        {
            char[] separators = { '.', '-', '_' };
            // Null is read as empty; splitting an empty string gives one empty part, so two null
            // versions compare SAME.
            string[] partsA = (a ?? "").Split(separators);
            string[] partsB = (b ?? "").Split(separators);
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                // When one version runs out of parts while all earlier parts were equal, the
                // longer one is newer: a "1.2" with b "1.2.1" gives NEWER.
                if (i >= partsA.Length)
                {
                    return GlobalEnumerations.FirmwareCompareReturnCodes.NEWER;
                }
                if (i >= partsB.Length)
                {
                    return GlobalEnumerations.FirmwareCompareReturnCodes.OLDER;
                }
                long numberA, numberB;
                // Parts compare as numbers only when both parse as long, so "10" beats "9" and
                // "02" equals "2"; otherwise as text ignoring case, so "2b" is newer than "2a".
                // The arguments are reversed so a positive result means b is newer.
                int result = long.TryParse(partsA[i], out numberA) && long.TryParse(partsB[i], out numberB)
                    ? numberB.CompareTo(numberA)
                    : string.Compare(partsB[i], partsA[i], StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result > 0 ? GlobalEnumerations.FirmwareCompareReturnCodes.NEWER : GlobalEnumerations.FirmwareCompareReturnCodes.OLDER;
                }
            }
            return GlobalEnumerations.FirmwareCompareReturnCodes.SAME;
        }

        /// <summary>True when every Bluetooth scanner among them has its cradle attached.</summary>
        public bool IsBluetoothScannersFirmwareDownloadReady(List<RSMScanner> scanners)
        {
            List<RSMScanner> attached;
            if (RSMControl.GetLocalScanners(out attached) != NGScannerCommunication.RSMStatus.Ok)
            {
                // A failed query of local scanners means not ready.
                return false;
            }
            // Only scanners with BluetoothState 1 are checked, each needing an attached scanner
            // whose ScannerID equals its ParentScannerID; a list with none of them counts as
            // ready.
            return scanners.Where(s => s.BluetoothState == 1).All(s => attached.Any(c => c.ScannerID == s.ParentScannerID));
        }

        /// <summary>
        /// Checks a plug-in file and copies it into the imported plug-ins; gives its firmware and
        /// model back.
        /// </summary>
        public GlobalEnumerations.IOReturnCodes ImportPlugin(string file, ref string firmware, ref string pluginName)
        {
            // Every outcome is returned as a code; the outer catch turns anything not handled
            // below into an unknown failure instead of throwing.
            try
            {
                if (!File.Exists(file))
                {
                    return GlobalEnumerations.IOReturnCodes.IORcFileOpenFailed;
                }
                try
                {
                    // The file is opened and closed at once only to probe access: denied
                    // permission is reported as open failed, any other I/O error, such as a
                    // sharing conflict, as locked.
                    using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return GlobalEnumerations.IOReturnCodes.IORcFileOpenFailed;
                }
                catch (IOException)
                {
                    return GlobalEnumerations.IOReturnCodes.IORcOpenFailedDeviceLocked;
                }
                ScannerPlugIn plugin = ReadPlugIn(file);
                if (plugin == null)
                {
                    return GlobalEnumerations.IOReturnCodes.IOReturnCodeFileCorrupt;
                }
                // firmware and pluginName are set only once the file parses as a plug-in, so
                // earlier failures leave the caller's values unchanged; an already imported
                // plug-in still reports them.
                firmware = plugin.Firmware;
                pluginName = plugin.Model;
                // A plug-in counts as imported when one with the same model and firmware is
                // already in the folder, whatever its file name.
                if (GetPlugIn(plugin.Model, plugin.Firmware) != null)
                {
                    return GlobalEnumerations.IOReturnCodes.IORcImportAlreadyImported;
                }
                try
                {
                    Directory.CreateDirectory(PluginFolder);
                    // The copy is named from model and firmware, as "MS1_1.2.ngplugin"; File.Copy
                    // does not overwrite, so an existing file of that name that is not a readable
                    // plug-in makes this return OpenCreateFailed.
                    File.Copy(file, Path.Combine(PluginFolder, SafeName(plugin.Model + "_" + plugin.Firmware) + ".ngplugin"));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return GlobalEnumerations.IOReturnCodes.IORcOpenCreateFailed;
                }
                return GlobalEnumerations.IOReturnCodes.IORcSuccess;
            }
            catch (Exception)
            {
                return GlobalEnumerations.IOReturnCodes.IOReturnCodeUnknownFailure;
            }
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars lists with an underscore, path
        /// separators included; other characters are kept as they are.
        /// </summary>
        private static string SafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>Shows the imported plug-ins, model and firmware, in a plain list window.</summary>
        public void ShowPluginList()
        {
            ListBox list = new ListBox { Margin = new Thickness(8) };
            foreach (ScannerPlugIn plugin in GetPlugIns().OrderBy(p => p.Model))
            {
                // Plug-ins are sorted by model only, so versions of one model keep the folder's
                // order.
                list.Items.Add(plugin.Model + "    firmware " + plugin.Firmware);
            }
            if (list.Items.Count == 0)
            {
                list.Items.Add("No plug-ins are imported.");
            }
            // ShowDialog blocks until the window is closed; the owner is MainWindowObject only
            // when that is a Window.
            Window window = new Window { Title = "Supported Scanners and Plug-ins", Width = 420, Height = 320, Content = list, Owner = MainWindowObject as Window, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            window.ShowDialog();
        }
    }
}
