/*
 * Defines the shapes shared by list items: a common item interface with folder and file
 * extensions, a base class for the change-notifying flags, and the concrete folder and file
 * models. NameText maps to group_name for folders and name for files, and setting either raises
 * change for NameText too so bound lists update. ModelId is the folder id as text or the file's
 * sid; IfGroup tells the two apart.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace DalviTra
{
    /// <summary>
    /// 课件列表中的一项：课件夹或课件
    /// </summary>
    public interface ICousewareItem
    {
        bool IfGroup { get; }
        string NameText { get; set; }
        bool IsNew { get; set; }
        /// <summary>
        /// Unique only within one kind, so lookups also compare IfGroup.
        /// </summary>
        string ModelId { get; }
        bool IsSelect { get; set; }
        int SortIndex { get; set; }
        bool IsShowMorePopup { get; set; }
        long update_time { get; set; }
    }

    public interface ICoursewareFolder : ICousewareItem
    {
        int id { get; set; }
        int parent_id { get; set; }
        string group_name { get; set; }
        bool IsRoot { get; }
        bool IsExpanded { get; set; }
        ObservableCollection<ICoursewareFolder> groupList { get; set; }
        /// <summary>
        /// Read by the items manager for paging: a PageSize of zero or less means one page holding
        /// everything, and a PageIndex below 1 means the first page.
        /// </summary>
        int PageIndex { get; set; }
        int PageSize { get; set; }
    }

    public interface ICoursewareFile : ICousewareItem
    {
        string sid { get; set; }
        string name { get; set; }
        long size { get; set; }
        int version { get; set; }
        int group_id { get; set; }
        string unzip_path { get; set; }
        string resource { get; set; }
        bool PlaySyncIcon { get; set; }
        void SetData(ICoursewareFile data);
    }

    public class BaseModel : ObservableObject
    {
        /// <summary>
        /// Each flag raises change notification through ObservableObject.Set when it changes.
        /// </summary>
        private bool isNew, isSelect, isShowMorePopup;
        private int sortIndex;
        private long updateTime;

        public bool IsNew { get { return isNew; } set { Set(ref isNew, value); } }
        public bool IsSelect { get { return isSelect; } set { Set(ref isSelect, value); } }
        public int SortIndex { get { return sortIndex; } set { Set(ref sortIndex, value); } }
        public bool IsShowMorePopup { get { return isShowMorePopup; } set { Set(ref isShowMorePopup, value); } }
        public long update_time { get { return updateTime; } set { Set(ref updateTime, value); } }
    }

    /// <summary>
    /// 课件夹
    /// </summary>
    public class PresentationGroupDbModel : BaseModel, ICoursewareFolder
    {
        private string groupName;
        private bool isExpanded;
        /// <summary>
        /// Starts as an empty collection so a new folder has children to bind to before any are
        /// loaded.
        /// </summary>
        private ObservableCollection<ICoursewareFolder> groups = new ObservableCollection<ICoursewareFolder>();

        public int id { get; set; }
        public int parent_id { get; set; }
        /// <summary>
        /// Also raises NameText, since that property reads this one and bound views watch it.
        /// </summary>
        public string group_name { get { return groupName; } set { Set(ref groupName, value); RaisePropertyChanged(nameof(NameText)); } }
        public bool IfGroup { get { return true; } }
        public string NameText { get { return group_name; } set { group_name = value; } }
        public string ModelId { get { return id.ToString(); } }
        // 课件库根目录的父级是 -1000
        public bool IsRoot { get { return parent_id == -1000; } }
        public bool IsExpanded { get { return isExpanded; } set { Set(ref isExpanded, value); } }
        public ObservableCollection<ICoursewareFolder> groupList { get { return groups; } set { Set(ref groups, value); } }
        /// <summary>
        /// Plain auto-properties: changing paging raises no notice and takes effect only on the
        /// next refresh.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}

namespace DalviTraModel
{
    using DalviTra;

    /// <summary>
    /// 课件
    /// </summary>
    public class PresentationDbModel : BaseModel, ICoursewareFile
    {
        private string fileName;
        private long fileSize;
        private int fileVersion;
        private bool playSyncIcon;

        public string sid { get; set; }
        /// <summary>
        /// Also raises NameText, since that property reads this one and bound views watch it.
        /// </summary>
        public string name { get { return fileName; } set { Set(ref fileName, value); RaisePropertyChanged(nameof(NameText)); } }
        public long size { get { return fileSize; } set { Set(ref fileSize, value); } }
        public int version { get { return fileVersion; } set { Set(ref fileVersion, value); } }
        public int group_id { get; set; }
        public string unzip_path { get; set; }
        public string resource { get; set; }
        public bool PlaySyncIcon { get { return playSyncIcon; } set { Set(ref playSyncIcon, value); } }
        public bool IfGroup { get { return false; } }
        public string NameText { get { return name; } set { name = value; } }
        /// <summary>
        /// The file's identity is its sid, so two files with the same sid count as one item in list
        /// lookups.
        /// </summary>
        public string ModelId { get { return sid; } }

        /// <summary>
        /// 复制内容数据（名称、大小、版本、时间），不含 sid、所在课件夹、本地目录与资源
        /// </summary>
        public void SetData(ICoursewareFile data)
        {
            name = data.name;
            size = data.size;
            version = data.version;
            update_time = data.update_time;
        }
    }
}
