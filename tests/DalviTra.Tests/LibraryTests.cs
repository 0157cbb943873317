/*
 * Tests browsing and editing the local library through UserCoursewareVM commands. They cover list
 * order, breadcrumbs, selection, name edit, edit mode with checked items, move and copy, search,
 * sort and paging. Most results are checked both in the visible names and in the database through
 * PresentationDbCommand.
 */
using DalviTra;
using DalviTraModel;
using System.Linq;
using Xunit;

namespace DalviTra.Tests
{
    public class LibraryTests : LibraryTest
    {
        /// <summary>
        /// Creates a new command object on each access, bound to the current view model.
        /// </summary>
        private PresentationDbCommand db => new PresentationDbCommand(vm);

        [Fact]
        public void ShowsTheRootFolderWithItsFoldersFirst()
        {
            NewFile("b");
            NewFolder("a");
            // Folders come before files whatever order they were created in, so "a" precedes "b".
            vm.Show(false);
            Assert.True(vm.IfShow);
            Assert.Equal("我的课件", vm.PathNaviList.Single().NameText);
            Assert.Equal(new[] { "a", "b" }, Names());
            Assert.False(vm.itemsManager.IsShowEmpty);
            // Hiding through the container also hides this view.
            container.HideAll();
            Assert.False(vm.IfShow);
        }

        [Fact]
        public void NewItemsOpenInNameEditAndAreStored()
        {
            vm.NewFolderCommand.Execute(null);
            vm.NewFileCommand.Execute(null);
            var file = (ICoursewareFile)vm.itemsManager.SelectItem;
            Assert.True(file.IsNew);
            // The folder sorts ahead of the file created after it, and both keep the names new
            // items get before renaming.
            Assert.Equal(new[] { "新建文件夹", "新建课件" }, Names());
            // The file is already stored while still in name edit, before any save.
            Assert.NotNull(db.QueryPresentationById(file.sid, 0));
        }

        [Fact]
        public void OpensAFolderGoesBackAndFollowsTheBreadcrumb()
        {
            var outer = NewFolder("outer");
            vm.EnterCommand.Execute(null);
            // Entering the new, empty folder shows the empty state.
            Assert.True(vm.itemsManager.IsShowEmpty);
            NewFolder("inner");
            vm.EnterCommand.Execute(null);
            Assert.Equal(new[] { "我的课件", "outer", "inner" }, vm.PathNaviList.Select(p => p.NameText));
            // Back goes up one level, to outer, which lists only inner.
            vm.BackCommand.Execute(null);
            Assert.Equal(((ICoursewareFolder)outer).id, vm.CurrentPresentationGroup.id);
            Assert.Equal(new[] { "inner" }, Names());
            vm.NaviCommand.Execute(vm.PathNaviList[0]);
            Assert.Equal(0, vm.CurrentPresentationGroup.id);
            // At the root, with only one breadcrumb, there is nowhere to go back to.
            Assert.False(vm.IsCanBack);
        }

        [Fact]
        public void DoubleClickOpensAFolder()
        {
            var folder = NewFolder("folder");
            vm.LeftClickCommand.Execute(folder);
            // The second click, 50 ms after the first, counts as a double click and opens the
            // folder.
            System.Threading.Thread.Sleep(50);
            vm.LeftClickCommand.Execute(folder);
            Assert.Equal(((ICoursewareFolder)folder).id, vm.CurrentPresentationGroup.id);
        }

        [Fact]
        public void UpAndDownWrapAround()
        {
            NewFile("a");
            NewFile("b");
            // With two items, Up from index 0 wraps to 1, and Down from the last index wraps to 0.
            vm.itemsManager.SelectIndex = 0;
            vm.UpCommand.Execute(null);
            Assert.Equal(1, vm.itemsManager.SelectIndex);
            vm.DownCommand.Execute(null);
            Assert.Equal(0, vm.itemsManager.SelectIndex);
            Assert.Same(vm.itemsManager.ItemList[0], vm.itemsManager.SelectItem);
        }

        [Fact]
        public void RenameSavesAndAnEmptyNameRestoresTheStoredOne()
        {
            var file = NewFile("lesson");
            Assert.False(file.IsNew);
            Assert.Equal("lesson", db.QueryPresentationById(file.sid, 0).name);
            vm.RenameCommand.Execute(null);
            // RenameCommand enters name edit asynchronously, hence the wait.
            WaitFor(() => file.IsNew);
            file.NameText = "";
            // Saving an empty name puts back the stored "lesson" rather than storing an empty one.
            vm.SaveCommand.Execute(file);
            Assert.Equal("lesson", vm.itemsManager.ItemList[0].NameText);
        }

        [Fact]
        public void DeleteRemovesTheSelectedItem()
        {
            NewFile("a");
            NewFile("b");
            // After NewFile("b") the selection is b, so b is the item deleted.
            vm.DeleteCommand.Execute(null);
            vm.RefreshPresentationItemList();
            Assert.Equal(new[] { "a" }, Names());
        }

        [Fact]
        public void EditModeChecksItemsAndDeletesTheChecked()
        {
            var a = NewFile("a");
            NewFile("b");
            NewFile("c");
            vm.EditCommand.Execute(null);
            // Entering edit mode checks the selected item, c, giving 1; clicking a checks it too,
            // giving 2.
            Assert.Equal(1, vm.SelectedCount);
            vm.LeftClickCommand.Execute(a);
            Assert.Equal(2, vm.SelectedCount);
            vm.IsCheckedAll = true;
            // With every item checked, unchecking a clears IsCheckedAll, leaving b and c checked
            // for MultiDelete.
            vm.LeftClickCommand.Execute(a);
            Assert.False(vm.IsCheckedAll);
            vm.MultiDeleteCommand.Execute(null);
            Assert.Equal(new[] { "a" }, Names());
            vm.CancelCommand.Execute(null);
            Assert.False(vm.IsEdit);
        }

        [Fact]
        public void MovesManyIntoAChosenFolderButNotAFolderIntoItself()
        {
            var target = (ICoursewareFolder)NewFolder("target");
            var other = NewFolder("other");
            NewFile("f");
            vm.EditCommand.Execute(null);
            // f was selected when edit mode began, so f and other are both checked.
            vm.LeftClickCommand.Execute(other);
            vm.MultiMoveCommand.Execute(null);
            Assert.True(dialog.IsShow && dialog.IfMove);
            // The checked folder "other" is left out of the tree, so a folder cannot be moved into
            // itself.
            Assert.Equal(new[] { "target" }, dialog.PresentationGroups[0].groupList.Select(g => g.NameText));
            dialog.PresentationGroups[0].groupList[0].IsSelect = true;
            dialog.PresentationGroups[0].IsSelect = false;
            dialog.MoveClick.Execute(null);
            Assert.False(dialog.IsShow);
            vm.CancelCommand.Execute(null);
            Assert.Equal(new[] { "target" }, Names());
            // Inside target, the moved folder comes before the moved file.
            Assert.Equal(new[] { "other", "f" }, db.QueryPresentationGroupsByParentId(target.id, 0).Select(g => g.group_name)
                .Concat(db.QueryPresentationsByGroupId(target.id, 0).Select(f => f.name)));
        }

        [Fact]
        public void CopiesAFileIntoAFolderAndDuplicatesInPlace()
        {
            var target = (ICoursewareFolder)NewFolder("target");
            var file = NewFile("f");
            RunMenu(file, "复制");
            Assert.True(dialog.IfCopy);
            dialog.PresentationGroups[0].groupList[0].IsSelect = true;
            dialog.PresentationGroups[0].IsSelect = false;
            dialog.CopyClick.Execute(null);
            // Copying places a copy in target while the original stays in the root.
            Assert.Equal("f", db.QueryPresentationsByGroupId(target.id, 0).Single().name);
            RunMenu(file, "创建副本");
            // The duplicate appears in the current folder in the background, selected and in name
            // edit.
            WaitFor(() => vm.itemsManager.ItemList.Count == 3);
            Assert.True(vm.itemsManager.SelectItem.IsNew);
            Assert.Equal(new[] { "target", "f", "f" }, Names());
        }

        [Fact]
        public void SearchFiltersAndSortTogglesTheSameColumn()
        {
            NewFile("b1");
            NewFile("a2");
            NewFile("c3");
            vm.SearchText = "2";
            // Setting SearchText filters by substring at once, so only "a2" contains "2".
            Assert.Equal(new[] { "a2" }, Names());
            vm.CloseSerchCommand.Execute(null);
            vm.SortCommand.Execute("0");
            Assert.Equal(new[] { "a2", "b1", "c3" }, Names());
            // Sorting by column "0" again on the same column reverses the order.
            vm.SortCommand.Execute("0");
            Assert.Equal(new[] { "c3", "b1", "a2" }, Names());
        }

        [Fact]
        public void PagesTheFolder()
        {
            NewFile("a");
            NewFile("b");
            NewFile("c");
            vm.PageSize = 2;
            // With 3 items and a page size of 2 there are 2 pages; page 2 holds the single
            // remaining item, so pages count from 1.
            vm.PageIndex = 2;
            Assert.Equal(2, vm.TotalPages);
            Assert.Single(Names());
        }
    }
}
