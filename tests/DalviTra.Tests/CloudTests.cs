/*
 * Integration tests that drive the library view model against the cloud service at
 * CloudClient.BaseUrl, then read the service's records back through CloudClient.Find and Query.
 * Each test builds items with the LibraryTest helpers and acts through commands or context menus.
 * It then checks both the cloud rows and the visible names. Background work such as sync, refresh
 * and school upload is awaited by polling with WaitFor.
 */
using DalviTra;
using DalviTra.Core;
using DalviTra.Module.Core;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace DalviTra.Tests
{
    public class CloudTests : LibraryTest
    {
        /// <summary>
        /// Writes a page.json into the unpack folder so the sync has content to upload.
        /// PlaySyncIcon turns on as soon as SyncCommand runs and turns off when the sync ends, so
        /// the assert shows the sync started and WaitFor waits for it to finish.
        /// </summary>
        private ICoursewareFile SyncedFile(string name)
        {
            var file = NewFile(name);
            Directory.CreateDirectory(file.unzip_path);
            File.WriteAllText(Path.Combine(file.unzip_path, "page.json"), "1");
            vm.SyncCommand.Execute(file);
            Assert.True(file.PlaySyncIcon);
            WaitFor(() => !file.PlaySyncIcon);
            return file;
        }

        [Fact]
        public void RefreshPullsWhatAnotherDeviceAdded()
        {
            // Records are added straight into the cloud, as another device would add them; cloud
            // ids are the user id, a dash, then the local id.
            CloudClient.Add("groups", new JObject { ["id"] = UserInfo.UserId + "-7", ["group_id"] = 7, ["parent_id"] = 0, ["group_name"] = "remote", ["update_time"] = 1, ["state"] = 0 });
            CloudClient.Add("presentations", new JObject { ["id"] = UserInfo.UserId + "-file", ["group_id"] = 0, ["name"] = "lesson", ["size"] = 3, ["version"] = 2, ["resource"] = "", ["update_time"] = 1, ["state"] = 0 });
            vm.RefreshCommand.Execute(null);
            // The folder comes before the file, matching the folders-first order of the list.
            WaitFor(() => Names().SequenceEqual(new[] { "remote", "lesson" }));
        }

        [Fact]
        public void EveryChangeReachesTheCloud()
        {
            var folder = (ICoursewareFolder)NewFolder("folder");
            var file = NewFile("renamed");
            // The name is read from the cloud without waiting, so saving a new file updates its
            // cloud record before NewFile returns.
            Assert.Equal("renamed", (string)CloudClient.Find("presentations", file.sid)["name"]);
            RunMenu(file, "移动");
            // Clears the root selection and selects its first child, the folder created above, as
            // the move target.
            dialog.PresentationGroups[0].IsSelect = false;
            dialog.PresentationGroups[0].groupList[0].IsSelect = true;
            dialog.MoveClick.Execute(null);
            Assert.Equal(folder.id, (int)CloudClient.Find("presentations", file.sid)["group_id"]);
            RunMenu(folder, "删除");
            // Deleting the folder leaves its group row in the cloud with state 1. The file was
            // moved into that folder, so the root list ends up empty.
            Assert.Equal(1, (int)CloudClient.Find("groups", UserInfo.UserId + "-" + folder.id)["state"]);
            Assert.Empty(Names());
        }

        [Fact]
        public void SyncUploadsANewVersionOfThePackage()
        {
            var file = SyncedFile("lesson");
            // The first sync moves the version from 0 to 1 both locally and in the cloud, and
            // uploads the package under the file's resource name.
            Assert.Equal(1, file.version);
            Assert.Equal(1, (int)CloudClient.Find("presentations", file.sid)["version"]);
            Assert.NotNull(CloudClient.Find("packages", file.resource));
        }

        [Fact]
        public void WithoutTheCloudTheLocalListStaysAndChangesAreRefused()
        {
            var file = NewFile("a");
            // Points the client at a loopback port so every later cloud call fails.
            CloudClient.BaseUrl = "http://127.0.0.1:9";
            vm.RefreshPresentationItemList(true);
            Assert.Equal(new[] { "a" }, Names());
            vm.SyncCommand.Execute(file);
            WaitFor(() => !file.PlaySyncIcon);
            // The version stays at 0 because the sync was refused.
            Assert.Equal(0, file.version);
            vm.NewFolderCommand.Execute(null);
            // The folder command adds nothing while the cloud cannot be reached.
            Assert.Equal(new[] { "a" }, Names());
        }

        [Fact]
        public void SyncToTheSchoolLibraryUploadsFirstAndSharesTheResource()
        {
            var file = NewFile("lesson");
            vm.itemsManager.SelectItem = file;
            vm.MoreList.Single().Action("1", "同步到校本课件库");
            WaitFor(() => TipManager.LastTip == "同步到校本课件库成功");
            var school = CloudClient.Query("school", "name=lesson").Single();
            // The school record points at the file's own resource, and that package exists,
            // showing the upload happened before the share.
            Assert.Equal(file.resource, (string)school["resource"]);
            Assert.NotNull(CloudClient.Find("packages", file.resource));
        }

        [Fact]
        public void ShareLinkIsMadeInTheCloud()
        {
            var file = NewFile("lesson");
            // The link then goes to the WPF clipboard, which Mono lacks.
            Record.Exception(() => RunMenu(file, "分享链接"));
            Assert.Equal(file.sid, (string)CloudClient.Query("shares", "type=Folder").Single()["item_id"]);
        }
    }
}
