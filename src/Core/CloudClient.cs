/*
 * Talks to the courseware cloud through JSON REST calls made with WebClient. Every public method
 * goes through Request, which sends a GET when there is no body and otherwise the given verb with
 * a JSON body, then parses the reply as a JSON token. Added records are stamped with the signed-in
 * user id. Packages travel as base64 zip bytes inside JSON records. HTTP errors surface as
 * WebException, and only Find turns a 404 into null.
 */
using DalviTra.Module.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace DalviTra.Core
{
    /// <summary>
    /// 课件云的 REST 客户端，地址来自设置 CloudUrl。记录带上登录用户 user
    /// </summary>
    public static class CloudClient
    {
        public static string BaseUrl = ConfigurationManager.AppSettings["CloudUrl"];

        /// <summary>
        /// 当前用户的记录：/groups?parent_id=1 之类；ofUser 为 false 时是所有人共用的记录
        /// </summary>
        public static JArray Query(string collection, string filter, bool ofUser = true)
        {
            // Example: collection "groups" with filter "parent_id=1" becomes groups?user=<escaped
            // id>&parent_id=1. The filter itself is appended as given, without escaping.
            return (JArray)Request("GET", collection + "?" + (ofUser ? "user=" + Uri.EscapeDataString(UserInfo.UserId ?? "") + "&" : "") + filter, null);
        }

        /// <summary>
        /// 一条记录，不存在时为 null
        /// </summary>
        public static JObject Find(string collection, string id)
        {
            try
            {
                return (JObject)Request("GET", collection + "/" + Uri.EscapeDataString(id), null);
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public static void Add(string collection, JObject record)
        {
            record["user"] = UserInfo.UserId;
            Request("POST", collection, record);
        }

        public static void Change(string collection, string id, JObject fields)
        {
            Request("PATCH", collection + "/" + Uri.EscapeDataString(id), fields);
        }

        /// <summary>
        /// 把目录打包上传为课件包 resource
        /// </summary>
        public static long UploadPackage(string resource, string folder)
        {
            // Creating the folder first means a missing folder still zips, as an empty package,
            // instead of throwing.
            Directory.CreateDirectory(folder);
            string zip = Path.GetTempFileName();
            // GetTempFileName creates an empty file. It is deleted because CreateFromDirectory
            // fails when the target file already exists.
            File.Delete(zip);
            ZipFile.CreateFromDirectory(folder, zip);
            byte[] data = File.ReadAllBytes(zip);
            File.Delete(zip);
            Request("POST", "packages", new JObject { ["id"] = resource, ["data"] = Convert.ToBase64String(data) });
            // Returns the raw zip size in bytes, not the base64 length.
            return data.Length;
        }

        /// <summary>
        /// 下载课件包并解压到目录（替换原有内容）
        /// </summary>
        public static void DownloadPackage(string collection, string resource, string folder)
        {
            // A missing package record is raised as a WebException, so callers handle a single
            // exception type.
            var package = Find(collection, resource) ?? throw new WebException(resource);
            string zip = Path.GetTempFileName();
            File.WriteAllBytes(zip, Convert.FromBase64String((string)package["data"]));
            if (Directory.Exists(folder))
            {
                // The old folder is removed so extraction replaces content rather than merging
                // with it. ExtractToDirectory would also fail on files that already exist.
                Directory.Delete(folder, true);
            }
            ZipFile.ExtractToDirectory(zip, folder);
            File.Delete(zip);
        }

        private static JToken Request(string method, string path, JObject body)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = BaseUrl.TrimEnd('/') + "/" + path;
                if (body == null)
                {
                    return JToken.Parse(client.DownloadString(url));
                }
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JToken.Parse(client.UploadString(url, method, body.ToString(Formatting.None)));
            }
        }
    }
}
