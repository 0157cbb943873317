/*
 * Tests the copy/move dialog view model, reached through dialog. Open raises
 * HomeEvents.CopyOrMove_Show through MessengerHelper with an action type, optional folder ids to
 * leave out, and a callback that stores the confirmed folder in chosen. The tests check the flags
 * and tree shown for each action, confirm and cancel, and creating a folder from inside the
 * dialog, including when the cloud refuses it.
 */
using DalviTra;
using DalviTra.Core;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DalviTra.Tests
{
    public class CopyOrMoveTests : LibraryTest
    {
        /// <summary>
        /// Stays null until a dialog confirms; xUnit builds a fresh instance for each test, so
        /// every test starts from null.
        /// </summary>
        private ICoursewareFolder chosen;

        private void Open(DialogActionType type, List<int> ignoreIds = null)
        {
            MessengerHelper.Send(HomeEvents.CopyOrMove_Show, type, ignoreIds, folder => chosen = (ICoursewareFolder)folder);
        }

        [Fact]
        public void EachActionShowsTheTreeAndConfirmsWithItsButton()
        {
            var a = (ICoursewareFolder)NewFolder("a");
            vm.EnterCommand.Execute(null);
            NewFolder("a1");
            NewFolder("a2");
            // New folders are listed first, so index 1 is a1; leaving its id out means the tree
            // shows only a2 under a.
            Open(DialogActionType.Download, new List<int> { ((ICoursewareFolder)vm.itemsManager.ItemList[1]).id });
            Assert.Equal(new[] { true, false, false, false }, new[] { dialog.IfDownload, dialog.IfCopy, dialog.IfMove, dialog.IfUnRecycel });
            Assert.Equal("我的课件", dialog.PresentationGroups.Single().NameText);
            Assert.Equal(new[] { "a2" }, dialog.PresentationGroups[0].groupList.Single().groupList.Select(g => g.NameText));
            dialog.DownloadClick.Execute(null);
            // The root is selected by default, so confirming without changing the selection
            // returns id 0.
            Assert.Equal(0, chosen.id);
            // UnRecycle has no button of its own here and confirms through MoveClick.
            Open(DialogActionType.UnRecycle);
            Assert.Equal("恢复", dialog.TitleString);
            dialog.PresentationGroups[0].IsSelect = false;
            dialog.PresentationGroups[0].groupList[0].IsSelect = true;
            dialog.MoveClick.Execute(null);
            Assert.Equal(a.id, chosen.id);
            Assert.False(dialog.IsShow);
        }

        [Fact]
        public void CancelDropsTheChoice()
        {
            Open(DialogActionType.Copy);
            dialog.CancelClick.Execute(null);
            // After cancel, a later CopyClick does not call the callback, so chosen stays null.
            dialog.CopyClick.Execute(null);
            Assert.Null(chosen);
        }

        [Fact]
        public void NewFolderGoesFirstUnderTheSelectedFolderAndIsRenamed()
        {
            NewFolder("old");
            Open(DialogActionType.Move);
            // The new folder goes in at index 0 under the selected root, already selected and in
            // name edit.
            dialog.NewFolderClick.Execute(null);
            var group = dialog.PresentationGroups[0].groupList[0];
            Assert.True(group.IsNew && group.IsSelect);
            group.NameText = "renamed";
            dialog.SaveCommand.Execute(group);
            Assert.False(group.IsNew);
            // Saving stores the new name in the database, and the folder also shows first in the
            // main list.
            Assert.Equal("renamed", new PresentationDbCommand(vm).QueryPresentationGroupById(group.id, 0).group_name);
            Assert.Equal(new[] { "renamed", "old" }, Names());
        }

        [Fact]
        public void NewFolderThatTheCloudRefusesShowsTheMessageAndLeavesTheTree()
        {
            string tip = null;
            TipManager.TipShown += text => tip = text;
            Open(DialogActionType.Move);
            // The cloud is cut off only after Open, so the tree loads before the creation fails.
            CloudClient.BaseUrl = "http://127.0.0.1:9";
            dialog.NewFolderClick.Execute(null);
            // The failed folder leaves no node in the tree, and its message reaches
            // TipManager.TipShown.
            Assert.Empty(dialog.PresentationGroups[0].groupList);
            Assert.False(string.IsNullOrEmpty(tip));
        }
    }
}
