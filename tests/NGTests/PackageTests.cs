/*
 * Checks the SMS package and staging flows, with a new TestEnvironment for each test that is
 * disposed afterwards. The tests cover how package files load as Valid, Invalid or NotFound and
 * which of them reach the recent files. They check that a saved package reads back and that
 * staging writes one file per rule. They also check that the drive reads back as a parent-child
 * tree and that a package given at start is validated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NGApplicationManager;
using NGSolutionGlobals;
using Xunit;

namespace NGTests
{
    /// <summary>
    /// The SMS package and staging jobs: opening and saving packages, writing staging files to a
    /// flash drive and reading them back as a scanner tree.
    /// </summary>
    public class PackageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so no state carries from one
        /// test to the next.
        /// </summary>
        private readonly TestEnvironment _Env = new TestEnvironment();

        public void Dispose()
        {
            _Env.Dispose();
        }

        [Fact]
        public void SMSPackageValidInvalidAndMissing()
        {
            SMSPackage package = _Env.Manager.GetSMSPackage(_Env.Write("p.ngsms", "<smspackage name='Stores'><rule model='DS1' configuration='c.ngconfig' firmware='1.0'/></smspackage>"), true);
            Assert.Equal(GlobalEnumerations.SMSPackageStates.Valid, package.Status);
            Assert.Equal(new[] { "Stores", "p.ngsms" }, new[] { package.Name, package.DisplayFilename });
            Assert.True(package.GlobalData.IsSaved);
            Assert.Equal("DS1", package.Rules.Single().Model);
            Assert.Equal(GlobalEnumerations.FileTypes.RSMFile, _Env.Manager.GetRecentFiles().Single().Type);
            // A root other than smspackage, or a rule with no model, is expected to give Invalid.
            Assert.Equal(GlobalEnumerations.SMSPackageStates.Invalid, _Env.Manager.GetSMSPackage(_Env.Write("q.ngsms", "<configuration/>"), true).Status);
            Assert.Equal(GlobalEnumerations.SMSPackageStates.Invalid, _Env.Manager.GetSMSPackage(_Env.Write("r.ngsms", "<smspackage><rule firmware='1'/></smspackage>"), true).Status);
            Assert.Equal(GlobalEnumerations.SMSPackageStates.NotFound, _Env.Manager.GetSMSPackage(Path.Combine(_Env.Root, "none.ngsms"), true).Status);
            // Only the first, valid package reaches the recent files; the invalid and missing ones
            // are not added.
            Assert.Single(_Env.Manager.GetRecentFiles());
        }

        [Fact]
        public void SMSPackageSavedAndReadBack()
        {
            SMSPackage package = new SMSPackage { Name = "Stores" };
            package.Rules.Add(new SMSRule { Model = "DS1", Configuration = "a.ngconfig", Firmware = "1.0" });
            package.Rules.Add(new SMSRule { Model = "DS2", Configuration = "b.ngconfig", Firmware = "" });
            package.Rules.Add(new SMSRule());
            string path = Path.Combine(_Env.Root, "stores.ngsms");
            _Env.Manager.SaveSMSPackage(package, path);
            Assert.True(package.GlobalData.IsSaved);
            Assert.Equal(path, _Env.Manager.GetRecentFiles()[0].FilenameWithPath);
            SMSPackage read = _Env.Manager.GetSMSPackage(path, false);
            Assert.Equal("Stores", read.Name);
            Assert.Equal(new[] { "DS1 a.ngconfig 1.0", "DS2 b.ngconfig " }, read.Rules.Select(r => r.Model + " " + r.Configuration + " " + r.Firmware));
        }

        [Fact]
        public void StagingFilesWrittenPerRuleAndFoundAsATree()
        {
            _Env.Import("DS1", "1.0");
            string configuration = _Env.Write("front.ngconfig", "<configuration name='Front' model='DS1' firmware='1.0'><parameter id='1' value='0'/></configuration>");
            SMSPackage package = new SMSPackage { Name = "Stage" };
            package.Rules.Add(new SMSRule { Model = "DS1", Configuration = configuration, Firmware = "1.1" });
            package.Rules.Add(new SMSRule { Model = "", Configuration = configuration, Firmware = "" });
            string drive = Path.Combine(_Env.Root, "drive");
            Directory.CreateDirectory(drive);
            List<string> written = _Env.Manager.SaveStagingFiles(package, drive);
            // Both rules use the same configuration, yet two distinct paths are expected: one
            // staging file per rule.
            Assert.Equal(2, written.Distinct().Count());
            Assert.True(package.GlobalData.IsSaved);
            Assert.Equal(GlobalEnumerations.ScannerObjectStates.Valid, _Env.Manager.GetScanner(written[1]).State);
            // Each top-level staging file is a key in the tree. The copy placed in the Front
            // folder is expected only as the child of Front.ngstage, which takes the
            // configuration's name and the first rule's DS1 and 1.1.
            Directory.CreateDirectory(Path.Combine(drive, "Front"));
            File.Copy(written[1], Path.Combine(drive, "Front", "child.ngstage"));
            Dictionary<RSMScanner, List<RSMScanner>> tree = _Env.Manager.GetSFDScannerTreeFromPath(drive);
            Assert.Equal(2, tree.Count);
            RSMScanner parent = tree.Keys.Single(k => k.FileName == Path.Combine(drive, "Front.ngstage"));
            Assert.Equal(new[] { "Front", "DS1", "1.1" }, new[] { parent.ConfigName, parent.Model, parent.Firmware });
            Assert.Equal(Path.Combine(drive, "Front", "child.ngstage"), tree[parent].Single().FileName);
            Assert.Empty(tree.Single(t => t.Key != parent).Value);
            // A path that does not exist gives an empty tree, not an exception.
            Assert.Empty(_Env.Manager.GetSFDScannerTreeFromPath(Path.Combine(drive, "Front", "none")));
        }

        [Fact]
        public void BadSMSPackageGivenAtStartIsAValidationError()
        {
            // A package with a rule that lacks a model, given at start, is typed RSMFile and
            // reported as a validation error; a named package with no rules passes.
            FileClickedEventArgs args = NGEvents.GetManager().FileClicked(_Env.Write("bad.ngsms", "<smspackage><rule/></smspackage>"));
            Assert.Equal(GlobalEnumerations.FileTypes.RSMFile, args.Type);
            Assert.Equal(GlobalEnumerations.IOReturnCodes.RETURN_VALIDATION_ERROR, args.IOCode);
            Assert.Equal(GlobalEnumerations.IOReturnCodes.IORcSuccess, NGEvents.GetManager().FileClicked(_Env.Write("ok.ngsms", "<smspackage name='x'/>")).IOCode);
        }
    }
}
