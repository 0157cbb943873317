/*
 * Keeps one folder's items in the observable ItemList and keeps the selection in step with it as
 * the list is paged, sorted, searched and edited. RefreshItemList reads the whole folder from the
 * local database into folderItems, and can pull from the cloud first. It then sorts, cuts one page
 * and shows it through ShowItems. Search reads from folderItems, and re-sorting reads from
 * ItemList. The insert, update and delete methods patch both lists in place rather than reloading.
 * ColumHeaderManager tracks which column header was clicked and its direction; the chosen header
 * is passed in here and read by Sorted.
 */
using DalviTra.Component;
using DalviTra.Core;
using DalviTra.Model.Courseware;
using DalviTraTools;
using GalaSoft.MvvmLight;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace DalviTra.Courseware
{
    /// <summary>
    /// One sortable column; Index is its position in the header list and is what Sorted switches
    /// on.
    /// </summary>
    public class ColumHeaderModel
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public bool IsAsc { get; set; }
    }

    /// <summary>
    /// 列表表头排序：再点同一列反向
    /// </summary>
    public class ColumHeaderManager
    {
        public List<ColumHeaderModel> Headers { get; } = new List<ColumHeaderModel>();
        public ColumHeaderModel CurrentHeader { get; private set; }

        /// <summary>
        /// Each header's Index is its position in names. Sorted reads 0 as name, 1 as update time
        /// and any other index as size.
        /// </summary>
        public void InitData(List<string> names)
        {
            Headers.Clear();
            Headers.AddRange(names.Select((name, index) => new ColumHeaderModel { Index = index, Name = name }));
        }

        /// <summary>
        /// Clicking a new column starts ascending, and clicking the same column again flips it:
        /// first click on column 2 gives IsAsc true, the next gives false, the next true again.
        /// </summary>
        public void SetSort(int index)
        {
            var header = Headers[index];
            header.IsAsc = header != CurrentHeader || !header.IsAsc;
            CurrentHeader = header;
        }

        /// <summary>
        /// After this the next SetSort treats every column as new, so whichever column is clicked
        /// starts ascending.
        /// </summary>
        public void ResetSort()
        {
            CurrentHeader = null;
        }
    }

    /// <summary>
    /// 当前课件夹的列表：数据库中的全部项（folderItems）经排序、分页或搜索后放入 ItemList
    /// </summary>
    public class CoursewareItemsManager : ObservableObject
    {
        private readonly UserCoursewareVM owner;
        /// <summary>
        /// The folder's full content, unpaged and unsorted. Search, insert and delete keep it
        /// current so a later search sees the same items as the list.
        /// </summary>
        private List<ICousewareItem> folderItems = new List<ICousewareItem>();
        private ICoursewareFolder folder;
        private ColumHeaderModel header;
        /// <summary>
        /// -1 means nothing is selected; the setters keep this and selectItem describing the same
        /// entry.
        /// </summary>
        private int selectIndex = -1;
        private ICousewareItem selectItem;
        private bool isShowEmpty;

        public bool isBusying;

        public CoursewareItemsManager(UserCoursewareVM owner)
        {
            this.owner = owner;
        }

        public ObservableCollection<ICousewareItem> ItemList { get; } = new ObservableCollection<ICousewareItem>();

        public int SelectIndex
        {
            get { return selectIndex; }
            // An out-of-range index clears SelectItem instead of throwing. Passing the other
            // property's name makes both properties raise change notices.
            set
            {
                Set(ref selectIndex, value);
                Set(ref selectItem, value >= 0 && value < ItemList.Count ? ItemList[value] : null, nameof(SelectItem));
            }
        }

        public ICousewareItem SelectItem
        {
            get { return selectItem; }
            // An item not in ItemList yields index -1 while SelectItem still holds it.
            set
            {
                Set(ref selectItem, value);
                Set(ref selectIndex, value == null ? -1 : ItemList.IndexOf(value), nameof(SelectIndex));
            }
        }

        public bool IsShowEmpty
        {
            get { return isShowEmpty; }
            set { Set(ref isShowEmpty, value); }
        }

        public List<ICousewareItem> MultiSelectList
        {
            // Built fresh on each read from the items' own IsSelect flags, apart from the single
            // selection.
            get { return ItemList.Where(item => item.IsSelect).ToList(); }
        }

        private CoursewareSyncHelper syncHelper
        {
            // A new helper is built on every access, so it carries no state between calls.
            get { return new CoursewareSyncHelper(owner); }
        }

        /// <summary>
        /// 读取课件夹（先从云端拉取），按表头排序，按课件夹的页码与每页数量分页
        /// </summary>
        public void RefreshItemList(ICoursewareFolder folder, ColumHeaderModel header, bool ifNeedUpdateFromWeb, bool selectFirst, bool showClearAction)
        {
            this.folder = folder;
            this.header = header;
            // The pull runs before the database query so the items read below already include
            // cloud changes.
            if (ifNeedUpdateFromWeb)
            {
                new CoursewareSyncManager(owner).Pull(folder.id);
            }
            var dbCommand = new PresentationDbCommand(owner);
            // Folders come first and files after, both in database order; Sorted keeps that order
            // when no header is chosen.
            folderItems = dbCommand.QueryPresentationGroupsByParentId(folder.id, 0).Cast<ICousewareItem>()
                .Concat(dbCommand.QueryPresentationsByGroupId(folder.id, 0)).ToList();
            // A PageSize of zero or less puts the whole folder on one page. Max with 1 keeps the
            // division below from dividing by zero when the folder is empty.
            int pageSize = folder.PageSize > 0 ? folder.PageSize : Math.Max(folderItems.Count, 1);
            owner.TotalCount = folderItems.Count;
            // Rounds up: 23 items with PageSize 10 give (23 + 9) / 10 = 3 pages, and page 3 skips
            // 20 and takes the last 3. A PageIndex below 1 is read as the first page.
            owner.TotalPages = (folderItems.Count + pageSize - 1) / pageSize;
            var page = Sorted(folderItems).Skip((Math.Max(folder.PageIndex, 1) - 1) * pageSize).Take(pageSize);
            ShowItems(page, selectFirst);
            if (showClearAction)
            {
                MessengerHelper.Send(HomeEvents.ScrollUserCoursewareView, 0);
            }
        }

        /// <summary>
        /// Sorts only what is on screen, the current page or search result, not the whole folder,
        /// and keeps the current selection.
        /// </summary>
        public void ReSortList(ColumHeaderModel header)
        {
            this.header = header;
            ShowItems(Sorted(ItemList.ToList()), false);
        }

        public void ShowWithSearchText(string text)
        {
            // Searches the whole folder, ignoring paging, with a case-sensitive ordinal match;
            // items without a name never match, and the first hit is selected.
            ShowItems(Sorted(folderItems.Where(item => item.NameText != null && item.NameText.Contains(text))), true);
        }

        /// <summary>
        /// 新项插入到同类的最前面并选中
        /// </summary>
        public void RefreshWithInsert(ICousewareItem item)
        {
            if (item == null)
            {
                return;
            }
            // Also added to folderItems so a later search or delete finds the new item.
            folderItems.Insert(0, item);
            // Folders go to the top, and files go just after the last folder. With 3 folders and 5
            // files a new file lands at index 3, which assumes ItemList keeps folders first.
            ItemList.Insert(item.IfGroup ? 0 : ItemList.Count(p => p.IfGroup), item);
            IsShowEmpty = false;
            SelectItem = item;
        }

        public void RefreshWithUpdate(ICoursewareFile file)
        {
            // Items are matched by kind plus ModelId, so the replacement may be a different object
            // from the one in the list.
            int index = IndexOf(file);
            if (index >= 0)
            {
                // The selectItem field would still point at the replaced object, so re-setting the
                // index makes SelectItem return the new one.
                bool selected = SelectIndex == index;
                ItemList[index] = file;
                if (selected)
                {
                    SelectIndex = index;
                }
            }
        }

        public void RefreshWithDelete(ICousewareItem item)
        {
            int index = IndexOf(item);
            // Removed from folderItems even when the item is not on the current page.
            folderItems.RemoveAll(p => p.IfGroup == item.IfGroup && p.ModelId == item.ModelId);
            if (index >= 0)
            {
                ItemList.RemoveAt(index);
                // Selection moves to the item that slid into the freed slot, or to the new last
                // item. Deleting index 4 of 5 selects index 3, and emptying the list gives -1.
                SelectIndex = Math.Min(index, ItemList.Count - 1);
            }
            IsShowEmpty = ItemList.Count == 0;
        }

        public void DeleteItem()
        {
            if (SelectItem == null)
            {
                return;
            }
            // The callback's list holds the items the helper reports as deleted, and only those
            // leave the list; a null list changes nothing.
            syncHelper.MulitDelete(owner, new List<ICousewareItem> { SelectItem }, (success, list) =>
            {
                list?.ForEach(RefreshWithDelete);
            });
        }

        public void CreateNewFile(string name)
        {
            Add(owner.CreateDefaultFile(folder.id, name));
        }

        public void CreateNewFolder()
        {
            Add(owner.CreateDefaultFolder(folder.id));
        }

        public void MoveItemTo(Action done)
        {
            if (SelectItem == null)
            {
                return;
            }
            // The list is not patched here; the caller's done, run only on success, is left to
            // refresh.
            syncHelper.MulitMove(new List<ICousewareItem> { SelectItem }, (success, list) =>
            {
                if (success)
                {
                    done?.Invoke();
                }
            });
        }

        /// <summary>
        /// 选目标课件夹后复制所选课件，复制框确认后会刷新列表
        /// </summary>
        public void CopyFileTo()
        {
            if (SelectItem is ICoursewareFile file)
            {
                // The dialog hands back the chosen target, and the copy goes there, so the current
                // list is not touched; only a failure is reported.
                MessengerHelper.Send(HomeEvents.CopyOrMove_Show, DialogActionType.Copy, null, target =>
                {
                    syncHelper.Copy(file, (ICoursewareFolder)target, (success, data, msg) =>
                    {
                        if (!success)
                        {
                            TipManager.Tips(msg);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// 在当前课件夹创建所选课件的副本，副本进入改名
        /// </summary>
        public void CreateCopyFile()
        {
            if (SelectItem is ICoursewareFile file)
            {
                // The copy's data is inserted into this folder's list through ShowAdded.
                syncHelper.Copy(file, folder, (success, data, msg) => ShowAdded(success, msg, data));
            }
        }

        /// <summary>
        /// 云端为所选项建分享链接，告知用户并放到剪贴板
        /// </summary>
        public void ConnectShare(ShareUrlType type)
        {
            if (SelectItem == null)
            {
                return;
            }
            // A random GUID in "N" format, 32 hex digits without hyphens, serves as the share
            // record's key and the last segment of the link.
            string id = Guid.NewGuid().ToString("N");
            try
            {
                // A WebException reports the error and ends the method, so no link is built for a
                // record that was not stored.
                CloudClient.Add("shares", new JObject { ["id"] = id, ["type"] = type.ToString(), ["item_id"] = SelectItem.ModelId, ["is_folder"] = SelectItem.IfGroup });
            }
            catch (WebException e)
            {
                TipManager.Tips(e.Message);
                return;
            }
            // Trimming the trailing slash avoids a double slash whether or not BaseUrl ends with
            // one.
            string link = CloudClient.BaseUrl.TrimEnd('/') + "/shares/" + id;
            // The tip and clipboard are run through the dispatcher so they happen on the UI
            // thread.
            DispatcherHelper.BeginInvoke(() =>
            {
                TipManager.Tips("分享链接:" + link);
                Clipboard.SetText(link);
            });
        }

        /// <summary>
        /// 确保云端有该课件的当前版本（需要时先上传），不下载
        /// </summary>
        public void CheckAndDoNotDownload(ICoursewareFile file, LoadingDialogVM.LoadingType type, Action<bool> done)
        {
            // Started on the calling thread; the background task below hides it again through the
            // dispatcher.
            LoadingDialogVM.Instance.Start(type, null, false);
            Task.Run(() =>
            {
                string msg = null;
                try
                {
                    var record = CloudClient.Find("presentations", file.sid);
                    // Uploads when the file has no resource, the cloud has no record, or the cloud
                    // version is older. Local version 5 against cloud 4 uploads, while equal
                    // versions skip.
                    if (string.IsNullOrEmpty(file.resource) || record == null || (int)record["version"] < file.version)
                    {
                        // Upload returns a message, and any non-null message is treated as failure
                        // below.
                        msg = syncHelper.Upload(file);
                    }
                }
                catch (WebException e)
                {
                    msg = e.Message;
                }
                DispatcherHelper.BeginInvoke(() =>
                {
                    LoadingDialogVM.Instance.Hide();
                    if (msg != null)
                    {
                        TipManager.Tips(msg);
                    }
                    // done gets true only when no message was produced, meaning either nothing
                    // needed uploading or the upload returned null.
                    done?.Invoke(msg == null);
                });
            });
        }

        private void Add(ICousewareItem item)
        {
            // The item reaches the list only through ShowAdded, after the sync reports success.
            new CoursewareSyncManager(owner).SyncAdd(item, (success, msg) => ShowAdded(success, msg, item));
        }

        /// <summary>
        /// 新项存好后插入列表并进入改名；失败时只提示
        /// </summary>
        private void ShowAdded(bool success, string msg, ICousewareItem item)
        {
            if (!success)
            {
                TipManager.Tips(msg);
                return;
            }
            RefreshWithInsert(item);
            // Set after the insert so the flag applies to the item as it sits in the list.
            item.IsNew = true;
        }

        private int IndexOf(ICousewareItem item)
        {
            // Kind and ModelId are compared together because a folder's numeric id and a file's
            // sid could equal the same string.
            return ItemList.ToList().FindIndex(p => p.IfGroup == item.IfGroup && p.ModelId == item.ModelId);
        }

        /// <summary>
        /// 课件夹在前；无表头时保持数据库顺序（新的在前），0 名称、1 更新时间、2 大小
        /// </summary>
        private IEnumerable<ICousewareItem> Sorted(IEnumerable<ICousewareItem> items)
        {
            // OrderBy is stable, so within folders and within files the incoming order is kept
            // when no header is set, and ties keep it too.
            var sorted = items.OrderBy(item => item.IfGroup ? 0 : 1);
            if (header == null)
            {
                return sorted;
            }
            // The key's type is fixed by the header for the whole sort: a string for 0, a boxed
            // long for 1, and otherwise the size, with folders given 0. This keeps every
            // comparison between like types.
            Func<ICousewareItem, object> key = item => header.Index == 0 ? item.NameText
                : header.Index == 1 ? (object)item.update_time
                : (item as ICoursewareFile)?.size ?? 0L;
            return header.IsAsc ? sorted.ThenBy(key) : sorted.ThenByDescending(key);
        }

        private void ShowItems(IEnumerable<ICousewareItem> items, bool selectFirst)
        {
            // Captured before clearing so the same entry, matched by identity, can be selected
            // again after the list is rebuilt.
            var selected = SelectItem;
            // Materialised before Clear so a lazy query built over ItemList is not read after the
            // collection is emptied.
            var list = items.ToList();
            ItemList.Clear();
            list.ForEach(ItemList.Add);
            IsShowEmpty = ItemList.Count == 0;
            SelectIndex = selectFirst ? (ItemList.Count > 0 ? 0 : -1) : (selected == null ? -1 : IndexOf(selected));
        }
    }
}
