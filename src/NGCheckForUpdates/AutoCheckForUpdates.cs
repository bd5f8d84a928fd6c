using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using NGApplicationManager;
using NGSolutionGlobals;
using NGSolutionGlobals.DeviceElements;

namespace NGCheckForUpdates
{
    public class AutoUpdateCheckEventArgs : EventArgs
    {
        public GlobalEnumerations.AutoUpdateState UpdateState { get; set; }
        public CheckForUpdatesInfo UpdateInfo { get; set; }
    }

    public class AutoUpdateCompleteEventArgs : EventArgs
    {
    }

    public class AutoUpdateProgressEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Checks the update feed (the settings' update address) for a newer application and newer
    /// plug-ins of the imported models, in the background or at once.
    /// </summary>
    public class AutoCheckForUpdates
    {
        public delegate void AutoUpdateCheckCompleteEventHandler(object sender, AutoUpdateCheckEventArgs e);
        public event AutoUpdateCheckCompleteEventHandler AutoUpdateCheckCompleteEvent;

        private volatile bool _Cancelled;
        private Thread _Worker;

        public CheckForUpdatesInfo UpdateInfo { get; set; } = new CheckForUpdatesInfo();

        /// <summary>Starts the check on a background thread; AutoUpdateCheckCompleteEvent tells the result.</summary>
        public void StartAutoCheckForUpdates()
        {
            _Cancelled = false;
            _Worker = new Thread(() =>
            {
                GlobalEnumerations.AutoUpdateState state = CheckForUpdates();
                if (!_Cancelled)
                {
                    AutoUpdateCheckCompleteEvent?.Invoke(this, new AutoUpdateCheckEventArgs { UpdateState = state, UpdateInfo = UpdateInfo });
                }
            });
            _Worker.IsBackground = true;
            _Worker.Start();
        }

        /// <summary>Stops a running check: it raises nothing and its finds are dropped.</summary>
        public void CancelCheckForUpdates()
        {
            _Cancelled = true;
        }

        /// <summary>
        /// Fetches the feed and fills UpdateInfo with what is newer than what is here. The update
        /// process it starts is the manager's until it is cancelled.
        /// </summary>
        public GlobalEnumerations.AutoUpdateState CheckForUpdates()
        {
            ApplicationManager manager = ApplicationManager.GetManager();
            UpdateInfo.Updates.Clear();
            XElement feed;
            Uri feedUri;
            try
            {
                feedUri = new Uri(manager.Resources.GetSettingNode("/appconfig/settings/updates/feed"));
                using (WebClient client = new WebClient())
                {
                    feed = XElement.Parse(client.DownloadString(feedUri));
                }
            }
            catch (Exception)
            {
                return GlobalEnumerations.AutoUpdateState.CheckFailed;
            }
            if (_Cancelled)
            {
                return GlobalEnumerations.AutoUpdateState.Cancelled;
            }

            XElement application = feed.Element("application");
            if (application != null && manager.CompareFirmware(manager.GetApplicationVersionNumber(), (string)application.Attribute("version")) == GlobalEnumerations.FirmwareCompareReturnCodes.NEWER)
            {
                UpdateInfo.Updates.Add(new UpdateItem { Version = (string)application.Attribute("version"), Url = new Uri(feedUri, (string)application.Attribute("url")).AbsoluteUri });
            }
            foreach (XElement plugin in feed.Elements("plugin"))
            {
                string model = (string)plugin.Attribute("model") ?? "";
                string firmware = (string)plugin.Attribute("firmware") ?? "";
                ScannerPlugIn latest = manager.GetLatestPlugIn(model);
                if (latest.IsAvailable && manager.CompareFirmware(latest.Firmware, firmware) == GlobalEnumerations.FirmwareCompareReturnCodes.NEWER
                    && !UpdateInfo.Updates.Any(u => u.Model == model && u.Version == firmware))
                {
                    UpdateInfo.Updates.Add(new UpdateItem { Model = model, Version = firmware, Url = new Uri(feedUri, (string)plugin.Attribute("url")).AbsoluteUri });
                }
            }
            manager.UpdateProcess = UpdateInfo;
            return UpdateInfo.Updates.Count > 0 ? GlobalEnumerations.AutoUpdateState.UpdatesAreAvailable : GlobalEnumerations.AutoUpdateState.NoUpdatesAvailable;
        }

        /// <summary>
        /// Fetches an update into a temporary file (its LocalFile). A plug-in is then imported; the
        /// application's installer is left for the caller to start.
        /// </summary>
        public static GlobalEnumerations.IOReturnCodes Download(UpdateItem item)
        {
            string name = Path.GetFileName(new Uri(item.Url).LocalPath);
            item.LocalFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + name);
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(item.Url, item.LocalFile);
            }
            if (item.IsApplication)
            {
                return GlobalEnumerations.IOReturnCodes.IORcSuccess;
            }
            string firmware = "", model = "";
            return ApplicationManager.GetManager().ImportPlugin(item.LocalFile, ref firmware, ref model);
        }
    }
}
