/*
 * Talks to a build report service rooted at artifactsUrl. It downloads the artifact path list,
 * derives the files-tree address and flattens that tree into file paths, and posts progress as
 * JSON to artifactsUrl + "/SetProgress". Every network call uses a fresh WebClient and logs
 * failures instead of throwing, returning null where a result is expected. lastProgress is the
 * only state kept between calls, and it throttles progress posts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Uploader
{
    public class UnityIntercom
    {
        [Serializable]
        public class Artifacts
        {
            public string[] paths = new string[] { };
        }
        
        [Serializable]
        public class Progress
        {
            public float progress = 0.0f;
            public string status = null;
            public bool success = false;
        }

        [Serializable]
        public class FileHierarchy
        {
            [JsonProperty]
            public FileHierarchyElement fileHierarchy;
        }
        
        [Serializable]
        public class FileHierarchyElement
        {
            [JsonProperty(Required = Required.Always)]
            public string path;
            [JsonProperty(Required = Required.Always)]
            public bool hasChildren;
            [JsonProperty]
            public FileHierarchyElement[] children;
        }
        
        DateTime lastProgress = DateTime.MinValue;
        string artifactsUrl;

        public UnityIntercom(string artifactsUrl)
        {
            this.artifactsUrl = artifactsUrl;
        }

        /// <summary>
        /// Keeps the address up to and including the segment after "/build-report/", then appends
        /// "files?depth=". For example, "a/build-report/42/x" gives
        /// "a/build-report/42/files?depth=999999999", and "a/build-report/42" gets the slash added
        /// first. Returns null for null input and an empty string when the tag is absent.
        /// </summary>
        public static string FilesUrlFromArtifacetsUrl(string artUrl, int depth = 999999999)
        {
            if (artUrl == null)
                return null;
            const string BuildReportTag = "/build-report/";
            int buildReportIndex = artUrl.IndexOf(BuildReportTag, StringComparison.Ordinal);
            if (buildReportIndex == -1)
                return "";
            int indexOfNextSl = artUrl.IndexOf("/", buildReportIndex + BuildReportTag.Length, StringComparison.Ordinal);
            string url = indexOfNextSl != -1 ? artUrl.Substring(0, indexOfNextSl + 1) : artUrl;
            if (url[url.Length - 1] != '/')
                url += '/';
            string filesUrl = $"{url}files?depth={depth}";
            return filesUrl;
        }

        public Artifacts RequestArtifacts()
        {
            using (WebClient client = new WebClient())
            {
                string resultJson = "-";
                try
                {
                    resultJson = client.DownloadString(artifactsUrl);
                    return Utils.FromJSON<Artifacts>(resultJson);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Cannot deserialize Artifacts from " + artifactsUrl + " json = " + resultJson + " error = " + e);
                    return null;
                }
            }
        }
        
        public List<string> ExtractListOfFiles()
        {
            using (WebClient client = new WebClient())
            {
                string resultJson = "-";
                string cloudProjectFilesUrl = "-";
                try
                {
                    // Any failure, including a null tree from unparsable JSON, lands in the catch
                    // and yields null.
                    cloudProjectFilesUrl = FilesUrlFromArtifacetsUrl(artifactsUrl);
                    resultJson = client.DownloadString(cloudProjectFilesUrl);
                    return Utils.FromBuildReportFiles(resultJson);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Cannot deserialize Files from " + cloudProjectFilesUrl + " json = " + resultJson + " error = " + e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Drops calls made one second or less after the last post. MinValue lets the first call
        /// through, and the time is recorded even when the post failed.
        /// </summary>
        public void ReportStatus(float progress01)
        {
            if (DateTime.Now - lastProgress <= TimeSpan.FromSeconds(1))
                return;
            using (WebClient client = new WebClient())
            {
                ReportProgress(client, new Progress() { progress = progress01 });
                lastProgress = DateTime.Now;
            }
        }

        /// <summary>
        /// Not throttled, and it leaves lastProgress alone. It always sends progress 1.0, and a
        /// success with no status sends the JSON text {"success":true} as the status.
        /// </summary>
        public void ReportStatus(bool success, string status = null)
        {
            if (success && status == null)
                status = "{\"success\":true}";
            using (WebClient client = new WebClient())
            {
                ReportProgress(client, new Progress() { progress = 1.0f, success = success, status = status});
            }
        }

        void ReportProgress(WebClient client, Progress progress)
        {
            try
            {
                // Adds the Origin header only once per client; UploadString then sends the
                // serialized Progress as a POST body.
                if (!client.Headers.AllKeys.Contains("Origin"))
                    client.Headers["Origin"] = "file://";
                client.UploadString(artifactsUrl + "/SetProgress", Utils.ToJSON(progress));
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot ReportProgress to " + artifactsUrl + " error = " + e);
            }
        }
    }
}
