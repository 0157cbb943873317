/*
 * Small static helpers used across the client: a UTC millisecond clock, running work on the UI
 * thread, delayed actions that can be canceled by key, a check of names against forbidden
 * characters, a search of the WPF visual tree, and helpers for file dialogs, file types and temp
 * paths. TimerHelper relies on DispatcherHelper. A delay finishes on a thread-pool continuation
 * and then posts its action through the context that Initialize captured. Initialize must
 * therefore run on the UI thread before any delayed action touches UI. Without a captured context,
 * actions run inline on whatever thread calls them. FileManager's filter table and GetFileType
 * share the LocalFileType enum.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DalviTraTools
{
    public static class TimeHelper
    {
        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public static long GetTimeStamp()
        {
            // Counts milliseconds since the Unix epoch in UTC, so the value does not shift with
            // the machine's time zone; one second after the epoch gives 1000.
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    /// <summary>
    /// UI 线程：启动时记下 UI 线程的 SynchronizationContext；没有时（如测试中）就地执行
    /// </summary>
    public static class DispatcherHelper
    {
        public static SynchronizationContext UIContext { get; private set; }

        public static void Initialize()
        {
            // Captures the context of the calling thread; called from a thread-pool thread this is
            // null, and BeginInvoke then falls back to running actions inline.
            UIContext = SynchronizationContext.Current;
        }

        public static void BeginInvoke(Action action)
        {
            if (UIContext == null)
            {
                // With no captured context the action runs synchronously on the caller's thread
                // and has finished before BeginInvoke returns, unlike the posted branch.
                action();
            }
            else
            {
                // Post returns at once and the action runs later on the captured context's thread,
                // so callers cannot rely on its effects right after BeginInvoke.
                UIContext.Post(state => action(), null);
            }
        }
    }

    public static class TimerHelper
    {
        /// <summary>
        /// Holds the token source of the latest pending delay for each key; every access locks the
        /// dictionary because delays are started and canceled from different threads.
        /// </summary>
        private static readonly Dictionary<string, CancellationTokenSource> delays = new Dictionary<string, CancellationTokenSource>();

        /// <summary>
        /// 延时在 UI 线程执行；带 key 的延时可以取消，同 key 的新延时替换旧的
        /// </summary>
        public static void Deley(int milliseconds, Action action, string key = null)
        {
            var source = new CancellationTokenSource();
            if (key != null)
            {
                // Canceling first stops an earlier delay with the same key: Deley(500, A, "k")
                // followed by Deley(500, B, "k") runs only B.
                CancelDelay(key);
                lock (delays)
                {
                    delays[key] = source;
                }
            }
            // A delay without a key never enters the dictionary, so nothing can cancel it.
            Task.Delay(milliseconds, source.Token).ContinueWith(task =>
            {
                // A canceled Task.Delay still runs this continuation with a Canceled task, so this
                // check is what keeps the action from running.
                if (!task.IsCanceled)
                {
                    DispatcherHelper.BeginInvoke(action);
                }
            });
        }

        public static void CancelDelay(string key)
        {
            lock (delays)
            {
                // An unknown key does nothing, and removing the entry after Cancel makes a second
                // call with the same key a no-op.
                if (delays.TryGetValue(key, out var source))
                {
                    source.Cancel();
                    delays.Remove(key);
                }
            }
        }
    }

    public static class CommonUtils
    {
        /// <summary>
        /// These are the nine characters Windows does not allow in file names.
        /// </summary>
        private const string SpecialCharacters = "\\/:*?\"<>|";

        /// <summary>
        /// 名称中是否有不允许的字符
        /// </summary>
        public static bool LimitSpecialCharacter(string text)
        {
            // Returns true when the name contains a forbidden character, so true means the name is
            // rejected; "a/b" gives true and null gives false.
            return text != null && text.IndexOfAny(SpecialCharacters.ToCharArray()) >= 0;
        }

        /// <summary>
        /// 同上，有时把不允许的字符列表交给 characters
        /// </summary>
        public static bool LimitSpecialCharacter(string text, Action<string> characters)
        {
            bool limited = LimitSpecialCharacter(text);
            if (limited)
            {
                // The callback gets the forbidden set joined with spaces, for example the text \ /
                // : * ? " < > |, and is invoked only when the name is rejected.
                characters?.Invoke(string.Join(" ", SpecialCharacters.ToCharArray()));
            }
            return limited;
        }
    }

    public static class UIFindHelper
    {
        /// <summary>
        /// 深度优先找第一个 T 类型的子元素
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // The null check in the loop condition makes a null parent return null without calling
            // VisualTreeHelper.
            for (int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its subtree is searched, so a T nested under the
                // first child is returned ahead of a direct T at the second child.
                var found = child as T ?? FindChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public static class FileManager
    {
        public enum LocalFileType
        {
            Unknown,
            DalviTra,
            PPT,
            /// <summary>
            /// PPTFile shares PPT's value, so it selects the same filter, and GetFileType reports
            /// it as PPT.
            /// </summary>
            PPTFile = PPT,
            PDFFile,
            ImportPresentation,
        }

        /// <summary>
        /// Each filter uses the OpenFileDialog "description|pattern" format, with the patterns
        /// shown as the description. Unknown has no entry, so ImportFileByType with Unknown throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<LocalFileType, string> Filters = new Dictionary<LocalFileType, string>
        {
            { LocalFileType.DalviTra, "*.zip|*.zip" },
            { LocalFileType.PPT, "*.ppt;*.pptx|*.ppt;*.pptx" },
            { LocalFileType.PDFFile, "*.pdf|*.pdf" },
            { LocalFileType.ImportPresentation, "*.zip;*.ppt;*.pptx|*.zip;*.ppt;*.pptx" },
        };

        /// <summary>
        /// 课件包是 .zip
        /// </summary>
        public static LocalFileType GetFileType(string path)
        {
            // A null path becomes an empty string, and the extension is lowercased, so "A.PPTX"
            // maps to PPT and a name without an extension maps to Unknown.
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".zip":
                    return LocalFileType.DalviTra;
                case ".ppt":
                case ".pptx":
                    return LocalFileType.PPT;
                case ".pdf":
                    return LocalFileType.PDFFile;
                default:
                    return LocalFileType.Unknown;
            }
        }

        /// <summary>
        /// 打开文件对话框，返回所选文件，取消时为空
        /// </summary>
        public static string ImportFileByType(LocalFileType type, bool multiselect)
        {
            var dialog = new OpenFileDialog { Filter = Filters[type], Multiselect = multiselect };
            // ShowDialog returns bool?, and only true means the user confirmed; with Multiselect,
            // FileName holds just the first selected file.
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }

        public static void ImportFileByType(LocalFileType type, bool multiselect, Action<string> selected, Action cancel)
        {
            string path = ImportFileByType(type, multiselect);
            // Uses the empty string that the dialog overload returns on cancel to decide which
            // callback to run.
            if (string.IsNullOrEmpty(path))
            {
                cancel?.Invoke();
            }
            else
            {
                selected?.Invoke(path);
            }
        }

        /// <summary>
        /// 程序临时目录中的文件
        /// </summary>
        public static string GetTempPath(string fileName)
        {
            // Uses a DalviTra folder under the user's temp directory. CreateDirectory does nothing
            // when the folder exists, so the folder always exists afterwards, but the file itself
            // is not created.
            string folder = Path.Combine(Path.GetTempPath(), "DalviTra");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }
    }
}
