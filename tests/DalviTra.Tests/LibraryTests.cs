using DalviTra;
using System.Linq;
using Xunit;

namespace DalviTra.Tests
{
    public class LibraryTests : LibraryTest
    {
        [Fact]
        public void ShowsTheRootFolderWithItsFoldersFirst()
        {
            NewFile("b");
            NewFolder("a");
            vm.Show(false);
            Assert.True(vm.IfShow);
            Assert.Equal("我的课件", vm.PathNaviList.Single().NameText);
            Assert.Equal(new[] { "a", "b" }, Names());
            Assert.False(vm.itemsManager.IsShowEmpty);
            container.HideAll();
            Assert.False(vm.IfShow);
        }
    }
}
