/*
 * Adds the courseware library to the home screen as a MEF export of IHomeTabItem. Showing the tab
 * builds the container's action menu once, then reshows the current menu page, or falls back to
 * the courseware list when there is none; hiding hides everything in the container. It also pairs
 * the copy/move alert view model with its view, and on data clear resets the selected folder to a
 * default folder with id 0.
 */
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// 首页tabitem
    /// 我的课件
    /// </summary>
    [System.ComponentModel.Composition.Export("IHomeTabItem", typeof(IHomeTabItem))]
    public class HomeTabCourseware : IHomeTabItem, IHomeTabItemNeedClear, IHomeTabItemNeedAlert
    {
        public HomeTabCourseware()
        {
            // Records the tab type on the shared container view model as soon as this export is
            // created.
            UserCoursewareContainerVM.Instance.TabType = TabType;
        }

        /// <summary>
        /// 获取标签类型
        /// </summary>
        public HomeTabType TabType
        {
            get { return HomeTabType.Courseware; }
        }

        /// <summary>
        /// 获取标签内容视图
        /// </summary>
        public UserControl TabView
        {
            get
            {
                // Each read creates a new view, so two reads return two separate controls.
                return new UserCoursewareContainerView();
            }
        }

        /// <summary>
        /// 是否正在显示
        /// </summary>
        public bool IsShowing { set; get; }

        public void RefreshShow()
        {
            if(!UserCoursewareContainerVM.Instance.IsInitAction)
            {
                UserCoursewareContainerVM.Instance.InitActionMenu();
            }

            if(UserCoursewareContainerVM.Instance.CurrentMenu!=null)
            {
                // When a menu is already current it is reshown, and the default courseware list is
                // skipped.
                UserCoursewareContainerVM.Instance.CurrentMenu.SetPageCheck();
                UserCoursewareContainerVM.Instance.CurrentMenu.Show(false);
                return;
            }
            UserCoursewareVM.Instance.Show(true);
        }

        public void HomeDataClear()
        {
            //重置當前選中的課件目錄
            ICoursewareFolder rootFolder = UserCoursewareVM.Instance.CreateDefaultFolder(-1000, "");//课件库中位置
            // The id is forced to 0 whatever the factory gave the default folder.
            rootFolder.id = 0;
            UserCoursewareVM.Instance.CurrentPresentationGroup = rootFolder;
        }

        public System.Collections.Generic.List<IHomeAlert> GetHomeAlertVMs()
        {
            return new System.Collections.Generic.List<IHomeAlert>()
            {
                CopyOrMoveVM.Instance,//复制移动
            };
        }

        public UserControl GetHomeAlertView(IHomeAlert vm)
        {
             // Matches by reference against the singleton; any other alert view model gets null.
             if (vm == CopyOrMoveVM.Instance)
            {
                return new CopyOrMoveView();
            }
             return null;
        }

        public void RefreshHide()
        {
            UserCoursewareContainerVM.Instance.HideAll();
        }


        public UserControl GetSubView(string viewName)
        {
            // Only this one view name is known; any other name returns null.
            if (viewName == "UserCoursewareView")
                return new UserCoursewareView();

            return null;
        }
    }
}
