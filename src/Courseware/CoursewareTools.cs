/*
 * Brings courseware in and out of local storage and launches the editor. Imports unpack a package
 * or copy a document into the new file's unzip_path on a background task, record the size, add the
 * file through the sync manager, and optionally upload it; the result is reported on the UI
 * thread. Export zips unzip_path to a chosen path. The editor is started with the courseware
 * directory and open mode. Cloud templates are downloaded whenever the local version marker is
 * missing or older.
 */
using DalviTra;
using DalviTra.Core;
using DalviTra.Model.Courseware;
using DalviTraTools;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;

namespace DalviTraTools.Courseware
{
    /// <summary>
    /// 从课件包或文档（PPT、PDF）导入课件
    /// </summary>
    public class InputCoursewareManager
    {
        private readonly UserCoursewareBaseVM owner;

        public InputCoursewareManager(UserCoursewareBaseVM owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// 立即返回新课件；随后解压课件包到 unzip_path，存入本地与云端（upload 时连同课件包），再回调 done
        /// </summary>
        public ICoursewareFile AddPresentationFromOutside(string path, ICoursewareFolder folder, string name, Action<bool, string, ICoursewareFile> done, bool upload)
        {
            // The new file is returned at once while unpacking and storing continue in the
            // background; done later reports the outcome for this same object.
            var file = owner.CreateDefaultFile(folder.id, name);
            Store(file, path, () => ZipFile.ExtractToDirectory(path, file.unzip_path), done, upload);
            return file;
        }

        /// <summary>
        /// 以文档命名、以文档为内容的课件：先交给 inserted，再存入本地与云端，回调 done
        /// </summary>
        public void AddPresentationFromPPT(string pptPath, ICoursewareFolder folder, Action<bool, string, ICoursewareFile> done, Action<ICoursewareFile> inserted, bool upload)
        {
            // The courseware takes the document's name without extension, and inserted sees it
            // before any copying starts.
            var file = owner.CreateDefaultFile(folder.id, Path.GetFileNameWithoutExtension(pptPath));
            inserted?.Invoke(file);
            Store(file, pptPath, () =>
            {
                Directory.CreateDirectory(file.unzip_path);
                // The document is placed inside the new directory under its own file name, so
                // unzip_path holds exactly one file.
                File.Copy(pptPath, Path.Combine(file.unzip_path, Path.GetFileName(pptPath)));
            }, done, upload);
        }

        private void Store(ICoursewareFile file, string source, Action unpack, Action<bool, string, ICoursewareFile> done, bool upload)
        {
            Task.Run(() =>
            {
                string error = null;
                try
                {
                    unpack();
                    // Size is the length of the source package or document, not of the unpacked
                    // directory.
                    file.size = new FileInfo(source).Length;
                    // The callback's result is read right after SyncAdd returns, so the upload is
                    // skipped only when a failure has been reported by then.
                    new CoursewareSyncManager(owner).SyncAdd(file, (success, msg) => error = success ? null : msg);
                    if (error == null && upload)
                    {
                        error = new CoursewareSyncHelper(owner).Upload(file);
                    }
                }
                catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
                {
                    error = e.Message;
                }
                // Runs on the UI thread whether the task succeeded or failed, so done always
                // receives the file and an error of null on success.
                DispatcherHelper.BeginInvoke(() =>
                {
                    if (error != null)
                    {
                        TipManager.Tips(error);
                    }
                    done?.Invoke(error == null, error, file);
                });
            });
        }
    }

    public static class PresentationSaveManager
    {
        /// <summary>
        /// 选择保存位置（默认课件名），返回该路径，取消时为空；写出课件包后回调 done
        /// </summary>
        public static string ExportPresentation(ICoursewareFile file, Action<bool, string> done)
        {
            var dialog = new SaveFileDialog { FileName = file.name, DefaultExt = ".zip", Filter = "*.zip|*.zip" };
            // Cancelling returns an empty string and done is never called.
            if (dialog.ShowDialog() != true)
            {
                return "";
            }
            // The zip is written on a background task, so done runs on that thread, not the UI
            // thread.
            Task.Run(() => ExportPresentation(file, dialog.FileName, done));
            return dialog.FileName;
        }

        public static void ExportPresentation(ICoursewareFile file, string path, Action<bool, string> done)
        {
            try
            {
                // CreateFromDirectory fails if the target exists, so any earlier file at the path
                // is removed first; deleting a missing file does not throw.
                File.Delete(path);
                ZipFile.CreateFromDirectory(file.unzip_path, path);
                done?.Invoke(true, path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                done?.Invoke(false, e.Message);
            }
        }
    }

    public static class PresentationStartManager
    {
        /// <summary>
        /// The editor executable is read from app settings, and the value is null if the key is
        /// absent.
        /// </summary>
        public static string EditorPath = ConfigurationManager.AppSettings["EditorPath"];

        /// <summary>
        /// 启动编辑程序打开课件目录：参数为目录与打开方式（Edit 编辑，Use 播放）
        /// </summary>
        public static void StartQjExe(ICoursewareFile file, CousewareOpenType openType, Action started)
        {
            // Arguments are the quoted courseware directory followed by the enum name of the open
            // type. Without the shell, EditorPath must name an executable.
            Process.Start(new ProcessStartInfo(EditorPath, "\"" + file.unzip_path + "\" " + openType) { UseShellExecute = false });
            // Called as soon as the process has been started, not when the editor exits.
            started?.Invoke();
        }
    }

    /// <summary>
    /// 编辑程序的模板：云端每个模板有版本，本地缺少或较旧时下载到模板目录
    /// </summary>
    public static class CoursewareTemplateManager
    {
        /// <summary>
        /// Falls back to a templates folder under the user's local application data when no setting
        /// is given.
        /// </summary>
        public static string TemplateFolder = ConfigurationManager.AppSettings["TemplateFolder"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalviTra", "templates");

        public static void UpdateTemplate(ICoursewareFile file, Action<bool> done)
        {
            Task.Run(() =>
            {
                bool success = true;
                try
                {
                    foreach (var template in CloudClient.Query("templates", "_sort=id", false))
                    {
                        string folder = Path.Combine(TemplateFolder, (string)template["id"]);
                        // The version marker sits beside the template folder as "<id>.version",
                        // outside the downloaded content.
                        string versionFile = folder + ".version";
                        int version = (int)template["version"];
                        // A missing marker or an older number triggers a download: local 2 against
                        // cloud 3 downloads and writes 3, while equal versions are skipped.
                        if (!File.Exists(versionFile) || int.Parse(File.ReadAllText(versionFile)) < version)
                        {
                            CloudClient.DownloadPackage("templates", (string)template["id"], folder);
                            // Written only after the download returns, so a failed download leaves
                            // the old marker and is retried next run.
                            File.WriteAllText(versionFile, version.ToString());
                        }
                    }
                }
                catch (WebException)
                {
                    // Any WebException stops the loop, so templates after the failing one are not
                    // checked this time.
                    success = false;
                }
                DispatcherHelper.BeginInvoke(() => done?.Invoke(success));
            });
        }
    }
}
