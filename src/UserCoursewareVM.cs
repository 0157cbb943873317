/*
 * Runs the personal courseware list. List commands, key presses and broadcast events all become
 * calls on one lazily created CoursewareItemsManager, which holds the items, the single selection
 * and a busy flag. Folder navigation uses a static stack of folders that is mirrored into
 * PathNaviList. Setting CurrentPresentationGroup reloads the list, and OnOpen, OnBack and
 * NaviCommand all change folders through that setter. Opening, playing and exporting a file first
 * go through CheckIfHaveNew, which updates the courseware and its template behind the loading
 * dialog before going on. Imports from a path go through InputCoursewareManager, and their
 * callbacks touch the list only when the result's group id equals the current folder's id.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DalviTra.Courseware;
using DalviTra.Model.Courseware;
using DalviTra.Model.Course.local;
using DalviTra.Module.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalviTraTools;
using DalviTraTools.Courseware;
using DalviTraTools.Manager;
using DalviTra.Component;


namespace DalviTra
{
    /// <summary>
    /// The constructor stores each new object in _instance, so Instance returns the most recently
    /// constructed view model and not only the first one.
    /// </summary>
    public class UserCoursewareVM : UserCoursewareBaseVM
    {
        /// <summary>
        /// Created on the first read of itemsManager, with this view model as its owner; the item
        /// list, selection and busy flag live there.
        /// </summary>
        CoursewareItemsManager _itemsManager;
        /// <summary>
        /// Created on the first read of columeHeader, with the three column titles.
        /// </summary>
        ColumHeaderManager _columeHeader;
        /// <summary>
        /// Timestamp of the previous left click, updated through ref by IsDoubleClick and reset to
        /// 0 once a double click is found.
        /// </summary>
        private long lastClickTime = 0;
        /// <summary>
        /// Index of the item clicked last, where -1 means none. A double click opens only when both
        /// clicks hit this index, and RenameClick starts a rename only for a click on this same
        /// index.
        /// </summary>
        private int lastIndex = -1;
        /// <summary>
        /// Set to true around IsCheckedAll writes that only reflect individual checkboxes, so
        /// OnCheckAllChanged does not then select or clear every item.
        /// </summary>
        private bool isManualCheck;
        /// <summary>
        /// Separate timestamp used by IsSingleClick for RenameClick, so the rename test and the
        /// double-click test do not overwrite each other's stored time.
        /// </summary>
        private long lastRenameClick = 0;

        private ICoursewareFolder currentPresentationGroup;
        private bool isShowMenu;
        private List<RightMenuItemModel> rightMenuList;
        private List<RightMenuItemModel> moreList;
        private string searchText;
        private bool isEdit;
        private int _selectedCount;
        private bool isCheckedAll;
        private bool isCanBack;
        /// <summary>
        /// Paging values are copied onto the current folder before every reload, and the
        /// constructor starts both at -1.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Bound totals; within this class they change only through their setters.
        /// </summary>
        private int totalCount;
        private int pageSize;
        private int totalpages;
        /// <summary>
        /// Backing fields for the command properties; each command is built on its first read and
        /// reused after that.
        /// </summary>
        private RelayCommand deleteCommand;
        private RelayCommand backCommand;
        private RelayCommand enterCommand;
        private RelayCommand renameCommand;
        private RelayCommand refreshCommand;
        private RelayCommand upCommand;
        private RelayCommand downCommand;
        private RelayCommand<ICousewareItem> renameClick;
        private RelayCommand newFileCommand;
        private RelayCommand newFolderCommand;
        private RelayCommand importPPTCommand;
        private RelayCommand<object> saveCommand;
        private RelayCommand<ICousewareItem> leftClickCommand;
        private RelayCommand<ICousewareItem> rightClickCommand;
        private RelayCommand editCommand;
        private RelayCommand cancelCommand;
        private RelayCommand<ICousewareItem> editDetailCommand;
        private RelayCommand<object> playDetailCommand;
        private RelayCommand<object> syncCommand;
        private RelayCommand<ICousewareItem> moreCommand;
        private RelayCommand<RightMenuItemModel> moreClickCommand;
        private RelayCommand<RightMenuItemModel> menuCommand;
        private RelayCommand multiMoveCommand;
        private RelayCommand multiDeleteCommand;
        private RelayCommand<object> checkCommand;
        private RelayCommand<string> sortCommand;
        private RelayCommand importCommand;
        private RelayCommand _searchCommand;
        private RelayCommand _closeSerchCommand;
        /// <summary>
        /// Root-first copy of pathstack for the breadcrumb, replaced with a new collection on every
        /// push, pop or jump.
        /// </summary>
        private ObservableCollection<ICoursewareFolder> pathNaviList;
        private RelayCommand<ICoursewareFolder> naviCommand;

        public UserCoursewareVM()
        {
            // Assigns the field and not the property, so no reload runs during construction;
            // rootGroup returns a new object on every read.
            currentPresentationGroup = rootGroup;
            rightMenuList = new List<RightMenuItemModel>();
            moreList = new List<RightMenuItemModel>();
            isCanBack = true;
            // Both -1 values are passed unchanged to the folder's PageIndex and PageSize in
            // RefreshPresentationItemList.
            pageIndex = -1;
            pageSize = -1;
            pathNaviList = new ObservableCollection<ICoursewareFolder>();
            _instance = this;
            // The "more" popup is filled only here. Its entry reads itemsManager.SelectItem when
            // it runs, not when it is built.
            MoreList.AddRange(GetMoreMenu());
            // The ids listed here are the ones that ProcessEvent's two switches test msgId
            // against.
            Register(new List<object>()
            {
                HomeEvents.OpenLocalPresentation,
                HomeEvents.OpenFromOuterQJ,
                HomeEvents.OpenFromOuterPPT,
                HomeEvents.DropPPTFile,
                HomeEvents.DropPDFFile,
                HomeEvents.GotoHomeWindow,
                CommonEvents.CoursewareEditOperation,
                CommonEvents.CoursewareEditRecover,
                CommonEvents.CoursewareRefresh,
                WindowMessageType.Restore,
                WindowMessageType.PresentationNameChange,
                LoginEvents.Logout,
            });


        }

        /// <summary>
        /// The first switch runs whether or not the view is shown: logout clears the path and makes
        /// the root current, and GotoHomeWindow imports. Every event in the second switch is
        /// dropped while the view is hidden.
        /// </summary>
        public override void ProcessEvent(MsgBase msg)
        {
            // The base handler runs first for every message, before either switch.
            base.ProcessEvent(msg);
            switch (msg.msgId)
            {
                // The stack is cleared first, so the next RefreshShow pushes a fresh root. Because
                // rootGroup is a new object, the setter's reference check always sees a change and
                // attempts a reload.
                case LoginEvents.Logout:
                    ClearPath();
                    CurrentPresentationGroup = rootGroup;
                    break;
                case HomeEvents.GotoHomeWindow:
                    // msg.data must be an object array holding at least the file name, the target
                    // folder and the display name in that order; the file name is resolved under
                    // FileManager's temp path.
                    var data = msg.data as object[];
                    string fileName = data[0] as string;
                    ICoursewareFolder transMoveFolder = data[1] as ICoursewareFolder;
                    string displayName = data[2] as string;
                    // The owner passed to this manager is a new UserCoursewareBaseVM and not this
                    // view model.
                    InputCoursewareManager importManager = new InputCoursewareManager(new UserCoursewareBaseVM());
                    importManager.AddPresentationFromOutside(FileManager.GetTempPath(fileName), transMoveFolder, displayName, (success, message, model) =>
                    {
                        // The result is ignored when there is no current folder or when the new
                        // item's group_id differs from the folder now shown. Otherwise the item is
                        // inserted, the list reloads without a web update, and the model is handed
                        // to msg.callBack.
                        if (CurrentPresentationGroup == null)
                        {
                            return;
                        }
                        if (model == null || model.group_id != CurrentPresentationGroup.id)
                        {
                            return;
                        }
                        itemsManager.RefreshWithInsert(model);
                        RefreshPresentationItemList(false);
                        msg.callBack?.Invoke(model);
                    }, true);
                    break;
            }

            if (!IfShow)
                return;

            switch (msg.msgId)
            {
                // CoursewareEditOperation sets the busy flag, which blocks key handling under
                // CoursewareRefresh until CoursewareEditRecover clears it.
                case CommonEvents.CoursewareEditOperation:
                    itemsManager.isBusying = true;
                    break;
                case CommonEvents.CoursewareEditRecover:
                    itemsManager.isBusying = false;
                    break;
                case CommonEvents.CoursewareRefresh:
                    {
                        // While busy, this break leaves only the inner block, and the outer break
                        // then ends handling.
                        if (itemsManager.isBusying)
                        {
                            break;
                        }
                        if (!UserInfo.IfLogin)
                            return;
                        if (!this.IfShow)
                        {
                            return;
                        }
                        // For this id msg.data is cast to KeyEventArgs. Up and Down wrap through
                        // the list, Delete, Back and F2 run their commands, F5 refreshes, Return
                        // does nothing, and any other key falls through with no action.
                        Key key = ((KeyEventArgs)msg.data).Key;
                        switch (key)
                        {
                            case Key.Up:
                                UpCommand.Execute(null);
                                return;
                            case Key.Down:
                                DownCommand.Execute(null);
                                return;
                            case Key.Delete:
                                DeleteCommand.Execute(null);
                                return;
                            case Key.Back:
                                BackCommand.Execute(null);
                                return;
                            case Key.Return:
                                return;
                            case Key.F2:
                                RenameCommand.Execute(null);
                                return;
                            case Key.F5:
                                RefreshCommand.Execute(null);
                                break;
                        }
                    }
                    break;
                // QJ packages and PPT or PDF paths go to separate importers, and both import into
                // the current folder.
                case HomeEvents.OpenFromOuterQJ:
                    string packagePath = msg.data as string;
                    AddOutsideQJ(packagePath);
                    break;
                case HomeEvents.OpenFromOuterPPT:
                case HomeEvents.DropPPTFile:
                case HomeEvents.DropPDFFile:
                    string pptPath = msg.data as string;
                    AddOutsidePPT(pptPath);
                    break;
                // Restoring the window reloads the list with a web update.
                case WindowMessageType.Restore:
                    RefreshPresentationItemList(true);
                    break;
                // Every file item whose sid equals msg.tag is renamed in place; folders and
                // non-matching files are left alone.
                case WindowMessageType.PresentationNameChange:
                    string newName = msg.data as string;
                    string sid = msg.tag as string;

                    foreach (var item in itemsManager.ItemList)
                    {
                        if (item is ICoursewareFile model && model.sid == sid)
                        {
                            model.NameText = newName;
                        }
                    }
                    break;
                case LoginEvents.UserRefresh:
                    RefreshPresentationItemList(true);
                    break;
            }
        }

        #region 属性

        public Thickness PanelMargin
        {
            get
            {
                // When running as DalviTraTypeParam.学生端, the title is hidden, the panel sits 3
                // instead of 30 from the top, and the accent color differs.
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.学生端)
                {
                    return new Thickness(0, 3, 0, 0);
                }
                return new Thickness(0, 30, 0, 0);
            }
        }

        public bool IsShowTitle
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.学生端)
                {
                    return false;
                }
                return true;
            }
        }

        public string SelectedColor
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.学生端)
                {
                    return "#417FF9";
                }
                return "#13C2C2";
            }
        }

        #endregion

        /// <summary>
        /// 课件列表当前文件夹
        /// </summary>
        public ICoursewareFolder CurrentPresentationGroup
        {
            get { return currentPresentationGroup; }
            // The check is by reference only, so a different object for the same folder still
            // counts as a change and reloads. IsCanBack is derived by comparing ids with the
            // root's id 0; for example, a folder with id 0 disables back.
            set
            {
                if (currentPresentationGroup == value)
                {
                    return;
                }
                Set(ref currentPresentationGroup, value);
                IsCanBack = !(currentPresentationGroup.id == rootGroup.id);
                // Reloads with a web update and the default selectFirst. The stack is not touched
                // here, so callers push or pop it themselves.
                RefreshPresentationItemList(true);
            }
        }
        /// <summary>
        /// 是否显示右键菜单
        /// </summary>
        public bool IsShowMenu
        {
            get { return isShowMenu; }
            set { Set(ref isShowMenu, value); }
        }

        public List<RightMenuItemModel> RightMenuList
        {
            get { return rightMenuList; }
            set { Set(ref rightMenuList, value); }
        }

        public List<RightMenuItemModel> MoreList
        {
            get { return moreList; }
            set { Set(ref moreList, value); }
        }
        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            // Non-empty text is filtered by the items manager. Cleared text reloads the folder,
            // and the reload writes the field to empty. Sort renumbers after every assignment,
            // even one that changes nothing.
            set
            {
                if (searchText != value)
                {
                    Set(ref searchText, value);
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        itemsManager.ShowWithSearchText(searchText);
                    }
                    else
                    {
                        RefreshPresentationItemList();
                    }
                }
                Sort();
            }
        }
        /// <summary>
        /// 是否全选
        /// </summary>
        public bool IsEdit
        {
            get { return isEdit; }
            // On entering or leaving edit mode, each item is selected only if its name equals the
            // single selection's name, and then the single selection is cleared. Matching is by
            // name, so two items with the same name are both selected. With no selection, every
            // item ends up unselected.
            set
            {
                if (isEdit == value)
                {
                    return;
                }
                Set(ref isEdit, value);
                foreach (var item in itemsManager.ItemList)
                {
                    item.IsSelect = item.NameText.Equals(itemsManager.SelectItem?.NameText);
                }
                itemsManager.SelectItem = null;
            }
        }
        /// <summary>
        /// 选择数量
        /// </summary>
        public int SelectedCount
        {
            get
            {
                return _selectedCount;
            }

            // Raises a change notification even when the value is the same.
            set
            {
                _selectedCount = value;
                RaisePropertyChanged("SelectedCount");
            }
        }
        /// <summary>
        /// 是否全选
        /// </summary>
        public bool IsCheckedAll
        {
            get { return isCheckedAll; }
            // Only an actual change calls OnCheckAllChanged, which selects or clears every item
            // unless isManualCheck is set.
            set
            {
                if (isCheckedAll != value)
                {
                    Set(ref isCheckedAll, value);
                    OnCheckAllChanged();
                }
            }
        }
        /// <summary>
        /// 是否能回退
        /// </summary>
        public bool IsCanBack
        {
            get => isCanBack;
            set
            {
                if (isCanBack == value)
                {
                    return;
                }
                Set(ref isCanBack, value);
            }
        }

        public int PageIndex
        {
            get { return pageIndex; }
            // Every write, even one with the same value, reloads with a web update and the clear
            // action before notifying.
            set
            {
                pageIndex = value;
                this.RefreshPresentationItemList(true, true, true);
                RaisePropertyChanged("PageIndex");
            }
        }
        public int TotalCount
        {
            get { return totalCount; }
            set
            {
                Set(ref totalCount, value);
            }
        }
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                Set(ref pageSize, value);
            }
        }
        public int TotalPages
        {
            get { return totalpages; }
            set
            {
                Set(ref totalpages, value);
            }
        }


        #region 命令

        /// <summary>
        /// 删除命令
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get
            {
                // Deletes the items manager's current target, then renumbers SortIndex.
                return deleteCommand ?? (deleteCommand = new RelayCommand(() =>
                {
                    itemsManager.DeleteItem();
                    Sort();
                }, false));
            }
        }
        /// <summary>
        /// 返回命令
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return backCommand ?? (backCommand = new RelayCommand(() =>
                {
                    OnBack();
                }, false));
            }
        }

        /// <summary>
        /// 进入命令
        /// </summary>
        public RelayCommand EnterCommand
        {
            get
            {
                return enterCommand ?? (enterCommand = new RelayCommand(() =>
                {
                    OnOpen();
                }, false));
            }
        }
        /// <summary>
        /// 重命名命令
        /// </summary>
        public RelayCommand RenameCommand
        {
            get
            {
                return renameCommand ?? (renameCommand = new RelayCommand(() =>
                {
                    // The rename starts after a delay of 300 through TimerHelper, and OnRename
                    // reads the selection at that later moment.
                    TimerHelper.Deley(300, OnRename);
                }, false));
            }
        }

        /// <summary>
        /// 刷新命令
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new RelayCommand(() =>
                {
                    // After a delay of 100 it reloads with a web update and the clear action, then
                    // shows the tip without waiting for the reload's result.
                    TimerHelper.Deley(100, () =>
                    {
                        RefreshPresentationItemList(true, true, true);
                        TipManager.Tips("刷新成功");
                    });
                }, false));
            }
        }
        /// <summary>
        /// 向上移动命令
        /// </summary>
        public RelayCommand UpCommand
        {
            get
            {
                return upCommand ?? (upCommand = new RelayCommand(() =>
                {
                    // Moves the selection up with wrap-around: with 5 items, index 0 becomes -1,
                    // which is below 0, so it goes to 4. A SelectIndex of -1 also goes to the last
                    // item, and an empty list gives -1.
                    var index = itemsManager.SelectIndex;
                    var pIndex = 0;
                    var bottomPIndex = itemsManager.ItemList.Count - 1;

                    index--;
                    index = index < pIndex ? bottomPIndex : index;

                    itemsManager.SelectIndex = index;
                    // The new index is broadcast so the view can bring that item into view.
                    MessengerHelper.Send(HomeEvents.CoursewareListItemMakeIntoView, index);
                }, false));
            }
        }
        /// <summary>
        /// 向下移动命令
        /// </summary>
        public RelayCommand DownCommand
        {
            get
            {
                return downCommand ?? (downCommand = new RelayCommand(() =>
                {
                    // Moves the selection down with wrap-around: with 5 items, index 4 becomes 5,
                    // which is above 4, so it goes to 0. A SelectIndex of -1 goes to 0, and an
                    // empty list also yields 0.
                    var index = itemsManager.SelectIndex;
                    var pIndex = 0;
                    var bottomPIndex = itemsManager.ItemList.Count - 1;

                    index++;

                    index = index > bottomPIndex ? pIndex : index;

                    itemsManager.SelectIndex = index;
                    MessengerHelper.Send(HomeEvents.CoursewareListItemMakeIntoView, index);
                }, false));
            }
        }
        /// <summary>
        /// 重命名单击命令
        /// </summary>
        public RelayCommand<ICousewareItem> RenameClick
        {
            get
            {
                // Items not in the list are ignored. A rename is scheduled only when IsSingleClick
                // returns true and the click hits lastIndex. It waits for a delay of 500 under the
                // key Rename-Presentation, which OnSingleClick cancels when a double click opens
                // the item.
                return renameClick ?? (renameClick = new RelayCommand<ICousewareItem>((ICousewareItem model) =>
                {
                    var index = itemsManager.ItemList.IndexOf(model);
                    if (index < 0)
                    {
                        return;
                    }
                    if (IsSingleClick(ref lastRenameClick) && lastIndex == index)
                    {
                        TimerHelper.Deley(500, OnRename, "Rename-Presentation");
                    }
                }, false));
            }
        }

        /// <summary>
        /// 新建课件命令
        /// </summary>
        public RelayCommand NewFileCommand
        {
            get
            {
                return newFileCommand ?? (newFileCommand = new RelayCommand(() =>
                {
                    // Creates a file with an empty name argument, then renumbers SortIndex.
                    itemsManager.CreateNewFile("");
                    Sort();
                }, false));
            }
        }

        /// <summary>
        /// 新建课件夹命令
        /// </summary>
        public RelayCommand NewFolderCommand
        {
            get
            {
                return newFolderCommand ?? (newFolderCommand = new RelayCommand(() =>
                {
                    itemsManager.CreateNewFolder();
                }, false));
            }
        }
        #region 新建课程命令

        /// <summary>
        /// 导入PPT命令
        /// </summary>
        public RelayCommand ImportPPTCommand
        {
            get
            {
                return importPPTCommand ?? (importPPTCommand = new RelayCommand(() =>
             {
                 // The picker's callback hides the loading text, then after a delay of 500 checks
                 // the path's type. A package path is rebroadcast as OpenFromOuterQJ and a PPT
                 // path as OpenFromOuterPPT, and ProcessEvent handles those only while the view is
                 // shown. Any other type is dropped.
                 FileManager.ImportFileByType(FileManager.LocalFileType.PPT, false, (path) =>
                 {
                     DalviTraTools.Manager.LoadingManager.HideDelay("正在导入PPT，请稍后...");
                     TimerHelper.Deley(500, () =>
                     {
                         if (FileManager.GetFileType(path) == FileManager.LocalFileType.DalviTra)
                         {
                             MessengerHelper.Send(HomeEvents.OpenFromOuterQJ, path);
                         }
                         else if (FileManager.GetFileType(path) == FileManager.LocalFileType.PPT)
                         {
                             MessengerHelper.Send(HomeEvents.OpenFromOuterPPT, path);
                         }
                     });
                 }, () =>
                 {
                     // Runs when the picker is cancelled, hiding the loading view with its own
                     // text.
                     LoadingManager.HideDelay("取消导入");
                 });
             }, false));
            }
        }

        #endregion



        /// <summary>
        /// 保存重命名命令
        /// </summary>
        public RelayCommand<object> SaveCommand
        {
            get
            {
                // Commits an inline rename. An empty name puts back the stored folder (looked up
                // by id) or file (looked up by sid) from the database, and keeps the empty entry
                // if nothing is found. Otherwise IsNew, which OnRename set, is cleared and the new
                // name is sent through a sync helper.
                return saveCommand ?? (saveCommand = new RelayCommand<object>((object obj) =>
                {
                    if (obj != null)
                    {
                        ICousewareItem model = obj as ICousewareItem;
                        var index = itemsManager.ItemList.IndexOf(model);
                        if (index < 0)
                        {
                            return;
                        }
                        if (string.IsNullOrEmpty(itemsManager.ItemList[index].NameText))//如果终止输入则回退到原先的
                        {
                            ICousewareItem refreshModel = itemsManager.ItemList[index];
                            if (refreshModel.IfGroup)
                            {
                                ICoursewareFolder data = refreshModel as ICoursewareFolder;
                                // dbCommand builds a new PresentationDbCommand on every read; the
                                // 0 argument is passed as given.
                                var group = dbCommand.QueryPresentationGroupById(data.id, 0);
                                if (group != null)
                                {
                                    itemsManager.ItemList[index] = group;
                                }
                            }
                            else
                            {
                                ICoursewareFile data = refreshModel as ICoursewareFile;
                                var courseware = dbCommand.QueryPresentationById(data.sid, 0);
                                if (courseware != null)
                                {
                                    itemsManager.ItemList[index] = courseware;
                                }
                            }
                            return;
                        }
                        itemsManager.ItemList[index].IsNew = false;
                        syncHelper.NameChange(itemsManager.ItemList[index]);
                    }
                }, false));
            }
        }
        /// <summary>
        /// 左击命令
        /// </summary>
        public RelayCommand<ICousewareItem> LeftClickCommand
        {
            get
            {
                // In edit mode a click toggles that item's checkbox, and IsCheckedAll is
                // recomputed under isManualCheck so other items keep their state. Outside edit
                // mode the click goes to double-click detection. Both paths end by counting the
                // selected items.
                return leftClickCommand ?? (leftClickCommand = new RelayCommand<ICousewareItem>((ICousewareItem item) =>
                {
                    if (IsEdit)
                    {
                        var index = itemsManager.ItemList.IndexOf(item);
                        if (index > -1)
                        {
                            itemsManager.ItemList[index].IsSelect = !itemsManager.ItemList[index].IsSelect;
                            isManualCheck = true;
                            IsCheckedAll = itemsManager.ItemList.All(t => t.IsSelect);
                            isManualCheck = false;
                        }
                        itemsManager.SelectItem = null;
                    }
                    else
                    {
                        OnSingleClick(item);
                    }
                    SelectedCount = itemsManager.ItemList.Count(p => p.IsSelect);
                }, false));
            }
        }
        /// <summary>
        /// 右击命令
        /// </summary>
        public RelayCommand<ICousewareItem> RightClickCommand
        {
            get
            {
                // Ignored in edit mode. Otherwise the clicked item becomes the target and the menu
                // is built for its kind, with folders getting the shorter list.
                return rightClickCommand ?? (rightClickCommand = new RelayCommand<ICousewareItem>((ICousewareItem item) =>
                {
                    if (IsEdit)
                    {
                        return;
                    }
                    itemsManager.SelectItem = item;
                    RightMenuList = GetDefaultMenu(item.IfGroup);
                    IsShowMenu = true;
                }, false));
            }
        }

        /// <summary>
        /// 编辑命令
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                // Preselects the items named like the single selection before the mode switches.
                // IsCheckedAll is set without isManualCheck, so when every item matches,
                // OnCheckAllChanged also runs; an empty list makes All true. IsEdit then repeats
                // the name match and clears the selection.
                return editCommand ?? (editCommand = new RelayCommand(() =>
                {
                    foreach (var model in itemsManager.ItemList)
                    {
                        model.IsSelect = (itemsManager.SelectItem != null && model.NameText == itemsManager.SelectItem.NameText);
                    }
                    IsCheckedAll = itemsManager.ItemList.All(t => t.IsSelect);
                    IsEdit = true;
                    SelectedCount = itemsManager.ItemList.Count(p => p.IsSelect);
                }, false));
            }
        }
        /// <summary>
        /// 取消选择命令
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(() =>
                {
                    // Leaving edit mode keeps only the name matches of the single selection, which
                    // is usually null by now. Unchecking all then clears every item, but only if
                    // IsCheckedAll was true.
                    IsEdit = false;
                    IsCheckedAll = false;
                }, false));
            }
        }
        /// <summary>
        /// 打开命令
        /// </summary>
        public RelayCommand<ICousewareItem> EditDetailCommand
        {
            get
            {
                // Makes the given item the selection, then opens it as a folder or a file.
                return editDetailCommand ?? (editDetailCommand = new RelayCommand<ICousewareItem>((ICousewareItem item) =>
                {
                    itemsManager.SelectItem = item;
                    OnOpen();
                }, false));
            }
        }
        /// <summary>
        /// 播放命令
        /// </summary>
        public RelayCommand<object> PlayDetailCommand
        {
            get
            {
                // Arguments that are not items are ignored. Folders pass this guard, but OnPlay
                // opens files only, although the analytics event is still sent.
                return playDetailCommand ?? (playDetailCommand = new RelayCommand<object>((object obj) =>
                {
                    ICousewareItem model;
                    if ((model = obj as ICousewareItem) == null)
                    {
                        return;
                    }
                    itemsManager.SelectItem = model;
                    SendEvent(itemsManager.SelectItem, "打开--播放");
                    OnPlay();
                }, false));
            }
        }
        /// <summary>
        /// 同步命令
        /// </summary>
        public RelayCommand<object> SyncCommand
        {
            get
            {
                // Only file items are handled. The analytics event is sent every time, while the
                // sync call is skipped whenever PlaySyncIcon is true.
                return syncCommand ?? (syncCommand = new RelayCommand<object>((object obj) =>
                {
                    ICoursewareFile model;
                    if ((model = obj as ICoursewareFile) == null)
                    {
                        return;
                    }
                    itemsManager.SelectItem = model;
                    SendEvent(model, "同步");
                    if (!model.PlaySyncIcon)
                    {
                        syncHelper.Sync(model);
                    }
                }, false));
            }
        }

        /// <summary>
        /// 更多
        /// </summary>
        public RelayCommand<ICousewareItem> MoreCommand
        {
            get
            {
                // Selects the item and opens its popup; MoreClickCommand later closes the popup on
                // whatever SelectItem is at that time.
                return moreCommand ?? (moreCommand = new RelayCommand<ICousewareItem>((ICousewareItem item) =>
                {
                    itemsManager.SelectItem = item;
                    if (!itemsManager.SelectItem.IsShowMorePopup)
                        itemsManager.SelectItem.IsShowMorePopup = true;
                }, false));
            }
        }

        /// <summary>
        /// 右侧宽按钮更多事件
        /// </summary>
        public RelayCommand<RightMenuItemModel> MoreClickCommand
        {
            get
            {
                return moreClickCommand ?? (moreClickCommand = new RelayCommand<RightMenuItemModel>((RightMenuItemModel menu) =>
                {
                    // The action runs before the popup closes, so the close applies to the
                    // selection as the action left it.
                    menu.Action?.Invoke(menu.Id, menu.Name);
                    itemsManager.SelectItem.IsShowMorePopup = false;
                }, false));
            }
        }
        /// <summary>
        /// 右键菜单命令
        /// </summary>
        public RelayCommand<RightMenuItemModel> MenuCommand
        {
            get
            {
                // The context menu is hidden before the chosen action runs.
                return menuCommand ?? (menuCommand = new RelayCommand<RightMenuItemModel>((RightMenuItemModel menu) =>
                {
                    IsShowMenu = false;
                    menu.Action?.Invoke(menu.Id, menu.Name);
                }, false));
            }
        }

        /// <summary>
        /// 批量移动命令
        /// </summary>
        public RelayCommand MultiMoveCommand
        {
            get
            {
                return multiMoveCommand ?? (multiMoveCommand = new RelayCommand(() =>
                {
                    // Works on MultiSelectList. On success, each returned item is removed from the
                    // list, SortIndex is renumbered and the count refreshed; a failure or a null
                    // list leaves the list as it was.
                    syncHelper.MulitMove(itemsManager.MultiSelectList, (success, list) =>
                    {
                        if (!success || list == null)
                        {
                            return;
                        }
                        foreach (var item in list)
                        {
                            itemsManager.RefreshWithDelete(item);
                        }
                        Sort();
                        SelectedCount = itemsManager.ItemList.Count(p => p.IsSelect);
                    });
                }, false));
            }
        }

        /// <summary>
        /// 批量删除命令
        /// </summary>
        public RelayCommand MultiDeleteCommand
        {
            get
            {
                return multiDeleteCommand ?? (multiDeleteCommand = new RelayCommand(() =>
                {
                    // Same flow as MultiMoveCommand, except this view model is also passed to the
                    // delete helper.
                    syncHelper.MulitDelete(this, itemsManager.MultiSelectList, (success, list) =>
                    {
                        if (!success || list == null)
                        {
                            return;
                        }
                        foreach (var item in list)
                        {
                            itemsManager.RefreshWithDelete(item);
                        }
                        Sort();
                        SelectedCount = itemsManager.ItemList.Count(p => p.IsSelect);
                    });
                }, false));
            }
        }
        /// <summary>
        /// 选择查检命令
        /// </summary>
        public RelayCommand<object> CheckCommand
        {
            get
            {
                // Runs after a checkbox has already changed an item and only recomputes the header
                // box and the count. For example, 3 of 3 checked sets IsCheckedAll to true, while
                // isManualCheck keeps OnCheckAllChanged from touching any item.
                return checkCommand ?? (checkCommand = new RelayCommand<object>((object obj) =>
                {
                    if (!IsEdit)
                    {
                        return;
                    }
                    isManualCheck = true;
                    var count = itemsManager.ItemList.Count(p => p.IsSelect);
                    IsCheckedAll = count == itemsManager.ItemList.Count;
                    isManualCheck = false;
                    SelectedCount = count;
                }, false));
            }
        }

        /// <summary>
        /// 排序命令
        /// </summary>
        public RelayCommand<string> SortCommand
        {
            get
            {
                // The parameter is a column number as a string. A value that is not a number makes
                // int.Parse throw before SetSort, and the exception is caught and written to the
                // console, leaving the order unchanged.
                return sortCommand ?? (sortCommand = new RelayCommand<string>((string obj) =>
                {
                    try
                    {
                        columeHeader.SetSort(int.Parse(obj));
                        itemsManager.ReSortList(columeHeader.CurrentHeader);
                    }
                    catch (System.Exception e)
                    {
                        System.Console.WriteLine(e);
                    }
                }, false));
            }
        }
        /// <summary>
        /// 导入命令
        /// </summary>
        public RelayCommand ImportCommand
        {
            get
            {
                return importCommand ?? (importCommand = new RelayCommand(() =>
                {
                    // Runs the picker through the dispatcher. This overload returns the path
                    // directly, and a null or empty path does nothing. The importers are called
                    // directly here, so ProcessEvent's IfShow check does not apply.
                    DispatcherHelper.BeginInvoke(() =>
                    {
                        var path = FileManager.ImportFileByType(FileManager.LocalFileType.ImportPresentation, false);
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (FileManager.GetFileType(path) == FileManager.LocalFileType.DalviTra)
                            {
                                AddOutsideQJ(path);
                            }
                            else if (FileManager.GetFileType(path) == FileManager.LocalFileType.PPT)
                            {
                                AddOutsidePPT(path);
                            }
                        }
                    });
                }, false));
            }
        }

        /// <summary>
        /// 搜索命令
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new RelayCommand(() =>
                {
                    // Filters the same way as the SearchText setter, but without renumbering
                    // SortIndex.
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        itemsManager.ShowWithSearchText(SearchText);
                    }
                    else
                    {
                        RefreshPresentationItemList();
                    }
                }, false));
            }
        }

        /// <summary>
        /// 消除搜索命令
        /// </summary>
        public RelayCommand CloseSerchCommand
        {
            get
            {
                return _closeSerchCommand ?? (_closeSerchCommand = new RelayCommand(() =>
                {
                    // Going through the setter reloads the folder when the text was non-empty, and
                    // renumbers in either case.
                    SearchText = "";

                }, false));
            }
        }
        #endregion

        #region 导航栏内容

        /// <summary>
        /// Builds a new folder object on every read, so roots are compared by id, as the code here
        /// does. Id 0 is the value IsCanBack and OnBack test against.
        /// </summary>
        internal static PresentationGroupDbModel rootGroup
        {
            get
            {
                PresentationGroupDbModel group = new PresentationGroupDbModel();
                group.id = 0;
                group.parent_id = -1000;
                group.IsExpanded = true;
                group.IsSelect = true;
                group.group_name = "我的课件";
                return group;
            }
        }

        public ObservableCollection<ICoursewareFolder> PathNaviList
        {
            get { return pathNaviList; }
            set
            {
                pathNaviList = value;
                RaisePropertyChanged("PathNaviList");
            }
        }

        public RelayCommand<ICoursewareFolder> NaviCommand
        {
            get
            {
                // Clicking a breadcrumb turns off the empty-state flag, trims the stack back to
                // that folder and makes it the current folder.
                return naviCommand ?? (naviCommand = new RelayCommand<ICoursewareFolder>((ICoursewareFolder path) =>
                {
                    itemsManager.IsShowEmpty = false;
                    CurrentPresentationGroup = NaviPath(path);
                }));
            }
        }

        #region 路径管理

        /// <summary>
        /// Static, so every instance shares one navigation stack. The top is the current folder and
        /// the bottom is the root pushed by RefreshShow.
        /// </summary>
        private static readonly Stack<ICoursewareFolder> pathstack = new Stack<ICoursewareFolder>();
        /// <summary>
        /// Reverse turns the stack's top-first order into root-first order; for example, pushing
        /// root, A and B yields the breadcrumb root, A, B.
        /// </summary>
        private void PushPath(ICoursewareFolder db)
        {
            pathstack.Push(db);
            PathNaviList = new ObservableCollection<ICoursewareFolder>(pathstack.Reverse().ToArray());
        }

        /// <summary>
        /// Returns null on an empty stack instead of popping.
        /// </summary>
        private ICoursewareFolder PopPath()
        {
            if (pathstack == null || pathstack.Count == 0)
            {
                return null;
            }
            var path = pathstack.Pop();
            PathNaviList = new ObservableCollection<ICoursewareFolder>(pathstack.Reverse().ToArray());
            return path;
        }

        private ICoursewareFolder PeekPath()
        {
            if (pathstack == null || pathstack.Count <= 0)
            {
                return null;
            }
            return pathstack.Peek();
        }

        /// <summary>
        /// Pops until the top has db's id, rebuilds the breadcrumb and returns that top. With an
        /// empty stack it returns a new root and leaves the breadcrumb as it is. db must have the
        /// id of a folder already on the stack.
        /// </summary>
        private ICoursewareFolder NaviPath(ICoursewareFolder db)
        {
            if (pathstack == null || pathstack.Count == 0)
            {
                return rootGroup;
            }
            while (pathstack.Peek().id != db.id)
            {
                pathstack.Pop();
            }

            PathNaviList = new ObservableCollection<ICoursewareFolder>(pathstack.Reverse().ToArray());
            return pathstack.Peek();
        }

        /// <summary>
        /// Clears the shared stack and the current breadcrumb collection in place, then raises the
        /// notification explicitly because the collection object stays the same.
        /// </summary>
        private void ClearPath()
        {
            pathstack?.Clear();
            PathNaviList.Clear();
            RaisePropertyChanged("PathNaviList");
        }

        #endregion

        #endregion


        /// <summary>
        /// Returns true and resets the stored time to 0 when the gap from the stored time is more
        /// than 600 units of TimeHelper.GetTimeStamp; otherwise it stores the current time and
        /// returns false.
        /// </summary>
        private static bool IsSingleClick(ref long lastClickTime)
        {
            var time = TimeHelper.GetTimeStamp();

            var clickTime = time - lastClickTime;

            if (600 < clickTime)
            {
                lastClickTime = 0;
                return true;
            }
            lastClickTime = time;
            return false;
        }
        /// <summary>
        /// Returns true when the gap is between 0 and 400, both excluded, then resets the stored
        /// time to 0 so a third click does not pair with the second. For example, clicks at 1000
        /// and 1250 give 250 and count as a double click. Otherwise the current time is stored as a
        /// new first click.
        /// </summary>
        private static bool IsDoubleClick(ref long lastClickTime)
        {

            var time = TimeHelper.GetTimeStamp();
            var clickTime = time - lastClickTime;

            if (0 < clickTime && clickTime < 400)
            {
                lastClickTime = 0;
                return true;
            }
            lastClickTime = time;
            return false;
        }

        /// <summary>
        /// Items not in the list are ignored. A double click opens the item only when both clicks
        /// hit the same index; it cancels the pending delayed rename and resets lastIndex so the
        /// next click starts over.
        /// </summary>
        private void OnSingleClick(ICousewareItem item)
        {
            var index = itemsManager.ItemList.IndexOf(item);
            if (index < 0)
            {
                return;
            }
            if (IsDoubleClick(ref lastClickTime) && lastIndex == index)
            {
                lastIndex = -1;
                TimerHelper.CancelDelay("Rename-Presentation");
                OnOpen();
                return;
            }
            lastIndex = index;
        }

        /// <summary>
        /// Folders are ignored. Files open with ifPlayModel true, so StartQjExe gets
        /// CousewareOpenType.Use.
        /// </summary>
        private void OnPlay()
        {
            if (!itemsManager.SelectItem.IfGroup)
            {
                ICoursewareFile model = (ICoursewareFile)itemsManager.SelectItem;
                OpenPresentation(model, LoadingDialogVM.LoadingType.Play, true);
            }
        }

        /// <summary>
        /// With no selection, a tip is shown. A folder first becomes current, which reloads the
        /// list, and is then pushed onto the breadcrumb. A file opens with the Play loading type
        /// but ifPlayModel false, so in edit mode.
        /// </summary>
        private void OnOpen()
        {
            if (itemsManager.SelectItem == null)
            {
                TipManager.Tips("未选择任何列项,无法打开");
                return;
            }
            if (itemsManager.SelectItem.IfGroup)
            {
                ICoursewareFolder folderModel = (ICoursewareFolder)itemsManager.SelectItem;
                CurrentPresentationGroup = folderModel;
                PushPath(CurrentPresentationGroup);
            }
            else
            {
                SendEvent(itemsManager.SelectItem, "打开课件");
                ICoursewareFile presentationModel = (ICoursewareFile)itemsManager.SelectItem;
                OpenPresentation(presentationModel, LoadingDialogVM.LoadingType.Play);
            }
        }
        /// <summary>
        /// The top of the stack is the current folder. At the root, back is disabled and nothing
        /// else changes. Otherwise the top is popped and the new top becomes current, or a new root
        /// if the stack is empty. For example, root, A, B goes to root, A and shows A.
        /// </summary>
        private void OnBack()
        {
            var peek = PeekPath();
            if (peek != null && peek.id == rootGroup.id)
            {
                IsCanBack = false;
                return;
            }
            PopPath(); //先弹出
            var pop = PeekPath();
            CurrentPresentationGroup = pop ?? rootGroup;

        }

        /// <summary>
        /// 导出课件命令
        /// </summary>
        private void OnExportCourse()
        {
            // After the update check, a file without unzip_path only shows a tip. Otherwise the
            // loading view appears and ExportPresentation runs; its callback hides the view with a
            // success or failure text. A null or empty return value hides the view straight away.
            ICoursewareFile model = (ICoursewareFile)itemsManager.SelectItem;
            CheckIfHaveNew(model, LoadingDialogVM.LoadingType.Export, (success) =>
            {
                if (!string.IsNullOrEmpty(model.unzip_path))
                {
                    DispatcherHelper.BeginInvoke(() =>
                    {
                        LoadingVM.Instance.Show("课件导出中...");
                    });
                    if (string.IsNullOrEmpty(PresentationSaveManager.ExportPresentation(model, (result, message) =>
                    {
                        if (result)
                        {
                            DispatcherHelper.BeginInvoke(() =>
                            {
                                LoadingVM.Instance.HideDelay("课件导出完成");
                            });
                        }
                        else
                        {
                            DispatcherHelper.BeginInvoke(() =>
                            {
                                LoadingVM.Instance.HideDelay("课件导出失败");
                            });
                        }
                    })))
                    {
                        DispatcherHelper.BeginInvoke(() =>
                        {
                            LoadingVM.Instance.Hide();
                        });
                    }
                }
                else
                {
                    TipManager.Tips("导出失败，本地不存在");
                }
            });

        }

        /// <summary>
        /// 重命名课件命令
        /// </summary>
        private void OnRename()
        {
            // Sets IsNew on the selected item, and SaveCommand clears it when the name is
            // committed. The analytics event is sent before the index check, so it goes out even
            // when the item is no longer in the list.
            if (itemsManager.SelectItem != null)
            {
                var index = itemsManager.ItemList.IndexOf(itemsManager.SelectItem);
                SendEvent(itemsManager.SelectItem, "改名");
                if (index < 0)
                {
                    return;
                }
                itemsManager.ItemList[index].IsNew = true;
            }
        }

        /// <summary>
        /// Applies the header checkbox to all items unless the change came under isManualCheck.
        /// Unchecking also clears the single selection and sets the count to 0.
        /// </summary>
        private void OnCheckAllChanged()
        {
            if (!isManualCheck)
            {
                if (IsCheckedAll)
                {
                    foreach (var item in itemsManager.ItemList)
                    {
                        if (!item.IsSelect)
                        {
                            item.IsSelect = true;
                        }
                    }
                    SelectedCount = itemsManager.ItemList.Count;
                }
                else
                {
                    foreach (var item in itemsManager.ItemList)
                    {
                        if (item.IsSelect)
                        {
                            item.IsSelect = false;
                        }
                    }
                    itemsManager.SelectItem = null;
                    SelectedCount = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing when not logged in. Otherwise the search field is reset to empty with a
        /// notification but without going through SearchText, so no filtering or Sort runs. The
        /// paging values are copied onto the current folder, and the items manager reloads by the
        /// current sort column with the three flags passed through.
        /// </summary>
        public void RefreshPresentationItemList(bool ifNeedUpdateFromWeb = false, bool selectFirst = true, bool showClearAction = false)
        {
            if (!UserInfo.IfLogin)
            {
                return;
            }
            Set(ref searchText, string.Empty, "SearchText");
            CurrentPresentationGroup.PageIndex = PageIndex;
            CurrentPresentationGroup.PageSize = PageSize;
            itemsManager.RefreshItemList(CurrentPresentationGroup, columeHeader.CurrentHeader, ifNeedUpdateFromWeb, selectFirst, showClearAction);
        }


        #region 打开课件

        /// <summary>
        /// Once CheckIfHaveNew finishes, the loading dialog is shown again and the file is started.
        /// The start runs whatever the update result was, and the dialog is hidden by StartQjExe's
        /// callback.
        /// </summary>
        private void OpenPresentation(ICoursewareFile model, LoadingDialogVM.LoadingType loadingType = LoadingDialogVM.LoadingType.Enter, bool ifPlayModel = false)
        {

            CheckIfHaveNew(model, loadingType, (success) =>
            {
                LoadingDialogVM.Instance.IfShow = true;
                PresentationStartManager.StartQjExe(model, ifPlayModel ? CousewareOpenType.Use : CousewareOpenType.Edit, () =>
                {
                    LoadingDialogVM.Instance.Hide();
                });
            });
        }

        /// <summary>
        /// 检查课件
        /// </summary>
        /// <param name="model"></param>
        /// <param name="loadingType"></param>
        /// <param name="finish"></param>
        private void CheckIfHaveNew(ICoursewareFile model, LoadingDialogVM.LoadingType loadingType, Action<bool> finish)
        {
            // Starts the loading dialog with a cancel action that cancels the update. After
            // UpdateCourseware reports, a successful update refreshes the list item, and the
            // template is then updated whatever the result. Only then is the dialog hidden and
            // finish given the update's flag. Progress comes as a fraction, so 0.42 shows 42.
            LoadingDialogVM.Instance.Start(loadingType, () =>
            {
                syncHelper.CancelUpdate(model);
            }, true);
            syncHelper.UpdateCourseware(model, success =>
            {
                if (success)
                {
                    itemsManager.RefreshWithUpdate(model);
                }
                CoursewareTemplateManager.UpdateTemplate(model, result =>
                {
                    LoadingDialogVM.Instance.Hide();
                    finish?.Invoke(success);
                });
            }, progress =>
            {
                LoadingDialogVM.Instance.Progress((int)(progress * 100));
            });
        }

        #endregion

        /// <summary>
        /// 从外部导入课件
        /// </summary>
        /// <param name="path">课件路径</param>
        private void AddOutsideQJ(string path)
        {
            // Needs a current folder and a non-empty path. The display name is the file name
            // without its extension, so a path ending in Unit1.zip gives Unit1. The returned model
            // is inserted at once, and the callback later updates it only if it is in the shown
            // folder.
            if (CurrentPresentationGroup != null && !string.IsNullOrEmpty(path))
            {
                ICoursewareFile model = inputManager.AddPresentationFromOutside(path, CurrentPresentationGroup, Path.GetFileNameWithoutExtension(path), (success, msg, data) =>
                {
                    if (data == null || data.group_id != CurrentPresentationGroup.id)
                    {
                        return;
                    }
                    itemsManager.RefreshWithUpdate(data);
                }, true);
                itemsManager.RefreshWithInsert(model);
                SendEvent(model, "导入课件");
            }
        }

        /// <summary>
        /// 从外部导入PPT
        /// </summary>
        /// <param name="pptPath">ppt路径</param>
        private void AddOutsidePPT(string pptPath)
        {
            // Nothing is inserted up front here. The second callback inserts an item and sends the
            // analytics event, the first updates one, and each acts only when the item's group is
            // the current folder.
            if (CurrentPresentationGroup != null && !string.IsNullOrEmpty(pptPath))
            {
                inputManager.AddPresentationFromPPT(pptPath, CurrentPresentationGroup, (success, msg, data) =>
                {
                    if (data == null || data.group_id != CurrentPresentationGroup.id)
                    {
                        return;
                    }
                    itemsManager.RefreshWithUpdate(data);
                }, (transData) =>
                {
                    if (transData == null || transData.group_id != CurrentPresentationGroup.id)
                    {
                        return;
                    }
                    itemsManager.RefreshWithInsert(transData);
                    SendEvent(transData, "导入课件");
                }, true);
            }
        }


        /// <summary>
        /// Runs the base show, then RefreshShow, which seeds the stack and reloads.
        /// </summary>
        public override void Show(bool ifRecord = true)
        {
            base.Show(ifRecord);
            RefreshShow();
        }

        /// <summary>
        /// Sends an analytics event with the current folder's name (empty if there is none) and the
        /// operation text. Folders report their id and parent id, files report sid, name, size,
        /// version and group id, and any other item type sends nothing.
        /// </summary>
        private void SendEvent(ICousewareItem modelBase, string op)
        {
            var name = string.IsNullOrEmpty(this.CurrentPresentationGroup?.NameText) ? "" : this.CurrentPresentationGroup?.NameText;
            switch (modelBase)
            {
                case ICoursewareFolder folder:
                    SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetCoursewareInfo(string.Format("{0}", folder.id), modelBase.NameText, true, "", -1, string.Format("{0}", folder.parent_id), name, "我的课件库", op));
                    break;
                case ICoursewareFile file:
                    SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetCoursewareInfo(file.sid, file.name, file.IfGroup, string.Format("{0}", file.size), file.version, string.Format("{0}", file.group_id), name, "我的课件库", op));
                    break;
            }
        }

        /// <summary>
        /// Sends a residence-time event for the given page under this library.
        /// </summary>
        private void ShowEvent(string page)
        {
            SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetResidenceTime(page, "我的课件库", "", "Home"));
        }

        #region 排序

        /// <summary>
        /// Created on first use with three column titles; SortCommand passes a number to its
        /// SetSort.
        /// </summary>
        public ColumHeaderManager columeHeader
        {
            get
            {
                if (_columeHeader == null)
                {
                    _columeHeader = new ColumHeaderManager();
                    _columeHeader.InitData(new List<string>()
                    {
                        "课件名",
                        "更新时间",
                        "大小"
                    });
                }
                return _columeHeader;
            }
        }
        #endregion

        private static UserCoursewareVM _instance;
        /// <summary>
        /// 底部组件
        /// </summary>
        public static UserCoursewareVM Instance
        {
            // Returns the most recently constructed instance, or creates one on first access.
            get { return _instance ?? (_instance = new UserCoursewareVM()); }
        }

        /// <summary>
        /// Resets the sort and, when the stack is empty, pushes the root so the breadcrumb starts
        /// there before the list reloads.
        /// </summary>
        public void RefreshShow()
        {
            ShowEvent("Home/Courseware/UserCourseware");
            columeHeader.ResetSort();
            if (pathstack == null || pathstack.Count == 0)
            {
                PushPath(rootGroup);
            }
            RefreshItemList();
        }

        /// <summary>
        /// Renumbers SortIndex as 1 to n in the current list order without reordering anything; for
        /// example, three items get 1, 2 and 3.
        /// </summary>
        private void Sort()
        {
            int index = 1;
            foreach (var item in itemsManager.ItemList)
            {
                item.SortIndex = index;
                index++;
            }
        }

        /// <summary>
        /// An empty list triggers a web update with the clear action, while a non-empty one reloads
        /// with the defaults.
        /// </summary>
        private void RefreshItemList()
        {
            if (itemsManager.ItemList.Count == 0)
            {
                RefreshPresentationItemList(true, true, true);
            }
            else
            {
                RefreshPresentationItemList();
            }
        }

        #region 命令集合

        /// <summary>
        /// One manager per view model, created on the first read and kept for the object's
        /// lifetime.
        /// </summary>
        public CoursewareItemsManager itemsManager
        {
            get
            {
                if (_itemsManager == null)
                {
                    _itemsManager = new CoursewareItemsManager(this);
                }
                return _itemsManager;
            }
        }
        /// <summary>
        /// dbCommand, syncHelper and inputManager each build a new object on every read.
        /// </summary>
        private PresentationDbCommand dbCommand
        {
            get { return new PresentationDbCommand(this); }
        }
        private CoursewareSyncHelper syncHelper
        {
            get { return new CoursewareSyncHelper(this); }
        }
        private InputCoursewareManager inputManager
        {
            get { return new InputCoursewareManager(this); }
        }

        #endregion

        #region 右键菜单

        /// <summary>
        /// Ids are numbered in creation order, not display order. Folders get OnOpen, move, delete
        /// and rename with ids 1 to 4. Files add copy (id 5) at position 1, create copy (6) at the
        /// end, export (7) at position 2 and share (8), giving the order open, copy, export, move,
        /// delete, rename, create copy, share.
        /// </summary>
        private List<RightMenuItemModel> GetDefaultMenu(bool ifGroup)
        {
            int count = 0;
            var menu = new List<RightMenuItemModel>()
            {
                new RightMenuItemModel($"{++count}","打开",(string id,string name)=>
                {
                    OnOpen();
                }),
                new RightMenuItemModel($"{++count}","移动",(string id,string name)=>
                {
                    // After the move completes, the folder is reloaded without a web update.
                    itemsManager.MoveItemTo(() =>
                    {
                        RefreshPresentationItemList();
                    });
                }),
                new RightMenuItemModel($"{++count}","删除",(string id,string name)=>
                {
                    // Unlike DeleteCommand, this menu delete does not renumber SortIndex
                    // afterwards.
                    itemsManager.DeleteItem();
                }),
                new RightMenuItemModel($"{++count}","重命名",(string id,string name)=>
                {
                    TimerHelper.Deley(300, OnRename);
                })

            };
            if (ifGroup)
            {
                return menu;
            }

            menu.Insert(1, new RightMenuItemModel($"{++count}", "复制", (string id, string name) =>
            {
                itemsManager.CopyFileTo();
            }));

            menu.Add(new RightMenuItemModel($"{++count}", "创建副本", (id, name) =>
            {
                TimerHelper.Deley(300, itemsManager.CreateCopyFile);
            }));

            menu.Insert(2, new RightMenuItemModel($"{++count}", "导出", (string id, string name) =>
            {
                OnExportCourse();
            }));
            menu.Add(new RightMenuItemModel($"{++count}", "分享链接", (string id, string name) =>
            {
                itemsManager.ConnectShare(ShareUrlType.Folder);
            }));
            return menu;
        }

        /// <summary>
        /// Holds a single entry that acts only on file items. After CheckAndDoNotDownload reports,
        /// a default file from a new SchoolCoursewareBaseVM is filled from the selected file,
        /// including its resource, and copied through a sync helper. The tip joins the menu name
        /// with the outcome and, on failure, the returned message.
        /// </summary>
        private List<RightMenuItemModel> GetMoreMenu()
        {
            int count = 0;
            var menu = new List<RightMenuItemModel>()
            {
                new RightMenuItemModel($"{++count}","同步到校本课件库",(string id,string name)=>
                {
                    if(itemsManager.SelectItem is ICoursewareFile transModel)
                    {

                        itemsManager.CheckAndDoNotDownload(transModel, LoadingDialogVM.LoadingType.Sync, checkSuccess =>
                         {
                             ICoursewareFile syncModel = new SchoolCoursewareBaseVM().CreateDefaultFile(-1);
                             syncModel.SetData(transModel);
                             syncModel.resource = transModel.resource;
                             syncHelper.Copy(syncModel, null, (success, data, msg) =>
                             {
                                 TipManager.Tips(success ? name+"成功" : name+"失败:" + msg);
                             });
                         });
                    }
                })
            };
            return menu;
        }


        #endregion
    }
}
