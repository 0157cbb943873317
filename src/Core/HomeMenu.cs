/*
 * Declares the home page's tab, dialog and alert contracts, along with the menu view-model base.
 * HomeMenuBaseVM links menus into a parent/child tree. Showing a child hides its siblings and
 * shows the parent. Messenger messages registered by id are routed to ProcessEvent.
 * UserCoursewareBaseVM creates default folders and files with fresh ids, default names and the
 * current time.
 */
using DalviTraModel;
using DalviTraTools;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DalviTra
{
    public enum HomeTabType
    {
        Courseware,
    }

    //0是下载,1是复制 2是移动,3是恢复
    public enum DialogActionType
    {
        Download,
        Copy,
        Move,
        UnRecycle,
    }

    public delegate void IsShowChangedDelegate();

    public interface IHomeTabItem
    {
        HomeTabType TabType { get; }
        UserControl TabView { get; }
        bool IsShowing { get; set; }
        void RefreshShow();
        void RefreshHide();
        UserControl GetSubView(string viewName);
    }

    public interface IHomeTabItemNeedClear
    {
        void HomeDataClear();
    }

    public interface IHomeTabItemNeedAlert
    {
        List<IHomeAlert> GetHomeAlertVMs();
        UserControl GetHomeAlertView(IHomeAlert vm);
    }

    /// <summary>
    /// 首页上的弹框
    /// </summary>
    public interface IHomeAlert
    {
        bool IsShow { get; set; }
        IsShowChangedDelegate IsShowChangedEvent { get; set; }
    }

    public interface ICopyOrMoveDialog
    {
        /// <summary>
        /// The callback receives the folder chosen as the target.
        /// </summary>
        void Show(DialogActionType type, Action<ICoursewareFolder> callback, List<int> ignoreIds = null);
    }

    /// <summary>
    /// 首页菜单页面：父菜单记住当前显示的子菜单，消息按 id 送到 ProcessEvent
    /// </summary>
    public class HomeMenuBaseVM : ViewModelBase
    {
        private HomeMenuBaseVM parentMenu;
        private bool ifShow;
        /// <summary>
        /// Children that have set this menu as their parent. The list is maintained only by the
        /// ParentMenu setter.
        /// </summary>
        private readonly List<HomeMenuBaseVM> subMenus = new List<HomeMenuBaseVM>();

        public HomeTabType TabType { get; set; }
        public HomeMenuBaseVM CurrentMenu { get; set; }
        public bool IsInitAction { get; private set; }

        public HomeMenuBaseVM ParentMenu
        {
            get { return parentMenu; }
            set
            {
                // A menu is removed from its old parent's list before being added to the new one,
                // so it is listed under one parent at a time.
                parentMenu?.subMenus.Remove(this);
                parentMenu = value;
                parentMenu?.subMenus.Add(this);
            }
        }

        public bool IfShow
        {
            get { return ifShow; }
            set { Set(ref ifShow, value); }
        }

        /// <summary>
        /// 子菜单只建一次：挂上父菜单的子菜单都在此显示为隐藏
        /// </summary>
        public virtual void InitActionMenu()
        {
            IsInitAction = true;
            subMenus.ForEach(menu => menu.IfShow = false);
        }

        /// <summary>
        /// 在父菜单中选中本页
        /// </summary>
        public void SetPageCheck()
        {
            if (ParentMenu != null)
            {
                ParentMenu.CurrentMenu = this;
            }
        }

        public virtual void Show(bool ifRecord = true)
        {
            if (ParentMenu != null)
            {
                // Only this child of the parent stays visible. Its siblings are hidden and the
                // parent itself is shown.
                ParentMenu.subMenus.ForEach(menu => menu.IfShow = menu == this);
                ParentMenu.IfShow = true;
            }
            IfShow = true;
            // With ifRecord false, the page is shown without becoming the parent's CurrentMenu.
            if (ifRecord)
            {
                SetPageCheck();
            }
        }

        public void HideAll()
        {
            IfShow = false;
            // Hides recursively through the whole subtree.
            subMenus.ForEach(menu => menu.HideAll());
        }

        protected void Register(List<object> msgIds)
        {
            foreach (var msgId in msgIds)
            {
                // Each id is used as a messenger token. Messages sent with it reach ProcessEvent,
                // which does nothing unless overridden.
                MessengerHelper.Register(this, msgId, msg => ProcessEvent(msg));
            }
        }

        public virtual void ProcessEvent(MsgBase msg)
        {
        }
    }

    public class UserCoursewareBaseVM : HomeMenuBaseVM
    {
        public ICoursewareFolder CreateDefaultFolder(int parentId, string name = default)
        {
            // The id is one more than the largest local group id, so it is unique only within this
            // user's database.
            return new PresentationGroupDbModel
            {
                id = new PresentationDbCommand(this).NewGroupId(),
                parent_id = parentId,
                group_name = name ?? "新建文件夹",
                update_time = TimeHelper.GetTimeStamp(),
            };
        }

        /// <summary>
        /// New files start at version 0 with an empty resource, so UpdateCourseware has nothing to
        /// download until a version is uploaded.
        /// </summary>
        public ICoursewareFile CreateDefaultFile(int groupId, string name = default)
        {
            // A random GUID in N format (32 hex digits, no dashes) becomes the sid and names the
            // content folder.
            string sid = Guid.NewGuid().ToString("N");
            return new PresentationDbModel
            {
                sid = sid,
                name = string.IsNullOrEmpty(name) ? "新建课件" : name,
                group_id = groupId,
                version = 0,
                unzip_path = PresentationDbCommand.ContentPath(sid),
                resource = "",
                update_time = TimeHelper.GetTimeStamp(),
            };
        }
    }
}

namespace DalviTra.Model.Course.local
{
    /// <summary>
    /// 校本课件库：其课件放在 -1 号课件夹
    /// </summary>
    public class SchoolCoursewareBaseVM : UserCoursewareBaseVM
    {
    }
}
