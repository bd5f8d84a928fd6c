/*
 * Reads and writes the application's XML documents: scanner configurations, statistics, SMS and
 * staging packages, staging files and the data formatting rule library. Every reader goes through
 * LoadXml, which turns a missing, malformed or unreadable file into a null element plus a state.
 * Each reader then maps that state, and a check of the root element's name, onto its own result.
 * Configurations are matched against the plug-ins GetPlugIns reads from disk. Successful reads and
 * every save add the path to the recent file list. Staging files are built by re-reading each
 * rule's configuration and writing it under the rule's model and firmware.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGApplicationManager
{
    public partial class ApplicationManager
    {
        /// <summary>The file's type, decided by its extension.</summary>
        public static GlobalEnumerations.FileTypes GetFileType(string path)
        {
            // The extension is matched case-insensitively, so "A.NGCONFIG" is a ConfigFile; a null
            // path is read as empty and, like a name ending in a dot, has no extension and gives
            // InvalidFile.
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".ngconfig": return GlobalEnumerations.FileTypes.ConfigFile;
                case ".ngstage": return GlobalEnumerations.FileTypes.FlashDrive;
                case ".ngplugin": return GlobalEnumerations.FileTypes.PluginFile;
                case ".ngrule": return GlobalEnumerations.FileTypes.RuleFile;
                case ".xml": return GlobalEnumerations.FileTypes.XmlFile;
                case ".ngsms": return GlobalEnumerations.FileTypes.RSMFile;
                case ".ngstat": return GlobalEnumerations.FileTypes.StatFile;
                default: return GlobalEnumerations.FileTypes.InvalidFile;
            }
        }

        /// <summary>Loads an XML file; the state tells a missing, unreadable or malformed one.</summary>
        private static XElement LoadXml(string path, out GlobalEnumerations.ScannerObjectStates state)
        {
            // Valid is set first so the out value is defined on every path; only the failure
            // branches below overwrite it.
            state = GlobalEnumerations.ScannerObjectStates.Valid;
            if (!File.Exists(path))
            {
                state = GlobalEnumerations.ScannerObjectStates.FileNotFoundError;
                return null;
            }
            try
            {
                // XmlException is caught before the general handler so malformed content is told
                // apart from other failures, such as denied access or a file removed after the
                // existence check.
                return XElement.Load(path);
            }
            catch (XmlException)
            {
                state = GlobalEnumerations.ScannerObjectStates.ScannerExceptionError;
            }
            catch (Exception)
            {
                state = GlobalEnumerations.ScannerObjectStates.FileAccessError;
            }
            // Both failure branches reach here, so callers get null with a non-Valid state and
            // have to test the element as well as the state.
            return null;
        }

        #region Configurations

        /// <summary>Reads and checks a configuration; a valid one joins the recent files.</summary>
        public Scanner GetScanner(string path)
        {
            Scanner scanner = ReadConfiguration(path);
            // Only a fully Valid result is recorded; a configuration that loaded but failed the
            // plug-in or parameter checks is returned with its error state and is not remembered.
            if (scanner.State == GlobalEnumerations.ScannerObjectStates.Valid)
            {
                AddToRecentFileList(path, GetFileType(path));
            }
            return scanner;
        }

        /// <summary>
        /// Builds a Scanner from a configuration file and checks it against the imported plug-ins;
        /// a Scanner always comes back, with State telling how far it got. The checks run in order:
        /// file, root and model, a plug-in of the model, then each parameter id. The first failure
        /// returns at once and leaves later fields unset. A plug-in of the same model but other
        /// firmware is still accepted, with PluginState telling whether it is newer or older.
        /// </summary>
        private Scanner ReadConfiguration(string path)
        {
            GlobalEnumerations.ScannerObjectStates state;
            Scanner scanner = new Scanner { ConfigFileName = path };
            XElement root = LoadXml(path, out state);
            // The load state is copied even on success, so a Valid state here can still be lowered
            // by the checks below.
            scanner.State = state;
            if (root == null)
            {
                return scanner;
            }
            // A configuration without a model cannot be matched to a plug-in, so it is treated as
            // malformed.
            if (root.Name != "configuration" || string.IsNullOrEmpty((string)root.Attribute("model")))
            {
                scanner.State = GlobalEnumerations.ScannerObjectStates.ScannerExceptionError;
                return scanner;
            }
            scanner.ConfigName = (string)root.Attribute("name");
            if (string.IsNullOrEmpty(scanner.ConfigName))
            {
                // Example: a file "Line1.ngconfig" without a name attribute gets the ConfigName
                // "Line1".
                scanner.ConfigName = Path.GetFileNameWithoutExtension(path);
            }
            scanner.Model = (string)root.Attribute("model");
            scanner.Firmware = (string)root.Attribute("firmware") ?? "";
            scanner.Notes = (string)root.Element("notes") ?? "";
            foreach (XElement parameter in root.Elements("parameter"))
            {
                // Missing id or value attributes become empty strings, so the id lookup below and
                // a later save see empty strings instead of null.
                scanner.Parameters.Add(new ConfigParameter { Id = (string)parameter.Attribute("id") ?? "", Value = (string)parameter.Attribute("value") ?? "" });
            }

            // GetPlugIns reads the plug-in folder afresh on each call, so this list reflects the
            // files present now.
            List<ScannerPlugIn> ofModel = GetPlugIns().Where(p => p.Model == scanner.Model).ToList();
            if (ofModel.Count == 0)
            {
                scanner.State = GlobalEnumerations.ScannerObjectStates.PluginNotFoundError;
                return scanner;
            }
            // An exact firmware match wins, and PluginState is left untouched in that case.
            scanner.PlugIn = ofModel.FirstOrDefault(p => p.Firmware == scanner.Firmware);
            if (scanner.PlugIn == null)
            {
                scanner.PlugIn = GetLatestPlugIn(scanner.Model);
                // CompareFirmware returns NEWER when its second argument is newer: configuration
                // firmware "1.2" with plug-in "1.3" gives NewerPluginAvailable, "1.4" with "1.3"
                // gives OlderPluginAvailable, and SAME (as "1.02" with "1.2") also lands on
                // OlderPluginAvailable.
                scanner.PluginState = CompareFirmware(scanner.Firmware, scanner.PlugIn.Firmware) == GlobalEnumerations.FirmwareCompareReturnCodes.NEWER
                    ? GlobalEnumerations.PluginStates.NewerPluginAvailable
                    : GlobalEnumerations.PluginStates.OlderPluginAvailable;
            }
            // Each stored parameter must exist in the chosen plug-in, whose display name is copied
            // onto it; one unknown id stops the loop with ScannerErrorLoading, leaving later
            // parameters without names.
            foreach (ConfigParameter parameter in scanner.Parameters)
            {
                PluginParameter known = scanner.PlugIn.Parameters.FirstOrDefault(p => p.Id == parameter.Id);
                if (known == null)
                {
                    scanner.State = GlobalEnumerations.ScannerObjectStates.ScannerErrorLoading;
                    return scanner;
                }
                parameter.Name = known.Name;
            }
            return scanner;
        }

        /// <summary>A new configuration of a plug-in: its parameters at their defaults.</summary>
        public Scanner NewConfiguration(ScannerPlugIn plugin, string name)
        {
            // ConfigFileName is set to the name too, so a new configuration has no real path until
            // SaveConfiguration sets one.
            Scanner scanner = new Scanner { ConfigName = name, ConfigFileName = name, Model = plugin.Model, Firmware = plugin.Firmware, PlugIn = plugin };
            foreach (PluginParameter parameter in plugin.Parameters)
            {
                // Parameters follow the plug-in's order, each starting at the plug-in's default
                // value.
                scanner.Parameters.Add(new ConfigParameter { Id = parameter.Id, Name = parameter.Name, Value = parameter.Default });
            }
            return scanner;
        }

        /// <summary>
        /// Builds the element that both configuration and staging files use; model and firmware are
        /// passed separately so staging can write values other than the scanner's own. Null name,
        /// notes, model, firmware and parameter values are written as empty strings, while
        /// parameter ids are written as they are.
        /// </summary>
        private static XElement ConfigurationElement(Scanner scanner, string model, string firmware)
        {
            return new XElement("configuration",
                new XAttribute("name", scanner.ConfigName ?? ""), new XAttribute("model", model ?? ""), new XAttribute("firmware", firmware ?? ""),
                new XElement("notes", scanner.Notes ?? ""),
                scanner.Parameters.Select(p => new XElement("parameter", new XAttribute("id", p.Id), new XAttribute("value", p.Value ?? ""))));
        }

        /// <summary>Writes a configuration file and adds it to the recent files.</summary>
        public void SaveConfiguration(Scanner scanner, string path)
        {
            // XElement.Save creates or overwrites the file; ConfigFileName and the recent list
            // change only after it returns, so a failed write leaves the scanner with its old
            // path.
            ConfigurationElement(scanner, scanner.Model, scanner.Firmware).Save(path);
            scanner.ConfigFileName = path;
            AddToRecentFileList(path, GetFileType(path));
        }

        #endregion

        #region Statistics

        /// <summary>Reads a statistics file; a valid one joins the recent files.</summary>
        public GlobalEnumerations.ScannerObjectStates GetScannerStatistics(string path, out StatScanner stats)
        {
            GlobalEnumerations.ScannerObjectStates state;
            // stats is a new object even on failure, so callers go by the returned state, not by
            // stats being non-null.
            stats = new StatScanner();
            XElement root = LoadXml(path, out state);
            // Malformed XML and a well-formed file with another root both count as not a
            // statistics file.
            if (state == GlobalEnumerations.ScannerObjectStates.ScannerExceptionError || (root != null && root.Name != "statistics"))
            {
                return GlobalEnumerations.ScannerObjectStates.FileIsNotSTATISTICSFile;
            }
            // An unreadable file maps to ScannerErrorLoading; the only state left with a null root
            // is FileNotFoundError, returned as it is below.
            if (state == GlobalEnumerations.ScannerObjectStates.FileAccessError)
            {
                return GlobalEnumerations.ScannerObjectStates.ScannerErrorLoading;
            }
            if (root == null)
            {
                return state;
            }
            stats.Model = (string)root.Attribute("model") ?? "";
            stats.SerialNumber = (string)root.Attribute("serial") ?? "";
            stats.Firmware = (string)root.Attribute("firmware") ?? "";
            // Counters keep file order; a counter lacking its name or value attribute is added
            // with null in that place.
            foreach (XElement counter in root.Elements("counter"))
            {
                stats.Counters.Add(new KeyValuePair<string, string>((string)counter.Attribute("name"), (string)counter.Attribute("value")));
            }
            string model = stats.Model;
            // The statistics are filled in before the plug-in check, so on PluginNotFoundError
            // stats holds the file's data but is neither marked saved nor added to the recent
            // files.
            if (!GetPlugIns().Any(p => p.Model == model))
            {
                return GlobalEnumerations.ScannerObjectStates.PluginNotFoundError;
            }
            stats.IsSavedToPC = true;
            AddToRecentFileList(path, GlobalEnumerations.FileTypes.StatFile);
            return GlobalEnumerations.ScannerObjectStates.Valid;
        }

        /// <summary>Writes a statistics file, marks it saved and adds it to the recent files.</summary>
        public void SaveStatistics(StatScanner stats, string path)
        {
            // The layout is the one GetScannerStatistics reads: a statistics root with model,
            // serial and firmware attributes and one counter element per pair, in list order.
            new XElement("statistics", new XAttribute("model", stats.Model), new XAttribute("serial", stats.SerialNumber), new XAttribute("firmware", stats.Firmware ?? ""),
                stats.Counters.Select(c => new XElement("counter", new XAttribute("name", c.Key), new XAttribute("value", c.Value ?? "")))).Save(path);
            stats.IsSavedToPC = true;
            AddToRecentFileList(path, GlobalEnumerations.FileTypes.StatFile);
        }

        /// <summary>The statistics files at the top of a folder.</summary>
        public List<ScannerFileItem> GetStatFilesFromFolder(string folder)
        {
            List<ScannerFileItem> files = new List<ScannerFileItem>();
            if (!Directory.Exists(folder))
            {
                return files;
            }
            // Only the top level is searched, in path order, and a file is loaded only when its
            // extension is .ngstat.
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                GlobalEnumerations.ScannerObjectStates state;
                XElement root = GetFileType(file) == GlobalEnumerations.FileTypes.StatFile ? LoadXml(file, out state) : null;
                // A .ngstat file that is missing, unreadable, malformed or has another root is
                // skipped without being reported.
                if (root != null && root.Name == "statistics")
                {
                    files.Add(new ScannerFileItem { FilenameWithPath = file, Type = GlobalEnumerations.FileTypes.StatFile, Model = (string)root.Attribute("model") ?? "", SerialNumber = (string)root.Attribute("serial") ?? "" });
                }
            }
            return files;
        }

        #endregion

        #region SMS and staging packages

        /// <summary>Reads an SMS package; forView adds a valid one to the recent files.</summary>
        public SMSPackage GetSMSPackage(string path, bool forView)
        {
            GlobalEnumerations.ScannerObjectStates state;
            // Defaults come from the path: "Packs/Line1.ngsms" gives DisplayFilename "Line1.ngsms"
            // and Name "Line1"; a name attribute below replaces Name.
            SMSPackage package = new SMSPackage { FileName = path, DisplayFilename = Path.GetFileName(path), Name = Path.GetFileNameWithoutExtension(path) };
            XElement root = LoadXml(path, out state);
            // Only a missing file gets NotFound; unreadable and malformed files both fall to
            // Invalid below.
            if (state == GlobalEnumerations.ScannerObjectStates.FileNotFoundError)
            {
                package.Status = GlobalEnumerations.SMSPackageStates.NotFound;
                return package;
            }
            // One rule without a model invalidates the whole package, so a package loads either
            // with all its rules or with none.
            if (root == null || root.Name != "smspackage" || root.Elements("rule").Any(r => string.IsNullOrEmpty((string)r.Attribute("model"))))
            {
                package.Status = GlobalEnumerations.SMSPackageStates.Invalid;
                return package;
            }
            if (!string.IsNullOrEmpty((string)root.Attribute("name")))
            {
                package.Name = (string)root.Attribute("name");
            }
            // Configuration and firmware default to empty strings; SaveStagingFiles reads an empty
            // firmware as the configuration's own.
            foreach (XElement rule in root.Elements("rule"))
            {
                package.Rules.Add(new SMSRule { Model = (string)rule.Attribute("model"), Configuration = (string)rule.Attribute("configuration") ?? "", Firmware = (string)rule.Attribute("firmware") ?? "" });
            }
            package.Status = GlobalEnumerations.SMSPackageStates.Valid;
            package.GlobalData.IsSaved = true;
            // With forView false a valid package is returned without touching the recent files.
            if (forView)
            {
                AddToRecentFileList(path, GlobalEnumerations.FileTypes.RSMFile);
            }
            return package;
        }

        /// <summary>Reads a saved staging package, as GetSMSPackage reads an SMS package.</summary>
        public SMSPackage GetSFDPackage(string path)
        {
            // Staging packages share the SMS package format and are always recorded in the recent
            // files, under the RSMFile type.
            return GetSMSPackage(path, true);
        }

        /// <summary>
        /// Writes an SMS package file (leaving out rules without a model), marks it saved and adds
        /// it to the recent files.
        /// </summary>
        public void SaveSMSPackage(SMSPackage package, string path)
        {
            // Leaving out model-less rules keeps the file loadable by GetSMSPackage, which rejects
            // a package if any rule lacks a model; the dropped rules stay in package.Rules in
            // memory.
            new XElement("smspackage", new XAttribute("name", package.Name ?? ""),
                package.Rules.Where(r => !string.IsNullOrEmpty(r.Model)).Select(r => new XElement("rule", new XAttribute("model", r.Model ?? ""), new XAttribute("configuration", r.Configuration ?? ""), new XAttribute("firmware", r.Firmware ?? "")))).Save(path);
            package.FileName = path;
            package.DisplayFilename = Path.GetFileName(path);
            package.Status = GlobalEnumerations.SMSPackageStates.Valid;
            package.GlobalData.IsSaved = true;
            AddToRecentFileList(path, GlobalEnumerations.FileTypes.RSMFile);
        }

        /// <summary>
        /// Writes one staging file per rule of the package into a folder: the rule's configuration
        /// for its model and firmware (the configuration's own where the rule has none). Returns
        /// the files written.
        /// </summary>
        public List<string> SaveStagingFiles(SMSPackage package, string folder)
        {
            List<string> written = new List<string>();
            foreach (SMSRule rule in package.Rules)
            {
                // Each rule's Configuration is taken as a configuration file path and read through
                // the full plug-in check.
                Scanner configuration = ReadConfiguration(rule.Configuration);
                // Only file-level failures stop the export; a configuration that loaded but failed
                // the plug-in or parameter checks is still written. A throw here leaves the files
                // already written in the folder and the package not marked saved.
                if (configuration.State == GlobalEnumerations.ScannerObjectStates.FileNotFoundError || configuration.State == GlobalEnumerations.ScannerObjectStates.ScannerExceptionError || configuration.State == GlobalEnumerations.ScannerObjectStates.FileAccessError)
                {
                    throw new IOException("The configuration " + rule.Configuration + " cannot be read.");
                }
                // SafeName swaps characters not allowed in file names for underscores, so a
                // ConfigName "A/B" becomes "A_B.ngstage".
                string name = SafeName(configuration.ConfigName);
                string file = Path.Combine(folder, name + ".ngstage");
                // Names are made unique only among files of this call: two configurations named
                // "Line1" give "Line1.ngstage" and "Line1_2.ngstage", a third "Line1_3.ngstage"; a
                // file already in the folder under that name is overwritten by Save.
                for (int i = 2; written.Contains(file); i++)
                {
                    file = Path.Combine(folder, name + "_" + i + ".ngstage");
                }
                // A model-less rule keeps the configuration's model and an empty firmware keeps
                // its firmware; any other value replaces them only in the written file, not in the
                // Scanner read.
                ConfigurationElement(configuration, string.IsNullOrEmpty(rule.Model) ? configuration.Model : rule.Model, rule.Firmware == "" ? configuration.Firmware : rule.Firmware).Save(file);
                written.Add(file);
            }
            package.GlobalData.IsSaved = true;
            return written;
        }

        /// <summary>
        /// The staging files in a folder: each .ngstage at its top is a parent scanner, those in
        /// a subfolder of the same name are its children.
        /// </summary>
        public Dictionary<RSMScanner, List<RSMScanner>> GetSFDScannerTreeFromPath(string folder)
        {
            Dictionary<RSMScanner, List<RSMScanner>> tree = new Dictionary<RSMScanner, List<RSMScanner>>();
            if (!Directory.Exists(folder))
            {
                return tree;
            }
            // Parents are taken from the top level only, in path order; files that cannot be
            // loaded or whose root is not configuration are skipped.
            foreach (string file in Directory.GetFiles(folder, "*.ngstage").OrderBy(f => f))
            {
                RSMScanner parent = ReadStagingScanner(file);
                if (parent == null)
                {
                    continue;
                }
                List<RSMScanner> children = new List<RSMScanner>();
                // The child folder shares the parent file's name without extension:
                // "Line1.ngstage" pairs with the folder "Line1", and only that folder's top level
                // is read.
                string childFolder = Path.Combine(folder, Path.GetFileNameWithoutExtension(file));
                if (Directory.Exists(childFolder))
                {
                    children.AddRange(Directory.GetFiles(childFolder, "*.ngstage").OrderBy(f => f).Select(ReadStagingScanner).Where(c => c != null));
                }
                // A parent without a child folder still gets an empty list, so every readable
                // parent is a key.
                tree[parent] = children;
            }
            return tree;
        }

        /// <summary>
        /// Reads only a staging file's name, model and firmware, without plug-in checks; null when
        /// the file cannot be loaded or its root is not configuration, with missing attributes as
        /// empty strings.
        /// </summary>
        private static RSMScanner ReadStagingScanner(string file)
        {
            GlobalEnumerations.ScannerObjectStates state;
            XElement root = LoadXml(file, out state);
            if (root == null || root.Name != "configuration")
            {
                return null;
            }
            return new RSMScanner { ConfigName = (string)root.Attribute("name") ?? "", Model = (string)root.Attribute("model") ?? "", Firmware = (string)root.Attribute("firmware") ?? "", FileName = file };
        }

        #endregion

        #region Data formatting rules

        /// <summary>
        /// The rule library is rules.xml in UserDataFolder; the path is rebuilt on each use.
        /// </summary>
        private string RulesFile
        {
            get { return Path.Combine(UserDataFolder, "rules.xml"); }
        }

        /// <summary>
        /// Returns null, not an empty dictionary, for a missing, unreadable or wrong-root file or
        /// for any rule whose id is not an integer, so one bad id rejects the whole file. A later
        /// rule with a repeated id replaces the earlier one.
        /// </summary>
        private static Dictionary<int, ADFRule> ReadRules(string file)
        {
            GlobalEnumerations.ScannerObjectStates state;
            XElement root = LoadXml(file, out state);
            if (root == null || root.Name != "rules")
            {
                return null;
            }
            Dictionary<int, ADFRule> rules = new Dictionary<int, ADFRule>();
            foreach (XElement rule in root.Elements("rule"))
            {
                int id;
                if (!int.TryParse((string)rule.Attribute("id"), out id))
                {
                    return null;
                }
                rules[id] = new ADFRule { Id = id, Name = (string)rule.Attribute("name") ?? "", Criteria = (string)rule.Attribute("criteria") ?? "", Action = (string)rule.Attribute("action") ?? "" };
            }
            return rules;
        }

        /// <summary>The rule library (rules.xml in the user data).</summary>
        public Dictionary<int, ADFRule> GetRules()
        {
            // An absent or invalid library reads as empty, so the first import starts a new one.
            return ReadRules(RulesFile) ?? new Dictionary<int, ADFRule>();
        }

        private void SaveRules(Dictionary<int, ADFRule> rules)
        {
            // The user data folder is created first so the first save can succeed; the whole file
            // is rewritten each time, with rules sorted by id.
            Directory.CreateDirectory(UserDataFolder);
            new XElement("rules", rules.Values.OrderBy(r => r.Id).Select(r => new XElement("rule",
                new XAttribute("id", r.Id), new XAttribute("name", r.Name), new XAttribute("criteria", r.Criteria), new XAttribute("action", r.Action)))).Save(RulesFile);
        }

        /// <summary>
        /// Adds a rule file's rules to the library; replace says whether a rule with the same id
        /// is replaced. The file's rules come back by id.
        /// </summary>
        public GlobalEnumerations.IOReturnCodes ImportADFRule(string file, bool replace, out Dictionary<int, ADFRule> rules)
        {
            // The file is checked by the same reader as the library, so a single non-integer id
            // rejects the import before the library is touched.
            rules = ReadRules(file);
            if (rules == null)
            {
                // On failure the out dictionary is set to an empty one rather than left null.
                rules = new Dictionary<int, ADFRule>();
                return GlobalEnumerations.IOReturnCodes.RETURN_INVALID_DATA;
            }
            Dictionary<int, ADFRule> library = GetRules();
            foreach (ADFRule rule in rules.Values)
            {
                // Example: the library holds id 5 and the file ids 5 and 7; with replace false 7
                // is added and the old 5 kept, with replace true both come from the file. The out
                // dictionary holds both file rules either way.
                if (replace || !library.ContainsKey(rule.Id))
                {
                    library[rule.Id] = rule;
                }
            }
            // The library is written back even when no rule was added.
            SaveRules(library);
            return GlobalEnumerations.IOReturnCodes.IORcSuccess;
        }

        #endregion
    }
}
