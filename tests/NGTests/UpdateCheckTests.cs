/*
 * Tests the update check against a feed file the test writes under the root: UseFeed writes it,
 * points the settings' feed address at its file URI and reloads the manager with program version
 * 1.2.0.5. Check runs a synchronous check and hands back the info object it fills, while the
 * background test waits on the completion event instead. Plugin updates are offered only where
 * they are newer than an imported plugin, and downloading one imports it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NGCheckForUpdates;
using NGSolutionGlobals;
using Xunit;
using State = NGSolutionGlobals.GlobalEnumerations.AutoUpdateState;

namespace NGTests
{
    /// <summary>The update check job, against a feed file the test writes.</summary>
    public class UpdateCheckTests : IDisposable
    {
        private readonly TestEnvironment _Env = new TestEnvironment();

        public void Dispose()
        {
            _Env.Dispose();
        }

        private void UseFeed(string applicationVersion, string plugins)
        {
            // Entry URLs are relative; the tests expect them to be resolved against the feed's
            // folder.
            string feed = _Env.Write("server/updates.xml", "<updates><application version='" + applicationVersion + "' url='setup.exe'/>" + plugins + "</updates>");
            string settings = Path.Combine(_Env.ProgramFolder, "appconfig.xml");
            // The shipped feed address is swapped for the file URI of the written feed; the reload
            // that follows makes the manager read the new address.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://www.scannervendor.example/updates.xml", new Uri(feed).AbsoluteUri));
            // The program version is set after the reload because Reload builds a new manager
            // without it.
            _Env.Reload().ProgramVersion = new Version(1, 2, 0, 5);
        }

        private static State Check(out CheckForUpdatesInfo info)
        {
            AutoCheckForUpdates check = new AutoCheckForUpdates();
            // UpdateInfo is taken before the check runs; the tests rely on the check filling this
            // same object.
            info = check.UpdateInfo;
            return check.CheckForUpdates();
        }

        [Fact]
        public void NewerApplicationFoundAndEqualOneNot()
        {
            CheckForUpdatesInfo info;
            UseFeed("1.3.0", "");
            // 1.3.0 is newer than 1.2.0, so one application update is found, its URL resolved to
            // the server folder.
            Assert.Equal(State.UpdatesAreAvailable, Check(out info));
            UpdateItem item = info.Updates.Single();
            Assert.True(item.IsApplication);
            Assert.EndsWith("/server/setup.exe", item.Url);
            // An equal version 1.2.0 is not an update and leaves the list empty.
            UseFeed("1.2.0", "");
            Assert.Equal(State.NoUpdatesAvailable, Check(out info));
            Assert.Empty(info.Updates);
        }

        [Fact]
        public void NewerPluginFoundOnlyForAnImportedModel()
        {
            _Env.Import("DS1", "1.0");
            _Env.WritePlugin("DS1", "1.1", "server/ds1.ngplugin");
            // Application 1.0.0 is older than the program. DS1 1.1 beats the imported 1.0, DS1 0.9
            // does not, and DS7 has no imported plugin, so only one item is expected.
            UseFeed("1.0.0", "<plugin model='DS1' firmware='1.1' url='ds1.ngplugin'/><plugin model='DS1' firmware='0.9' url='old.ngplugin'/><plugin model='DS7' firmware='5.0' url='ds7.ngplugin'/>");
            CheckForUpdatesInfo info;
            Assert.Equal(State.UpdatesAreAvailable, Check(out info));
            UpdateItem item = info.Updates.Single();
            Assert.Equal(new[] { "DS1", "1.1" }, new[] { item.Model, item.Version });
            // Downloading imports the plugin, so DS1's latest becomes 1.1 and a new check finds
            // nothing.
            Assert.Equal(GlobalEnumerations.IOReturnCodes.IORcSuccess, AutoCheckForUpdates.Download(item));
            Assert.Equal("1.1", _Env.Manager.GetLatestPlugIn("DS1").Firmware);
            Assert.Equal(State.NoUpdatesAvailable, Check(out info));
        }

        [Fact]
        public void UnreadableFeedIsNotUpdatesAvailable()
        {
            UseFeed("9.0.0", "");
            // The feed goes away after the reload, so the check must report CheckFailed rather
            // than no updates, even though the feed announced 9.0.0.
            File.Delete(Path.Combine(_Env.Root, "server", "updates.xml"));
            CheckForUpdatesInfo info;
            Assert.Equal(State.CheckFailed, Check(out info));
        }

        [Fact]
        public void BackgroundCheckReportsAndCancelUpdateProcessDropsWhatItFound()
        {
            _Env.Import("DS1", "1.0");
            _Env.WritePlugin("DS1", "1.1", "server/ds1.ngplugin");
            UseFeed("1.0.0", "<plugin model='DS1' firmware='1.1' url='ds1.ngplugin'/>");
            AutoCheckForUpdates check = new AutoCheckForUpdates();
            AutoUpdateCheckEventArgs reported = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The check reports through this event, so the handler stores the arguments and
            // releases the wait.
            check.AutoUpdateCheckCompleteEvent += (s, e) =>
            {
                reported = e;
                done.Set();
            };
            check.StartAutoCheckForUpdates();
            // Waits up to ten seconds; a timeout fails the test instead of hanging it.
            Assert.True(done.WaitOne(10000));
            Assert.Equal(State.UpdatesAreAvailable, reported.UpdateState);
            UpdateItem item = check.UpdateInfo.Updates.Single();
            AutoCheckForUpdates.Download(item);
            Assert.True(File.Exists(item.LocalFile));
            // The manager's UpdateProcess is the very info object the check filled.
            Assert.Same(check.UpdateInfo, _Env.Manager.UpdateProcess);
            // Cancelling empties the found updates, clears UpdateProcess and deletes the
            // downloaded file.
            _Env.Manager.CancelUpdateProcess();
            Assert.Empty(check.UpdateInfo.Updates);
            Assert.Null(_Env.Manager.UpdateProcess);
            Assert.False(File.Exists(item.LocalFile));
        }
    }
}
