/*
 * Keeps the courseware library in step between the cloud and the per-user local database. Each
 * change is written to the cloud first and saved locally only on success, while Pull copies one
 * folder's cloud records into the database. CoursewareSyncHelper builds the user operations on
 * top: uploading a new version, moving, deleting, copying and downloading. Network work runs on
 * background tasks, and UI updates are posted back through DispatcherHelper. A static, locked set
 * of cancelled sids lets CancelUpdate silence a running download. Save calls its callback before
 * returning, and the helper relies on that to collect results in plain lists.
 */
using DalviTra.Core;
using DalviTraModel;
using DalviTraTools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DalviTra.Core
{
    /// <summary>
    /// 课件库的每个改动先写到云端，成功后写本地数据库
    /// </summary>
    public class CoursewareSyncManager
    {
        /// <summary>
        /// Local database access. Its constructor takes no state from the owner.
        /// </summary>
        private readonly PresentationDbCommand dbCommand;

        public CoursewareSyncManager(UserCoursewareBaseVM owner)
        {
            dbCommand = new PresentationDbCommand(owner);
        }

        public void SyncAdd(ICousewareItem item, Action<bool, string> done)
        {
            Save(item, 0, true, done);
        }

        public void SyncNameChange(ICousewareItem item, Action<bool> done)
        {
            // The timestamp is set before saving, so the cloud record and the local row both carry
            // the rename time.
            item.update_time = TimeHelper.GetTimeStamp();
            Save(item, 0, false, (success, msg) =>
            {
                if (!success)
                {
                    // Failures are shown as a tip here, so callers receive only the success flag.
                    TipManager.Tips(msg);
                }
                done?.Invoke(success);
            });
        }

        /// <summary>
        /// 云端记录：新建时整条添加，否则改写字段；state 1 为删除
        /// </summary>
        public void Save(ICousewareItem item, int state, bool isAdd, Action<bool, string> done)
        {
            JObject record;
            string collection, id;
            // Folders go to the groups collection, keyed by user id plus group id. Files go to
            // presentations, keyed by sid.
            if (item is ICoursewareFolder folder)
            {
                collection = "groups";
                // Group ids come from the local database, so the user id prefix keeps cloud ids
                // apart. For example, user u1 and group 5 give u1-5.
                id = GroupRecordId(folder.id);
                record = new JObject { ["group_id"] = folder.id, ["parent_id"] = folder.parent_id, ["group_name"] = folder.group_name };
            }
            else
            {
                var file = (ICoursewareFile)item;
                collection = "presentations";
                id = file.sid;
                record = new JObject { ["group_id"] = file.group_id, ["name"] = file.name, ["size"] = file.size, ["version"] = file.version, ["resource"] = file.resource };
            }
            record["update_time"] = item.update_time;
            record["state"] = state;
            try
            {
                // On add, the id is written into the body. On change, it appears only in the URL.
                if (isAdd)
                {
                    record["id"] = id;
                    CloudClient.Add(collection, record);
                }
                else
                {
                    CloudClient.Change(collection, id, record);
                }
            }
            catch (System.Net.WebException e)
            {
                // A cloud failure returns before the local write, so a rejected change is not
                // saved to the local database.
                done?.Invoke(false, e.Message);
                return;
            }
            // The same state is stored locally, so a delete (state 1) marks the row rather than
            // removing it.
            if (item is ICoursewareFolder group)
            {
                dbCommand.SavePresentationGroup(group, state);
            }
            else
            {
                dbCommand.SavePresentation((ICoursewareFile)item, state);
            }
            done?.Invoke(true, "");
        }

        /// <summary>
        /// 从云端拉取课件夹中的课件夹与课件到本地；本地已有的课件保留本地版本、资源与目录。云端不可用时只用本地
        /// </summary>
        public void Pull(int folderId)
        {
            // Any WebException, including one thrown partway through a loop, ends the pull
            // silently. Rows saved before it stay saved.
            try
            {
                // Folders are saved with the cloud state, so folders deleted in the cloud become
                // state 1 locally.
                foreach (var group in CloudClient.Query("groups", "parent_id=" + folderId))
                {
                    dbCommand.SavePresentationGroup(new PresentationGroupDbModel
                    {
                        id = (int)group["group_id"],
                        parent_id = (int)group["parent_id"],
                        group_name = (string)group["group_name"],
                        update_time = (long)group["update_time"],
                    }, (int)group["state"]);
                }
                foreach (var record in CloudClient.Query("presentations", "group_id=" + folderId))
                {
                    string sid = (string)record["id"];
                    // An existing row in either state is reused, so its local version, resource
                    // and unzip path survive. A new row gets version -1, so UpdateCourseware
                    // treats any cloud version of 0 or more as newer.
                    var file = dbCommand.QueryPresentationById(sid, 0) ?? dbCommand.QueryPresentationById(sid, 1) ?? new PresentationDbModel
                    {
                        sid = sid,
                        version = -1,
                        resource = "",
                        unzip_path = PresentationDbCommand.ContentPath(sid),
                    };
                    // Only name, folder, size and time come from the cloud. Version and resource
                    // stay local so UpdateCourseware can detect a newer cloud version.
                    file.name = (string)record["name"];
                    file.group_id = (int)record["group_id"];
                    file.size = (long)record["size"];
                    file.update_time = (long)record["update_time"];
                    dbCommand.SavePresentation(file, (int)record["state"]);
                }
            }
            catch (System.Net.WebException)
            {
            }
        }

        private static string GroupRecordId(int groupId)
        {
            return DalviTra.Module.Core.UserInfo.UserId + "-" + groupId;
        }
    }
}

namespace DalviTra
{
    public class CoursewareSyncHelper
    {
        /// <summary>
        /// Sids whose download callbacks are suppressed. The set is shared by all helpers and
        /// locked on every access.
        /// </summary>
        private static readonly HashSet<string> cancelled = new HashSet<string>();
        private readonly UserCoursewareBaseVM owner;
        private readonly CoursewareSyncManager syncManager;

        public CoursewareSyncHelper(UserCoursewareBaseVM owner)
        {
            this.owner = owner;
            syncManager = new CoursewareSyncManager(owner);
        }

        public void NameChange(ICousewareItem item)
        {
            syncManager.SyncNameChange(item, null);
        }

        /// <summary>
        /// 上传课件包：版本加一，同步图标在上传期间转动，完成后刷新该行
        /// </summary>
        public void Sync(ICoursewareFile file)
        {
            // Set on the calling thread before the task starts, and cleared on the UI thread once
            // it finishes.
            file.PlaySyncIcon = true;
            Task.Run(() =>
            {
                string msg = Upload(file);
                // Upload runs off the UI thread. The icon, tip and row refresh are posted back to
                // it.
                DispatcherHelper.BeginInvoke(() =>
                {
                    file.PlaySyncIcon = false;
                    if (msg != null)
                    {
                        TipManager.Tips(msg);
                    }
                    (owner as UserCoursewareVM)?.itemsManager.RefreshWithUpdate(file);
                });
            });
        }

        /// <summary>
        /// 上传本地内容为新版本，返回错误信息，成功为 null
        /// </summary>
        public string Upload(ICoursewareFile file)
        {
            // The resource id names the next version. For example, sid abc at version 2 uploads
            // abc-3.
            string resource = file.sid + "-" + (file.version + 1);
            long size;
            try
            {
                size = CloudClient.UploadPackage(resource, file.unzip_path);
            }
            catch (System.Net.WebException e)
            {
                return e.Message;
            }
            // The old values are kept so a failed cloud save can roll back the in-memory item.
            var old = new { file.version, file.resource, file.size };
            file.version++;
            file.resource = resource;
            file.size = size;
            file.update_time = TimeHelper.GetTimeStamp();
            string error = null;
            // Save invokes the callback before it returns, so error is already set when the next
            // line reads it.
            syncManager.Save(file, 0, false, (success, msg) => error = success ? null : msg);
            if (error != null)
            {
                file.version = old.version;
                file.resource = old.resource;
                file.size = old.size;
            }
            return error;
        }

        /// <summary>
        /// 选目标课件夹（不能是被移动的课件夹及其下级），移到那里；done 得到真正移动了的项
        /// </summary>
        public void MulitMove(List<ICousewareItem> list, Action<bool, List<ICousewareItem>> done)
        {
            // A null or empty list reports false with a null list. A move where nothing changes
            // reports false with an empty list.
            if (list == null || list.Count == 0)
            {
                done?.Invoke(false, null);
                return;
            }
            // The ids of the selected folders are passed to the target dialog as ignore ids.
            var ignoreIds = list.OfType<ICoursewareFolder>().Select(folder => folder.id).ToList();
            // The chosen target arrives in this callback, which then moves each item.
            MessengerHelper.Send(HomeEvents.CopyOrMove_Show, DialogActionType.Move, ignoreIds, target =>
            {
                int targetId = ((ICoursewareFolder)target).id;
                var moved = new List<ICousewareItem>();
                foreach (var item in list)
                {
                    var folder = item as ICoursewareFolder;
                    var file = item as ICoursewareFile;
                    // A folder's parent is parent_id and a file's is group_id. Items already in
                    // the target are skipped and not reported.
                    int oldId = folder?.parent_id ?? file.group_id;
                    if (oldId == targetId)
                    {
                        continue;
                    }
                    // The parent is changed before Save because Save reads it from the item. On
                    // failure it is set back, so the item matches the database again.
                    SetParent(item, targetId);
                    syncManager.Save(item, 0, false, (success, msg) =>
                    {
                        if (success)
                        {
                            moved.Add(item);
                        }
                        else
                        {
                            SetParent(item, oldId);
                            TipManager.Tips(msg);
                        }
                    });
                }
                // moved holds only successes, so a partial failure still reports true along with
                // the items that moved.
                done?.Invoke(moved.Count > 0, moved);
            });
        }

        public void MulitDelete(UserCoursewareBaseVM vm, List<ICousewareItem> list, Action<bool, List<ICousewareItem>> done)
        {
            var deleted = new List<ICousewareItem>();
            // A null list iterates the empty result list, so done receives false and an empty
            // list.
            foreach (var item in list ?? deleted)
            {
                // Deleting is a save with state 1: the cloud record and the local row are marked,
                // not removed.
                syncManager.Save(item, 1, false, (success, msg) =>
                {
                    if (success)
                    {
                        deleted.Add(item);
                    }
                    else
                    {
                        TipManager.Tips(msg);
                    }
                });
            }
            done?.Invoke(deleted.Count > 0, deleted);
        }

        /// <summary>
        /// 复制课件到课件夹（null 为其原课件夹），共用同一资源；-1 号课件夹是校本课件库
        /// </summary>
        public void Copy(ICoursewareFile file, ICoursewareFolder folder, Action<bool, ICoursewareFile, string> done)
        {
            // The copy gets a new sid and content path. After SetData, resource is set from the
            // source, so both entries refer to the same cloud package.
            var copy = owner.CreateDefaultFile(folder?.id ?? file.group_id);
            copy.SetData(file);
            copy.resource = file.resource;
            // Folder -1 is the school library. It is written only to its own cloud collection,
            // with no local row and no content copy.
            if (copy.group_id == -1)
            {
                try
                {
                    CloudClient.Add("school", new JObject { ["id"] = copy.sid, ["name"] = copy.name, ["size"] = copy.size, ["version"] = copy.version, ["resource"] = copy.resource, ["update_time"] = copy.update_time });
                    done?.Invoke(true, copy, "");
                }
                catch (System.Net.WebException e)
                {
                    done?.Invoke(false, copy, e.Message);
                }
                return;
            }
            // Other copies are added as new records. Local content is copied only after the cloud
            // add succeeds.
            syncManager.SyncAdd(copy, (success, msg) =>
            {
                if (success && Directory.Exists(file.unzip_path))
                {
                    foreach (var path in Directory.GetFiles(file.unzip_path, "*", SearchOption.AllDirectories))
                    {
                        // Relative paths are kept. For example, a source root R with file
                        // R/img/1.png maps to the copy's unzip path plus /img/1.png.
                        string target = copy.unzip_path + path.Substring(file.unzip_path.Length);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(path, target);
                    }
                }
                done?.Invoke(success, copy, msg);
            });
        }

        /// <summary>
        /// 云端版本较新或本地内容不存在时下载并解压到 unzip_path；progress 为 0 到 1。取消后不再回调
        /// </summary>
        public void UpdateCourseware(ICoursewareFile file, Action<bool> done, Action<double> progress)
        {
            // Clearing the sid first lets a new update report results even if an earlier one was
            // cancelled.
            lock (cancelled)
            {
                cancelled.Remove(file.sid);
            }
            Task.Run(() =>
            {
                bool success = true;
                try
                {
                    var record = CloudClient.Find("presentations", file.sid);
                    // Progress is 0.2 once the cloud record is known and 1 at the end, with no
                    // steps in between.
                    Report(file, () => progress?.Invoke(0.2));
                    // Without a cloud record the local version and resource are used, so only
                    // missing content triggers a download.
                    int version = record == null ? file.version : (int)record["version"];
                    string resource = record == null ? file.resource : (string)record["resource"];
                    // Downloads when the cloud version is newer or nothing is unpacked, but only
                    // if there is a resource to fetch. For example, local 2 with cloud 3
                    // downloads; local 3 with cloud 3 and content present does not.
                    if ((version > file.version || !Directory.Exists(file.unzip_path)) && !string.IsNullOrEmpty(resource))
                    {
                        CloudClient.DownloadPackage("packages", resource, file.unzip_path);
                        file.version = version;
                        file.resource = resource;
                        // The new version is stored only after unpacking, so a failed download
                        // leaves the stored version unchanged.
                        new PresentationDbCommand(owner).SavePresentation(file);
                    }
                    // Makes sure the folder exists even when nothing was downloaded.
                    Directory.CreateDirectory(file.unzip_path);
                }
                catch (System.Net.WebException e)
                {
                    success = false;
                    Report(file, () => TipManager.Tips(e.Message));
                }
                // The final report also runs after a failure, so done receives false after the tip
                // is shown.
                Report(file, () =>
                {
                    progress?.Invoke(1);
                    done?.Invoke(success);
                });
            });
        }

        public void CancelUpdate(ICoursewareFile file)
        {
            lock (cancelled)
            {
                cancelled.Add(file.sid);
            }
        }

        /// <summary>
        /// Drops the action if the sid has been cancelled; otherwise posts it to the UI thread.
        /// </summary>
        private static void Report(ICoursewareFile file, Action action)
        {
            lock (cancelled)
            {
                if (cancelled.Contains(file.sid))
                {
                    return;
                }
            }
            DispatcherHelper.BeginInvoke(action);
        }

        private static void SetParent(ICousewareItem item, int parentId)
        {
            if (item is ICoursewareFolder folder)
            {
                folder.parent_id = parentId;
            }
            else
            {
                ((ICoursewareFile)item).group_id = parentId;
            }
        }
    }
}
