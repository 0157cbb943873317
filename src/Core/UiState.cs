/*
 * Holds UI-facing singletons and static hubs that the shell binds to or subscribes to. These cover
 * tips, the program type from settings, the loading overlay, a progress dialog and a right-click
 * menu. There are also helpers for the UI thread, the signed-in user and analytics. Static members
 * carry state between callers, so the latest Show or tip replaces the previous one. LoadingManager
 * forwards to LoadingVM, which ties delayed hides to a named timer that a new Show cancels.
 */
using DalviTraTools;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace DalviTra
{
    /// <summary>
    /// 提示：外壳订阅 TipShown 显示
    /// </summary>
    public static class TipManager
    {
        public static event Action<string> TipShown;
        public static string LastTip { get; private set; }

        public static void Tips(string text)
        {
            // The text is kept even when no one is subscribed, so it can still be read afterwards.
            LastTip = text;
            TipShown?.Invoke(text);
        }
    }

    public enum DalviTraTypeParam
    {
        XueDangAndFile,
        学生端,
    }

    /// <summary>
    /// 程序类型，来自设置 DalviTraType
    /// </summary>
    public class DalviTraTypeParams
    {
        public static DalviTraTypeParams Instance { get; } = new DalviTraTypeParams();

        public DalviTraTypeParam DalviTraType { get; set; }

        private DalviTraTypeParams()
        {
            // A missing or unknown setting leaves type at 0, which is XueDangAndFile.
            Enum.TryParse(ConfigurationManager.AppSettings["DalviTraType"], out DalviTraTypeParam type);
            DalviTraType = type;
        }
    }

    /// <summary>
    /// 与 DalviTraTools.Manager.LoadingManager 同一个加载提示
    /// </summary>
    public class LoadingManager : DalviTraTools.Manager.LoadingManager
    {
    }
}

namespace DalviTraTools.Manager
{
    using DalviTra.Component;

    public class LoadingManager
    {
        /// <summary>
        /// 显示加载提示；autoHide 时 seconds 秒后隐藏并调用 timeout；cancel 为取消按钮的动作
        /// </summary>
        public static void Show(string text, bool autoHide = false, int seconds = 0, Action timeout = null, Action cancel = null)
        {
            // The text and cancel action are shown at once; the optional auto-hide is timed
            // separately.
            LoadingVM.Instance.Show(text, cancel);
            if (autoHide)
            {
                // seconds is converted to milliseconds, so 3 gives 3000. The timer key is
                // LoadingManager, not LoadingVM, so LoadingVM.Show does not cancel this timer.
                TimerHelper.Deley(seconds * 1000, () =>
                {
                    LoadingVM.Instance.Hide();
                    timeout?.Invoke();
                }, "LoadingManager");
            }
        }

        public static void HideDelay(string text)
        {
            LoadingVM.Instance.HideDelay(text);
        }
    }
}

namespace DalviTra.Component
{
    public class LoadingVM : ViewModelBase
    {
        private bool isShow;
        private string text;
        private Action cancelAction;

        public static LoadingVM Instance { get; } = new LoadingVM();

        public bool IsShow { get { return isShow; } set { Set(ref isShow, value); } }
        public string Text { get { return text; } set { Set(ref text, value); } }
        /// <summary>
        /// True when a cancel action was given. It has no setter, so Show raises its change
        /// notification by hand.
        /// </summary>
        public bool CanCancel { get { return cancelAction != null; } }
        public RelayCommand CancelCommand { get; }

        private LoadingVM()
        {
            // Runs whatever action the latest Show stored.
            CancelCommand = new RelayCommand(() => cancelAction?.Invoke());
        }

        public void Show(string text, Action cancel = null)
        {
            // Cancels a pending HideDelay so it cannot hide this newly shown text.
            TimerHelper.CancelDelay("LoadingVM");
            cancelAction = cancel;
            RaisePropertyChanged(nameof(CanCancel));
            Text = text;
            IsShow = true;
        }

        /// <summary>
        /// 显示结果文字，一秒后隐藏
        /// </summary>
        public void HideDelay(string text)
        {
            // Show without an action clears the cancel action, so the result text has no cancel
            // button.
            Show(text);
            // The timer uses the LoadingVM key, so a Show or Hide within that second cancels it.
            TimerHelper.Deley(1000, Hide, "LoadingVM");
        }

        public void Hide()
        {
            TimerHelper.CancelDelay("LoadingVM");
            IsShow = false;
        }
    }

    /// <summary>
    /// 打开、播放、导出、同步课件时的进度弹框
    /// </summary>
    public class LoadingDialogVM : ViewModelBase
    {
        public enum LoadingType
        {
            Enter,
            Play,
            Export,
            Sync,
        }

        private bool ifShow;
        private LoadingType type;
        private int progressValue;
        private bool showProgress;
        private Action cancelAction;

        public static LoadingDialogVM Instance { get; } = new LoadingDialogVM();

        public bool IfShow { get { return ifShow; } set { Set(ref ifShow, value); } }
        public LoadingType Type { get { return type; } set { Set(ref type, value); } }
        public int ProgressValue { get { return progressValue; } set { Set(ref progressValue, value); } }
        public bool ShowProgress { get { return showProgress; } set { Set(ref showProgress, value); } }
        public RelayCommand CancelCommand { get; }

        private LoadingDialogVM()
        {
            CancelCommand = new RelayCommand(() =>
            {
                cancelAction?.Invoke();
                // Cancelling runs the stored action and then hides the dialog.
                Hide();
            });
        }

        public void Start(LoadingType loadingType, Action cancel, bool showProgress)
        {
            Type = loadingType;
            cancelAction = cancel;
            ShowProgress = showProgress;
            // Each start resets progress to 0 and replaces the cancel action.
            ProgressValue = 0;
            IfShow = true;
        }

        public void Progress(int value)
        {
            ProgressValue = value;
        }

        public void Hide()
        {
            // Clearing the action stops a later cancel from running it after the dialog is hidden.
            cancelAction = null;
            IfShow = false;
        }
    }
}

namespace DalviTra.Core
{
    public enum ListAlertItem
    {
        Rename,
    }

    /// <summary>
    /// 右键列表：外壳订阅 Showing 显示，选中时调 Choose
    /// </summary>
    public static class RightMenuManager
    {
        /// <summary>
        /// Only one pending menu action is held at a time; each Show replaces it.
        /// </summary>
        private static Action<ListAlertItem> callback;

        public static event Action<List<ListAlertItem>, int, int> Showing;

        public static void Show(List<ListAlertItem> items, Action<ListAlertItem> action, int offsetX, int offsetY)
        {
            callback = action;
            Showing?.Invoke(items, offsetX, offsetY);
        }

        public static void Choose(ListAlertItem item)
        {
            // The action is cleared before it runs, so each Show is answered once and a second
            // Choose does nothing.
            var action = callback;
            callback = null;
            action?.Invoke(item);
        }
    }

    public static class AsynHelper
    {
        /// <summary>
        /// 在 UI 线程同步执行
        /// </summary>
        public static void MainSyncDo(Action action)
        {
            // Runs inline when no UI context is recorded or the caller is already on it. Otherwise
            // Send blocks until the UI thread has run the action.
            var context = DispatcherHelper.UIContext;
            if (context == null || context == System.Threading.SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                context.Send(state => action(), null);
            }
        }
    }
}

namespace DalviTra.Model.Courseware
{
    public enum ShareUrlType
    {
        Folder,
    }

    public enum CousewareOpenType
    {
        Edit,
        Use,
    }

    public class RightMenuItemModel
    {
        public RightMenuItemModel(string id, string name, Action<string, string> action)
        {
            Id = id;
            Name = name;
            Action = action;
        }

        public string Id { get; }
        public string Name { get; }
        public Action<string, string> Action { get; }
    }
}

namespace DalviTra.Module.Core
{
    /// <summary>
    /// 登录用户
    /// </summary>
    public static class UserInfo
    {
        public static bool IfLogin { get; set; }
        public static string UserId { get; set; }
    }

    public interface ISensorsHelp
    {
        void SendEvent(Dictionary<string, object> properties);
    }

    /// <summary>
    /// 统计：SensorsHelp 由宿主设置，未设置时不发送
    /// </summary>
    public static class SensorsInfoManager
    {
        public static ISensorsHelp SensorsHelp { get; set; }

        /// <summary>
        /// Builds the property set for a courseware analytics event. Size and ids are passed
        /// through as the strings given.
        /// </summary>
        public static Dictionary<string, object> GetCoursewareInfo(string id, string name, bool ifGroup, string size, int version, string parentId, string parentName, string library, string operation)
        {
            return new Dictionary<string, object>
            {
                { "courseware_id", id }, { "courseware_name", name }, { "is_folder", ifGroup }, { "size", size }, { "version", version },
                { "folder_id", parentId }, { "folder_name", parentName }, { "library", library }, { "operation", operation },
            };
        }

        public static Dictionary<string, object> GetResidenceTime(string page, string pageName, string from, string module)
        {
            return new Dictionary<string, object>
            {
                { "page", page }, { "page_name", pageName }, { "from", from }, { "module", module }, { "time", DalviTraTools.TimeHelper.GetTimeStamp() },
            };
        }
    }
}
