/*
 * Stores courseware folders and files in one SQLite file per signed-in user, opening a new
 * connection for each statement. Every read and write goes through Query. Query picks the file
 * from the current user id and creates the tables the first time a file is used in the process. It
 * binds $p0, $p1 and so on by position, and maps rows through a reader callback. INSERT OR REPLACE
 * makes each save an insert or a full-row update, and deleting only sets state to 1. Lists come
 * newest first by update time.
 */
using DalviTra.Module.Core;
using DalviTraModel;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DalviTra
{
    /// <summary>
    /// 本地课件数据库：每个登录用户一个 SQLite 文件。state 0 为在课件库中，1 为已删除
    /// </summary>
    public class PresentationDbCommand
    {
        /// <summary>
        /// Setting DbFolder overrides the local application data default. Both the database files
        /// and the content folders live under it.
        /// </summary>
        public static string DbFolder = ConfigurationManager.AppSettings["DbFolder"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalviTra");

        private const string Schema =
            "CREATE TABLE IF NOT EXISTS presentation_group (id INTEGER PRIMARY KEY, parent_id INTEGER, group_name TEXT, update_time INTEGER, state INTEGER);" +
            "CREATE TABLE IF NOT EXISTS presentation (sid TEXT PRIMARY KEY, name TEXT, size INTEGER, version INTEGER, group_id INTEGER, unzip_path TEXT, resource TEXT, update_time INTEGER, state INTEGER);";

        private static readonly HashSet<string> created = new HashSet<string>();

        public PresentationDbCommand(UserCoursewareBaseVM owner)
        {
        }

        /// <summary>
        /// 课件解压目录：数据库目录下按用户、课件 sid 分开
        /// </summary>
        public static string ContentPath(string sid)
        {
            // For example, user u1 and sid abc give DbFolder/u1/abc. With no user id, the path is
            // DbFolder/abc.
            return Path.Combine(DbFolder, UserInfo.UserId ?? "", sid);
        }

        public PresentationGroupDbModel QueryPresentationGroupById(int id, int state)
        {
            return QueryGroups("id = $p0 AND state = $p1", id, state).FirstOrDefault();
        }

        public PresentationDbModel QueryPresentationById(string sid, int state)
        {
            return QueryFiles("sid = $p0 AND state = $p1", sid, state).FirstOrDefault();
        }

        public List<PresentationGroupDbModel> QueryPresentationGroupsByParentId(int parentId, int state)
        {
            return QueryGroups("parent_id = $p0 AND state = $p1", parentId, state);
        }

        public List<PresentationDbModel> QueryPresentationsByGroupId(int groupId, int state)
        {
            return QueryFiles("group_id = $p0 AND state = $p1", groupId, state);
        }

        /// <summary>
        /// 课件夹树：子课件夹填入 groupList，忽略的 id 及其下级不出现
        /// </summary>
        public List<ICoursewareFolder> QueryAllPresentationGroupsByParentId(int parentId, List<int> ignoreIds)
        {
            // Only state 0 folders are listed. An ignored folder is skipped together with all its
            // descendants, since the recursion never enters it.
            var list = new List<ICoursewareFolder>();
            foreach (var group in QueryPresentationGroupsByParentId(parentId, 0))
            {
                if (ignoreIds != null && ignoreIds.Contains(group.id))
                {
                    continue;
                }
                group.groupList = new ObservableCollection<ICoursewareFolder>(QueryAllPresentationGroupsByParentId(group.id, ignoreIds));
                list.Add(group);
            }
            return list;
        }

        public int NewGroupId()
        {
            // IFNULL covers an empty table, so the first id is 1. Deleted rows still count toward
            // MAX, so their ids are not handed out again.
            return Query("SELECT IFNULL(MAX(id), 0) + 1 FROM presentation_group", r => r.GetInt32(0)).First();
        }

        public void SavePresentationGroup(ICoursewareFolder group, int state = 0)
        {
            // Values bind in column order: id, parent_id, group_name, update_time, state. A
            // replace overwrites every column.
            Execute("INSERT OR REPLACE INTO presentation_group VALUES ($p0, $p1, $p2, $p3, $p4)",
                group.id, group.parent_id, group.group_name, group.update_time, state);
        }

        public void SavePresentation(ICoursewareFile file, int state = 0)
        {
            // Binds in table column order, sid through state. The whole row is overwritten on
            // replace.
            Execute("INSERT OR REPLACE INTO presentation VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8)",
                file.sid, file.name, file.size, file.version, file.group_id, file.unzip_path, file.resource, file.update_time, state);
        }

        private List<PresentationGroupDbModel> QueryGroups(string where, params object[] values)
        {
            // rowid DESC breaks ties between equal times, putting the most recently written row
            // first.
            return Query("SELECT id, parent_id, group_name, update_time FROM presentation_group WHERE " + where + " ORDER BY update_time DESC, rowid DESC", r => new PresentationGroupDbModel
            {
                id = r.GetInt32(0),
                parent_id = r.GetInt32(1),
                group_name = r.GetString(2),
                update_time = r.GetInt64(3),
            }, values);
        }

        private List<PresentationDbModel> QueryFiles(string where, params object[] values)
        {
            return Query("SELECT sid, name, size, version, group_id, unzip_path, resource, update_time FROM presentation WHERE " + where + " ORDER BY update_time DESC, rowid DESC", r => new PresentationDbModel
            {
                sid = r.GetString(0),
                name = r.GetString(1),
                size = r.GetInt64(2),
                version = r.GetInt32(3),
                group_id = r.GetInt32(4),
                unzip_path = r.GetString(5),
                resource = r.GetString(6),
                update_time = r.GetInt64(7),
            }, values);
        }

        private void Execute(string sql, params object[] values)
        {
            // A null reader skips row mapping, but ExecuteReader still runs the statement.
            Query<object>(sql, null, values);
        }

        private List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] values)
        {
            Directory.CreateDirectory(DbFolder);
            // The file name is the user id plus .db, so changing UserId switches databases.
            string file = Path.Combine(DbFolder, (UserInfo.UserId ?? "") + ".db");
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The lock guards the shared set. The schema runs once per file per process, and
                // CREATE TABLE IF NOT EXISTS leaves existing tables untouched.
                lock (created)
                {
                    // 每个数据库文件只建一次表
                    if (created.Add(file))
                    {
                        command.CommandText = Schema;
                        command.ExecuteNonQuery();
                    }
                }
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    // $p0 binds values[0], and so on. Nulls become DBNull so SQLite stores NULL.
                    command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                }
                var list = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    // Checking read first lets Execute skip reading rows.
                    while (read != null && reader.Read())
                    {
                        list.Add(read(reader));
                    }
                }
                return list;
            }
        }
    }
}
