/*
 * Keeps one process-wide manager that loads appconfig.xml from the program folder and, when it
 * exists, the user's user.xml with preferences, recent files and the saved window placement.
 * GetManager builds it lazily from the application domain's base folder, and SetManager lets
 * another instance take its place. Recent-file and window changes are written back at once through
 * SaveUserData, which rebuilds user.xml from memory each time. Version text comes from
 * ProgramVersion. Vendor text and images come from a Vendor folder beside the program, and a
 * vendor.xml in that folder makes the program count as OEM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGApplicationManager
{
    /// <summary>
    /// The program's one manager: settings, user data, files, plug-ins and scanners. It holds no
    /// WPF-typed field, so tests load it under Mono.
    /// </summary>
    public partial class ApplicationManager
    {
        /// <summary>
        /// The shared instance, null until GetManager or SetManager fills it.
        /// </summary>
        private static ApplicationManager _Manager;
        private readonly string _ProgramFolder;
        /// <summary>
        /// True when no user.xml existed at construction. It stays fixed for the manager's
        /// lifetime, even after SaveUserData writes the file.
        /// </summary>
        private readonly bool _FirstRun;
        /// <summary>
        /// Newest first. Paths added through AddToRecentFileList are full paths, while paths loaded
        /// from user.xml are kept as written.
        /// </summary>
        private readonly List<FileItem> _RecentFiles = new List<FileItem>();
        /// <summary>
        /// The saved window element, kept as XML so SaveUserData can write it back unchanged. It is
        /// null until it is loaded or SaveWindowInfo sets it.
        /// </summary>
        private XElement _WindowInfo;

        /// <summary>The main window, as an object so that this class holds no WPF type.</summary>
        public object MainWindowObject { get; set; }

        public AppSettings Resources { get; private set; }

        public RSMControl RSMControl { get; private set; }

        public bool IsDSLTabOpen { get; set; }

        /// <summary>The program's version; the entry assembly's unless set.</summary>
        internal Version ProgramVersion { get; set; }

        public static ApplicationManager GetManager()
        {
            if (_Manager == null)
            {
                // The application domain's base directory is the program folder, so appconfig.xml
                // and the Vendor folder are looked up there.
                _Manager = new ApplicationManager(AppDomain.CurrentDomain.BaseDirectory);
            }
            return _Manager;
        }

        /// <summary>Makes a manager the one that GetManager gives.</summary>
        internal static void SetManager(ApplicationManager manager)
        {
            _Manager = manager;
        }

        /// <summary>Loads the settings beside the program and the user's data.</summary>
        internal ApplicationManager(string programFolder)
        {
            _ProgramFolder = programFolder;
            Resources = new AppSettings(Path.Combine(programFolder, "appconfig.xml"));
            // Falls back to the executing assembly when there is no entry assembly.
            ProgramVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            RSMControl = new RSMControl();
            // Gives RSMControl this manager's GetLatestPlugIn, so RSMControl can find the newest
            // plug-in for a model.
            RSMControl.LatestPlugInLookup = GetLatestPlugIn;

            // Resources must be loaded first, because UserDataFolder reads the userdata setting
            // from it.
            string userFile = UserDataFile;
            _FirstRun = !File.Exists(userFile);
            if (!_FirstRun)
            {
                LoadUserData(userFile);
            }
        }

        public static class Paths
        {
            public static string StatisticsPath
            {
                // A relative configured location is resolved against the current working
                // directory.
                get { return Path.GetFullPath(GetManager().Resources.GetSettingNode("/appconfig/settings/file/statistics/location")); }
            }
        }

        internal string UserDataFolder
        {
            get { return Path.GetFullPath(Resources.GetSettingNode("/appconfig/settings/userdata")); }
        }

        private string UserDataFile
        {
            get { return Path.Combine(UserDataFolder, "user.xml"); }
        }

        #region User data

        public bool IsFirstRun()
        {
            return _FirstRun;
        }

        private void LoadUserData(string userFile)
        {
            try
            {
                XElement root = XElement.Load(userFile);
                foreach (XElement preference in root.Elements("preferences").Elements("preference"))
                {
                    // Each stored preference is pushed into Resources, so the user's value
                    // replaces the settings' value for that id.
                    Resources.PreferenceSet((string)preference.Attribute("id"), (string)preference.Attribute("value"));
                }
                foreach (XElement file in root.Elements("recentfiles").Elements("file"))
                {
                    GlobalEnumerations.FileTypes type;
                    // An unknown or missing type leaves type at the enum's default value, and the
                    // entry is still added rather than skipped.
                    Enum.TryParse((string)file.Attribute("type"), out type);
                    _RecentFiles.Add(new FileItem { FilenameWithPath = (string)file.Attribute("path"), Type = type });
                }
                _WindowInfo = root.Element("window");
            }
            catch (Exception)
            {
                // An unreadable user.xml is left behind like a missing one: defaults stand.
            }
        }

        /// <summary>Writes the preferences, recent files and window info to user.xml.</summary>
        public void SaveUserData()
        {
            // Rebuilds the whole document from memory, so anything else in the old user.xml is
            // dropped. A null preference value is written as an empty string.
            XElement root = new XElement("user",
                new XElement("preferences", Resources.Preferences.Values.Select(p => new XElement("preference", new XAttribute("id", p.Id), new XAttribute("value", p.Value ?? "")))),
                new XElement("recentfiles", _RecentFiles.Select(f => new XElement("file", new XAttribute("path", f.FilenameWithPath), new XAttribute("type", f.Type)))));
            if (_WindowInfo != null)
            {
                root.Add(_WindowInfo);
            }
            // Creates the user data folder when it is missing and leaves an existing one as it is.
            Directory.CreateDirectory(UserDataFolder);
            root.Save(UserDataFile);
        }

        public void SaveWindowInfo(double top, double left, double height, double width, short state)
        {
            _WindowInfo = new XElement("window", new XAttribute("top", top), new XAttribute("left", left),
                new XAttribute("height", height), new XAttribute("width", width), new XAttribute("state", state));
            // Saves at once, so the placement is stored without waiting for another save.
            SaveUserData();
        }

        /// <summary>The saved window position, size and state; false when none was saved.</summary>
        public bool GetWindowInfo(out double top, out double left, out double height, out double width, out short state)
        {
            top = left = height = width = 0;
            state = 0;
            if (_WindowInfo == null)
            {
                return false;
            }
            // Each attribute's text is parsed by the explicit XAttribute conversion.
            top = (double)_WindowInfo.Attribute("top");
            left = (double)_WindowInfo.Attribute("left");
            height = (double)_WindowInfo.Attribute("height");
            width = (double)_WindowInfo.Attribute("width");
            // The state is read as an int and then narrowed to short, matching the short that
            // SaveWindowInfo wrote.
            state = (short)(int)_WindowInfo.Attribute("state");
            return true;
        }

        /// <summary>The recent files, newest first.</summary>
        public List<FileItem> GetRecentFiles()
        {
            // Returns a copy, so callers cannot change the stored list.
            return new List<FileItem>(_RecentFiles);
        }

        /// <summary>Puts a file at the top of the recent files, keeping the settings' maximum.</summary>
        public void AddToRecentFileList(string path, GlobalEnumerations.FileTypes type)
        {
            // Uses the full path, so the same file given as a relative path and as an absolute
            // path matches in the case-insensitive removal below.
            string fullPath = Path.GetFullPath(path);
            // Removing any earlier entry for the file first means it moves to the top instead of
            // appearing twice.
            _RecentFiles.RemoveAll(f => string.Equals(f.FilenameWithPath, fullPath, StringComparison.OrdinalIgnoreCase));
            _RecentFiles.Insert(0, new FileItem { FilenameWithPath = fullPath, Type = type });
            int max;
            // A missing or non-numeric max falls back to 10. For example, with max 3 and four
            // entries after the insert, RemoveRange(3, 1) drops the oldest entry.
            if (!int.TryParse(Resources.GetSettingNode("/appconfig/settings/recentfiles/max"), out max))
            {
                max = 10;
            }
            if (_RecentFiles.Count > max)
            {
                _RecentFiles.RemoveRange(max, _RecentFiles.Count - max);
            }
            SaveUserData();
        }

        public void DeleteFromRecentFileList(FileItem item)
        {
            _RecentFiles.RemoveAll(f => string.Equals(f.FilenameWithPath, item.FilenameWithPath, StringComparison.OrdinalIgnoreCase));
            SaveUserData();
        }

        #endregion

        #region Version and vendor

        public string GetApplicationVersionNumber()
        {
            // Version parts that were never set are -1, so Build is clamped to 0. A version of 2.1
            // therefore gives "2.1.0".
            return ProgramVersion.Major + "." + ProgramVersion.Minor + "." + Math.Max(ProgramVersion.Build, 0);
        }

        public string GetApplicationBuildNumber()
        {
            // An unset Revision of -1 is shown as "0".
            return Math.Max(ProgramVersion.Revision, 0).ToString();
        }

        public bool IsBeta()
        {
            // Only the exact text "1" counts as beta.
            return Resources.GetSettingNode("/appconfig/settings/beta") == "1";
        }

        private string VendorFolder
        {
            get { return Path.Combine(_ProgramFolder, "Vendor"); }
        }

        public bool IsOEM
        {
            // Checked on every access, so adding or removing vendor.xml takes effect without a
            // restart.
            get { return File.Exists(Path.Combine(VendorFolder, "vendor.xml")); }
        }

        /// <summary>The vendor's text for a key, such as product-name or copyright.</summary>
        public string GetVendorText(string key)
        {
            if (!IsOEM)
            {
                return null;
            }
            // The file is read again on each call. The first text element whose key matches wins,
            // and no match gives null.
            XElement text = XElement.Load(Path.Combine(VendorFolder, "vendor.xml")).Elements("text").FirstOrDefault(t => (string)t.Attribute("key") == key);
            return text == null ? null : text.Value;
        }

        /// <summary>The vendor's image named by key (key.png in the Vendor folder), or null.</summary>
        public ImageSource GetVendorImage(string key)
        {
            string file = Path.Combine(VendorFolder, key + ".png");
            if (!File.Exists(file))
            {
                return null;
            }
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open once the
            // image is built.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(file);
            image.EndInit();
            return image;
        }

        #endregion
    }
}
