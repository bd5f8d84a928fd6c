/*
 * Builds a throwaway environment for one test: a unique temporary root holding a program folder
 * with a copy of the shipped appconfig.xml, a user-data folder reached through APPDATA, and a
 * devices folder reached through SCANNER_DRIVER_DEVICES. The constructor points both variables
 * there and then loads a manager, so the variables must be set before any manager exists. Helpers
 * write arbitrary files, plugin files and device files under the root, and Dispose clears the
 * devices variable and deletes the root.
 */
using System;
using System.IO;
using NGApplicationManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGTests
{
    /// <summary>
    /// A temporary program folder (with the shipped settings), user-data folder (APPDATA) and
    /// devices folder (SCANNER_DRIVER_DEVICES), and a manager loaded from them.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        public string Root { get; }
        public string ProgramFolder { get; }
        public string DevicesFolder { get; }
        public ApplicationManager Manager { get; private set; }

        public TestEnvironment()
        {
            // A new GUID per environment keeps every test's folders apart.
            Root = Path.Combine(Path.GetTempPath(), "ngtests_" + Guid.NewGuid().ToString("N"));
            ProgramFolder = Path.Combine(Root, "program");
            DevicesFolder = Path.Combine(Root, "devices");
            Directory.CreateDirectory(ProgramFolder);
            Directory.CreateDirectory(DevicesFolder);
            // Each test gets its own copy of appconfig.xml, so tests that edit it leave the one
            // beside the binaries unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appconfig.xml"), Path.Combine(ProgramFolder, "appconfig.xml"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "appdata"));
            Environment.SetEnvironmentVariable("SCANNER_DRIVER_DEVICES", DevicesFolder);
            Reload();
        }

        /// <summary>A new manager, as at the next start of the program.</summary>
        public ApplicationManager Reload()
        {
            // A new manager over the same folders rereads the settings and the saved user data;
            // SetManager makes it the manager used process-wide, replacing the previous one.
            Manager = new ApplicationManager(ProgramFolder);
            ApplicationManager.SetManager(Manager);
            return Manager;
        }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Root, name);
            // Creates any subfolders named in the path, such as f/sub or server.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string WritePlugin(string model, string firmware, string name = null)
        {
            // The default name is model_firmware.ngplugin under Root; the plugin lists one version
            // and two parameters, Beeper with default 1 and Illumination with default 0.
            return Write(name ?? (model + "_" + firmware + ".ngplugin"),
                "<plugin model='" + model + "' firmware='" + firmware + "'>" +
                "<version firmware='" + firmware + "' capability='BOTH'/>" +
                "<parameter id='1' name='Beeper' default='1'/><parameter id='2' name='Illumination' default='0'/></plugin>");
        }

        public void Import(string model, string firmware)
        {
            string fw = "", name = "";
            // The firmware and name handed back through the ref arguments are not used; only the
            // success code is checked.
            Assert.Equal(NGSolutionGlobals.GlobalEnumerations.IOReturnCodes.IORcSuccess, Manager.ImportPlugin(WritePlugin(model, firmware), ref fw, ref name));
        }

        public void WriteDevice(string name, string attributes, string content = "")
        {
            // The attributes and content are inserted as given with no escaping, so callers pass
            // ready-made XML with single quotes.
            File.WriteAllText(Path.Combine(DevicesFolder, name + ".xml"), "<scanner " + attributes + ">" + content + "</scanner>");
        }

        public void Dispose()
        {
            // Only the devices variable is cleared; APPDATA keeps pointing at the deleted root
            // until the next environment sets it.
            Environment.SetEnvironmentVariable("SCANNER_DRIVER_DEVICES", null);
            try
            {
                // A deletion that fails with an IOException is ignored, so cleanup never fails a
                // test that has passed.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
