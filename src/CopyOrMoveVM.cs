/*
 * A singleton view model for a folder-picker dialog that lets the user choose a target courseware
 * folder for download, copy, move or restore. Another screen sends a CopyOrMove_Show message
 * carrying the action type, a callback and optional folder ids to leave out. ProcessEvent passes
 * that message to Show, which stores the callback, sets the mode flags and texts, rebuilds the
 * folder tree under the shared root group, and opens the dialog. Each confirm command finds the
 * selected folder by walking the tree, hands it to the stored callback, clears that callback,
 * closes the dialog and refreshes the main list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DalviTra.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalviTra
{
    public class CopyOrMoveVM : UserCoursewareBaseVM, ICopyOrMoveDialog,IHomeAlert
    {
        /// <summary>
        /// Shared instance, created on the first read of Instance and reused afterwards.
        /// </summary>
        protected static CopyOrMoveVM instance;

        //下载单个课件
        System.Action<ICoursewareFolder> DownloadAction;
        //批量复制课件
        System.Action<ICoursewareFolder> CopyAction;
        //批量移动课件
        System.Action<ICoursewareFolder> MoveAction;

        public static CopyOrMoveVM Instance
        {
            get
            {
                if (instance == null)
                    instance = new CopyOrMoveVM();
                return instance;
            }
        }

        /// <summary>
        /// 显示或退出界面响应的方法
        /// </summary>
        public IsShowChangedDelegate IsShowChangedEvent { get; set; }


        //数据库命令管理器
        PresentationDbCommand dbCommand
        {
            // Each read builds a new command object bound to this view model, so nothing is cached
            // between queries.
            get { return new PresentationDbCommand(this); }
        }

        //课件同步管理器
        CoursewareSyncHelper CoursewaresyncHelper
        {
            get { return new CoursewareSyncHelper(this); }
        }

        /// <summary>
        /// Registering for CopyOrMove_Show is what routes open requests from other screens into
        /// ProcessEvent.
        /// </summary>
        public CopyOrMoveVM()
        {
            presentationGroups = new ObservableCollection<ICoursewareFolder>();
            titleString = "";
            alertString = "";
            //监听显示消息
            Register(new List<dynamic>()          // 监听别的界面发来的消息
                {  HomeEvents.CopyOrMove_Show });

        }


        public override void ProcessEvent(MsgBase msg)          // 重写消息响应  处理各种事件id
        {
            base.ProcessEvent(msg);
            switch (msg.msgId)              // 将响应分类
            {
                case HomeEvents.CopyOrMove_Show:
                    {
                        // msg.data must be a DialogActionType or the cast throws. msg.tag becomes
                        // null when it is not a List<int>, and then no folders are excluded. The
                        // sender's callBack may be null, which the wrapper tolerates.
                        Show((DialogActionType)msg.data, (folder) =>
                        {
                            msg.callBack?.Invoke(folder);
                        }, msg.tag as List<int>);
                    }
                    break;
            }

        }

        public string SelectedColor
        {
            get
            {
                // Returns one of two hex colors, depending on the application's current mode.
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.XueDangAndFile)
                {
                    return "#417FF9";
                }
                else
                {
                    return "#13C2C2";
                }
            }
        }
        #region 绑定属性
        //页面列表
        ObservableCollection<ICoursewareFolder> presentationGroups;
        public ObservableCollection<ICoursewareFolder> PresentationGroups
        {
            get { return presentationGroups; }
            set { Set(ref presentationGroups, value); }
        }

        //下载
        private bool ifDownload = false;
        public bool IfDownload
        {
            get { return ifDownload; }
            set { Set(ref ifDownload, value); }
        }

        //复制
        private bool ifCopy = false;
        public bool IfCopy
        {
            get { return ifCopy; }
            set { Set(ref ifCopy, value); }
        }

        //移动
        private bool ifMove = false;
        public bool IfMove
        {
            get { return ifMove; }
            set { Set(ref ifMove, value); }
        }

        //恢复
        private bool ifUnRecycel = false;
        public bool IfUnRecycel
        {
            get { return ifUnRecycel; }
            set { Set(ref ifUnRecycel, value); }
        }

        private bool isShow = false;
        public bool IsShow
        {
            get { return isShow; }
            set
            {
                // The change is raised under the name "Visibility" rather than "IsShow", so
                // bindings must listen on that name. After that, the local event fires and the
                // open or close is broadcast with this dialog's name.
                Set(ref isShow, value, "Visibility");
                IsShowChangedEvent?.Invoke();
                if (isShow)
                {
                    MessengerHelper.Send(CommonEvents.Compent_Show, "CopyOrMove");
                }
                else
                {
                    MessengerHelper.Send(CommonEvents.Compent_Close, "CopyOrMove");
                }
            }
        }

        private string titleString = "";
        public string TitleString
        {
            get { return titleString; }
            set { Set(ref titleString, value); }
        }

        private string alertString = "";
        public string AlertString
        {
            get { return alertString; }
            set { Set(ref alertString, value); }
        }


        RelayCommand<ICoursewareFolder> rightMenu;
        public RelayCommand<ICoursewareFolder> RightMenu
        {
            get
            {
                return rightMenu ?? (rightMenu = new RelayCommand<ICoursewareFolder>((model) =>
                {
                    // The root folder and folders with id 0 cannot be renamed. Choosing Rename
                    // only sets IsNew, the same flag a freshly created folder gets and that
                    // SaveCommand clears after a successful rename.
                    if (model.IsRoot || model.id == 0)
                        return;
                    RightMenuManager.Show(new List<ListAlertItem>() { ListAlertItem.Rename }, (item) =>
                    {
                        if (item == ListAlertItem.Rename)
                        {
                            model.IsNew = true;
                        }
                    }, -10, -10);
                }));
            }
        }

        RelayCommand<object> clickTreeItemCommand;
        public RelayCommand<object> ClickTreeItemCommand
        {
            get
            {
                return clickTreeItemCommand ?? (clickTreeItemCommand = new RelayCommand<object>((obj) =>
                {
                    // The parameter must be an ICoursewareFolder or the cast throws. A click
                    // toggles expansion both ways.
                    ICoursewareFolder model = (ICoursewareFolder)obj;
                    model.IsExpanded = !model.IsExpanded;
                }));
            }
        }

        //新建文件夹
        RelayCommand newFolderClick;

        public RelayCommand NewFolderClick
        {
            get
            {
                return newFolderClick ?? (newFolderClick = new RelayCommand(() =>
                {
                    // The new folder is created under the selected folder. When nothing is
                    // selected, it goes under the root, because GetCurrentSelectGroup falls back
                    // to it.
                    ICoursewareFolder current = GetCurrentSelectGroup();
                    ICoursewareFolder group =
                        CreateDefaultFolder(current.id);
                    //添加课件集到数据库
                    new CoursewareSyncManager(this).SyncAdd(group, (success, msg) =>
                    {
                        // On failure, the message is shown as a tip and the tree is left
                        // unchanged.
                        if (success == false)
                        {
                            TipManager.Tips(msg);
                        }
                        else
                        {
                            current.IsExpanded = true;
                            group.IsSelect = true;
                            group.IsNew = true;
                            // The folder joins the tree at the front of its parent's list only
                            // after the database add succeeds. It is marked selected and new so it
                            // can be named at once.
                            current.groupList.Insert(0, group);
                           RefreshPageList();
                        }
                    });

                }));
            }
        }

        RelayCommand cancelClick;

        public RelayCommand CancelClick
        {
            get
            {
                return cancelClick ?? (cancelClick = new RelayCommand(() =>
                {
                    // Dropping the pending copy and move callbacks means a later confirm cannot
                    // run an action the user cancelled.
                    CopyAction = null;
                    MoveAction = null;
                    IsShow = false;
                }));
            }
        }

        RelayCommand copyClick;

        public RelayCommand CopyClick
        {
            get
            {
                return copyClick ?? (copyClick = new RelayCommand(() =>
                {
                    // Unlike move and download, the copy steps run through AsynHelper.MainSyncDo.
                    AsynHelper.MainSyncDo(() =>
                    {
                        ICoursewareFolder group = GetCurrentSelectGroup();
                        CopyAction?.Invoke(group);
                        // Clearing the callback after one call means each Show allows a single
                        // confirmed action.
                        CopyAction = null;
                        IsShow = false;
                        RefreshPageList();
                    });
                }));
            }
        }

        RelayCommand moveClick;

        public RelayCommand MoveClick
        {
            get
            {
                return moveClick ?? (moveClick = new RelayCommand(() =>
                {
                    ICoursewareFolder group = GetCurrentSelectGroup();
                    // The restore mode also stores its callback in MoveAction, so this command
                    // confirms both move and restore.
                    MoveAction?.Invoke(group);
                    MoveAction = null;
                    IsShow = false;
                    RefreshPageList();
                }));
            }
        }

        RelayCommand downloadClick;

        public RelayCommand DownloadClick
        {
            get
            {
                return downloadClick ?? (downloadClick = new RelayCommand(() =>
                {
                    ICoursewareFolder group = GetCurrentSelectGroup();
                    DownloadAction?.Invoke(group);
                    DownloadAction = null;
                    IsShow = false;
                    RefreshPageList();
                }));
            }
        }

        RelayCommand<ICousewareItem> saveCommand;

        public RelayCommand<ICousewareItem> SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new RelayCommand<ICousewareItem>((item) =>
                {
                    PresentationGroupDbModel rootGroup = UserCoursewareVM.rootGroup;
                    string rootGroupName = rootGroup == null ? "" : rootGroup.group_name;
                    // Only folders are renamed, and only when the new name differs from the root
                    // group's name. When no root group exists, the comparison is against an empty
                    // string. Example: with the root named "X", typing "X" saves nothing and IsNew
                    // stays true.
                    if (item.IfGroup && item.NameText != rootGroupName)
                    {
                        ICoursewareFolder folder = (ICoursewareFolder)item;
                        //课件集
                        new CoursewareSyncManager(this).SyncNameChange(folder, (e) =>
                        {
                            ((BaseModel)item).RaisePropertyChanged(nameof(folder.group_name));
                            // The edit flag is cleared only inside the sync callback, after the
                            // rename has been stored.
                            item.IsNew = false;
                            RefreshPageList();
                        });
                    }
                }));
            }
        }
        #endregion
        void RefreshPageList()
        {
            UserCoursewareVM.Instance.RefreshPresentationItemList(false, false, false);
        }

        void ClearPageSelect()
        {
            // An index of -1 clears the selection in the main courseware list before the dialog
            // opens.
            UserCoursewareVM.Instance.itemsManager.SelectIndex = -1;
        }
        //type 0是下载,1是复制 2是移动,3是恢复
        public void Show(DialogActionType type, System.Action<ICoursewareFolder> callback,List<int> ignoreIds = null)
        {
            // Show sets exactly one of the four mode flags, stores the callback in the matching
            // action field, and sets the title and prompt. An unknown type leaves the flags and
            // callbacks as they were, but the tree is still rebuilt and the dialog still opens.
            ClearPageSelect();
            switch (type)
            {
                case DialogActionType.Download:
                    IfDownload = true;
                    IfCopy = false;
                    IfMove = false;
                    IfUnRecycel = false;
                    DownloadAction = callback;
                    TitleString = "下载";
                    AlertString = "请选择下载课件保存目录";
                    break;
                case DialogActionType.Copy:
                    IfDownload = false;
                    IfCopy = true;
                    IfMove = false;
                    IfUnRecycel = false;
                    CopyAction = callback;
                    TitleString = "复制";
                    AlertString = "请选择复制课件保存目录";
                    break;
                case DialogActionType.Move:
                    IfDownload = false;
                    IfCopy = false;
                    IfMove = true;
                    IfUnRecycel = false;
                    MoveAction = callback;
                    TitleString = "移动";
                    AlertString = "请选择移动课件保存目录";
                    break;
                case DialogActionType.UnRecycle:
                    IfDownload = false;
                    IfCopy = false;
                    IfMove = false;
                    IfUnRecycel = true;
                    // Restore reuses MoveAction, so it is confirmed through MoveClick.
                    MoveAction = callback;
                    TitleString = "恢复";
                    AlertString = "课件还原到";
                    break;
                default:
                    break;
            }
            // The tree is rebuilt on every Show, so folders created or renamed elsewhere appear
            // the next time the dialog opens.
            PresentationGroups.Clear();
            PresentationGroupDbModel rootGroup = UserCoursewareVM.rootGroup;
            // Top-level folders are those with parent id 0, minus any ids passed in ignoreIds.
            var upDateList = dbCommand.QueryAllPresentationGroupsByParentId(0, ignoreIds).ToList();
            // This replaces the child list of the root object held by UserCoursewareVM, so that
            // shared object now points at the freshly queried list. A null root group would throw
            // here.
            rootGroup.groupList = new ObservableCollection<ICoursewareFolder>(upDateList);
            rootGroup.IsExpanded = true;
            PresentationGroups.Add(rootGroup);
            IsShow = true;
        }

        /// <summary>
        /// Depth-first search that returns the first folder with IsSelect set, checking a parent
        /// before its children. A nested call returns null when nothing in its branch is selected.
        /// The top-level call falls back to the root instead. Example: root → A → B with B selected
        /// gives B; with nothing selected, B and A return null and the root is returned.
        /// PresentationGroups must hold the root, which Show ensures.
        /// </summary>
        ICoursewareFolder GetCurrentSelectGroup(ICoursewareFolder parentGroup=null)
        {
            if (parentGroup == null)
            {
                parentGroup = PresentationGroups[0];
            }

            if (parentGroup.IsSelect)
            {
                return parentGroup;
            }
            else
            {
                foreach (ICoursewareFolder item in parentGroup.groupList)
                {
                    var group = GetCurrentSelectGroup(item);
                    if (null != group)
                    {
                        return group;
                    }
                }
            }
            // This is a reference comparison, so only the call made on the root itself turns a
            // failed search into the root.
            if (parentGroup != PresentationGroups[0])
                return null;

            else {
                return PresentationGroups[0];
            }
            
        }

    }
}
