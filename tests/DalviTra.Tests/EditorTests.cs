/*
 * Tests that open, play, import and export courseware packages, using files under each test's own
 * folder. The editor test points PresentationStartManager at a launcher script. It expects one
 * line per launch in the file named by EDITOR_LOG, made of the unpack path and a mode. Imports
 * finish in the background and report through callbacks, which the tests await with WaitFor.
 */
using DalviTra;
using DalviTraTools.Courseware;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace DalviTra.Tests
{
    public class EditorTests : LibraryTest
    {
        /// <summary>
        /// Builds a zip with one entry whose text is its own name, going through a temporary source
        /// folder that is deleted afterwards. A second call with the same name throws, because
        /// CreateFromDirectory refuses an existing destination.
        /// </summary>
        private string Zip(string name, string entry)
        {
            string source = Path.Combine(folder, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, entry), entry);
            string zip = Path.Combine(folder, name);
            ZipFile.CreateFromDirectory(source, zip);
            Directory.Delete(source, true);
            return zip;
        }

        [Fact]
        public void OpenAndPlayStartTheEditorAfterTheUpdateFromTheCloud()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until it reaches a directory that contains the stubs
            // folder.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            PresentationStartManager.EditorPath = Path.Combine(root, "stubs", "editor", "editor.sh");
            CoursewareTemplateManager.TemplateFolder = Path.Combine(folder, "templates");
            string log = Path.Combine(folder, "opened.log");
            Environment.SetEnvironmentVariable("EDITOR_LOG", log);
            var file = NewFile("lesson");
            // The cloud gets version 3 with a newer package whose page.json holds "3". Opening the
            // file must therefore download and unpack that package before the editor starts.
            string package = file.sid + "-3";
            string remote = Path.Combine(folder, "remote");
            Directory.CreateDirectory(remote);
            File.WriteAllText(Path.Combine(remote, "page.json"), "3");
            DalviTra.Core.CloudClient.UploadPackage(package, remote);
            DalviTra.Core.CloudClient.Change("presentations", file.sid, new Newtonsoft.Json.Linq.JObject { ["version"] = 3, ["resource"] = package });
            vm.EditDetailCommand.Execute(file);
            WaitFor(() => File.Exists(log));
            // Exactly one launch so far, in Edit mode, on the file's unpack folder.
            Assert.Equal(file.unzip_path + " Edit", File.ReadAllLines(log).Single());
            Assert.Equal("3", File.ReadAllText(Path.Combine(file.unzip_path, "page.json")));
            Assert.Equal(3, file.version);
            // Opening also fills the template folder with a default template.
            Assert.True(File.Exists(Path.Combine(folder, "templates", "default", "template.json")));
            vm.PlayDetailCommand.Execute(file);
            // Playing appends a second launch line, this time in Use mode.
            WaitFor(() => File.ReadAllLines(log).Length == 2);
            Assert.Equal(file.unzip_path + " Use", File.ReadAllLines(log)[1]);
        }

        [Fact]
        public void ImportsAPackageAndAPpt()
        {
            var input = new InputCoursewareManager(vm);
            ICoursewareFile imported = null, ppt = null;
            // The file comes back at once with its name, while unpacking finishes later and
            // reports through the callback.
            var file = input.AddPresentationFromOutside(Zip("Lesson 1.zip", "page.json"), vm.CurrentPresentationGroup, "Lesson 1", (success, msg, data) => imported = data, true);
            Assert.Equal("Lesson 1", file.name);
            string pptPath = Path.Combine(folder, "Slides.pptx");
            File.WriteAllText(pptPath, "ppt");
            // The PPT is copied into its own unpack folder under its original file name, and the
            // insert callback sees the name without its extension.
            input.AddPresentationFromPPT(pptPath, vm.CurrentPresentationGroup, (success, msg, data) => ppt = data, inserted => Assert.Equal("Slides", inserted.name), true);
            WaitFor(() => imported != null && ppt != null);
            Assert.True(File.Exists(Path.Combine(file.unzip_path, "page.json")));
            Assert.True(File.Exists(Path.Combine(ppt.unzip_path, "Slides.pptx")));
            vm.RefreshPresentationItemList();
            // After a refresh, both imported files stand at version 1.
            Assert.Equal(new[] { 1, 1 }, vm.itemsManager.ItemList.Cast<ICoursewareFile>().Select(f => f.version));
        }

        [Fact]
        public void AnImportThatCannotBeUnpackedShowsItsError()
        {
            string bad = Path.Combine(folder, "bad.zip");
            // A text file with a .zip name cannot be unpacked, so the import reports a failure.
            File.WriteAllText(bad, "not a zip");
            string error = null;
            new InputCoursewareManager(vm).AddPresentationFromOutside(bad, vm.CurrentPresentationGroup, "bad", (success, msg, data) => error = msg, true);
            WaitFor(() => error != null);
            // The error message sent to the callback is also shown as the last tip.
            Assert.Equal(error, TipManager.LastTip);
        }

        [Fact]
        public void ExportWritesThePackage()
        {
            var file = NewFile("lesson");
            ZipFile.ExtractToDirectory(Zip("p.zip", "page.json"), file.unzip_path);
            string path = Path.Combine(folder, "out.zip");
            bool? result = null;
            // The result is asserted without waiting, so ExportPresentation calls its callback
            // before it returns.
            PresentationSaveManager.ExportPresentation(file, path, (success, message) => result = success);
            Assert.True(result);
            // The exported zip holds exactly the one entry that was unpacked into the file's
            // folder.
            Assert.Equal("page.json", ZipFile.OpenRead(path).Entries.Single().FullName);
        }
    }
}
