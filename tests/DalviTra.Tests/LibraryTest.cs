/*
 * Base class for the test classes. Its constructor points the database and the cloud client at
 * fresh locations, signs in a new random user, clears state left in the view models and returns to
 * the root. Its helpers create items through the same commands the UI uses, read the visible
 * names, run context-menu entries and poll for background work. Tests run one at a time because
 * the view models are shared singletons.
 */
using DalviTra;
using DalviTra.Core;
using DalviTra.Module.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTra.Tests
{
    /// <summary>
    /// Each test signs in a new user (own database file and own cloud records), resets the library to its root
    /// and shows it as HomeTabCourseware does (that class names WPF types in its signatures, so Mono can't load it).
    /// </summary>
    public abstract class LibraryTest
    {
        protected readonly UserCoursewareContainerVM container = UserCoursewareContainerVM.Instance;
        /// <summary>
        /// A new GUID folder for each test instance; xUnit creates one instance per test, so
        /// database files are never shared.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "dalvitra-tests", Guid.NewGuid().ToString("N"));
        protected UserCoursewareVM vm => UserCoursewareVM.Instance;
        protected CopyOrMoveVM dialog => CopyOrMoveVM.Instance;

        protected LibraryTest()
        {
            PresentationDbCommand.DbFolder = folder;
            // CLOUD_URL overrides the default local service address.
            CloudClient.BaseUrl = Environment.GetEnvironmentVariable("CLOUD_URL") ?? "http://127.0.0.1:3900";
            UserInfo.UserId = Guid.NewGuid().ToString("N");
            UserInfo.IfLogin = true;
            vm.PageSize = -1;
            vm.PageIndex = -1;
            // Leaves any edit mode a previous test left on the shared view model.
            vm.CancelCommand.Execute(null);
            dialog.IsShow = false;
            // Overrides the created folder's id to 0, the id the tests treat as the library root.
            var root = vm.CreateDefaultFolder(-1000, "");
            root.id = 0;
            vm.CurrentPresentationGroup = root;
            // When an earlier test left breadcrumbs, following the first one returns to the root.
            if (vm.PathNaviList.Count > 0)
            {
                vm.NaviCommand.Execute(vm.PathNaviList[0]);
            }
            vm.Show(true);
        }

        protected ICousewareItem NewFolder(string name)
        {
            vm.NewFolderCommand.Execute(null);
            // NewFolderCommand selects the new item; naming it and running SaveCommand commits it
            // and ends name edit.
            var item = vm.itemsManager.SelectItem;
            item.NameText = name;
            vm.SaveCommand.Execute(item);
            return item;
        }

        protected ICoursewareFile NewFile(string name)
        {
            vm.NewFileCommand.Execute(null);
            var item = (ICoursewareFile)vm.itemsManager.SelectItem;
            item.NameText = name;
            vm.SaveCommand.Execute(item);
            return item;
        }

        protected string[] Names()
        {
            return vm.itemsManager.ItemList.Select(item => item.NameText).ToArray();
        }

        protected void RunMenu(ICousewareItem item, string name)
        {
            vm.RightClickCommand.Execute(item);
            // Single throws unless exactly one menu entry has this name.
            vm.MenuCommand.Execute(vm.RightMenuList.Single(menu => menu.Name == name));
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart, about 10 seconds. The final assert checks once
            // more, so the test fails on a timeout.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
