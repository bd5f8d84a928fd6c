using System.Collections.Generic;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A file the program knows, such as an entry of the recent files.
    /// </summary>
    public class FileItem
    {
        public string FilenameWithPath { get; set; } = "";
        public GlobalEnumerations.FileTypes Type { get; set; }

        public override string ToString()
        {
            return System.IO.Path.GetFileName(FilenameWithPath);
        }
    }

    /// <summary>
    /// A statistics file found in a folder, with the scanner it was read from.
    /// </summary>
    public class ScannerFileItem : FileItem
    {
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";

        public override string ToString()
        {
            return System.IO.Path.GetFileName(FilenameWithPath) + "  (" + Model + " " + SerialNumber + ")";
        }
    }

    /// <summary>
    /// A data formatting rule: what scanned data it matches and what it does with it.
    /// </summary>
    public class ADFRule
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Criteria { get; set; } = "";
        public string Action { get; set; } = "";

        public override string ToString()
        {
            return Id + "  " + Name + "  " + Criteria + " -> " + Action;
        }
    }

    /// <summary>
    /// One rule of an SMS or staging package: scanners of a model get a configuration and a
    /// firmware.
    /// </summary>
    public class SMSRule
    {
        public string Model { get; set; } = "";
        public string Configuration { get; set; } = "";
        public string Firmware { get; set; } = "";
    }

    public class SMSGlobalData
    {
        public bool IsSaved { get; set; }
    }

    /// <summary>
    /// A remote-management (SMS) package, or a staging package of the same shape.
    /// </summary>
    public class SMSPackage
    {
        public GlobalEnumerations.SMSPackageStates Status { get; set; }
        public string Name { get; set; } = "";
        public string DisplayFilename { get; set; } = "";
        public string FileName { get; set; } = "";
        public SMSGlobalData GlobalData { get; } = new SMSGlobalData();
        public List<SMSRule> Rules { get; } = new List<SMSRule>();
    }

    /// <summary>
    /// What an update check asks for, and what it found.
    /// </summary>
    public class CheckForUpdatesInfo
    {
        public enum CheckForUpdatesMode
        {
            DisplayDialog,
            DisplayClosingConfirmation
        }

        public GlobalEnumerations.CheckForUpdatesType UpdateType { get; set; }
        public CheckForUpdatesMode AutoInstallMode { get; set; }
        public List<UpdateItem> Updates { get; } = new List<UpdateItem>();
    }

    /// <summary>
    /// One update the feed offers: the application (Model empty) or a plug-in of a model.
    /// </summary>
    public class UpdateItem
    {
        public string Model { get; set; } = "";
        public string Version { get; set; } = "";
        public string Url { get; set; } = "";
        public string LocalFile { get; set; }
        public bool IsApplication { get { return Model == ""; } }

        public override string ToString()
        {
            return IsApplication ? "Application " + Version : "Plug-in " + Model + " firmware " + Version;
        }
    }
}

namespace NGSolutionGlobals
{
    /// <summary>One piece of data a scanner scanned, with its time and scanner.</summary>
    public class ScannedData
    {
        public System.DateTime Time { get; set; }
        public string Scanner { get; set; } = "";
        public string Data { get; set; } = "";
    }
}
