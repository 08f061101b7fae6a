/*
 * Models a scanned file: its relative path, size, whole-file SHA-256 and its parts. Report()
 * reduces it to the file hash plus each part's segment id. FileEntityConfirmReport compares those
 * ids only as assigned or unassigned.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Uploader
{
    [Serializable]
    public class FileEntityConfirmReport
    {
        public string sha256;
        public long[] segments;

        /// <summary>
        /// Returns true when the hashes match, the lengths match and each position is either
        /// positive in both or zero in both. So [5,0] and [9,0] count as the same state, while
        /// [5,0] and [5,7] do not, and a negative id matches nothing.
        /// </summary>
        public bool SameStateIgnoreShaValues(object obj)
        {
            if (!(obj is FileEntityConfirmReport other))
                return false;
            if (sha256 != other.sha256)
                return false;
            if (segments.Length != other.segments.Length)
                return false;
            for (int i = 0; i < segments.Length; i++)
            {
                if (!((segments[i] > 0 && other.segments[i] > 0) || (segments[i] == 0 && other.segments[i] == 0)))
                    return false;
            }

            return true;
        }

        public bool IsEmpty()
        {
            // True for the report of EmptyEntity, which has an empty hash and no segments.
            return sha256 == "" && segments.Length == 0;
        }
    }

    [Serializable]
    public class FileEntity
    {
        [JsonIgnore]
        public string fullPath;

        public string path;
        public long size;
        public string sha256;
        public FilePartEntity[] parts;

        public static FileEntity EmptyEntity(string fullPath, string shortPath)
        {
            FileEntity result = new FileEntity();
            result.fullPath = fullPath;
            result.path = shortPath;
            result.size = 0;
            result.sha256 = "";
            result.parts = new FilePartEntity[0];
            return result;
        }

        public FileEntityConfirmReport Report()
        {
            FileEntityConfirmReport report = new FileEntityConfirmReport();
            report.sha256 = sha256;
            // Order follows parts, so index i lines up with part i; unassigned ids show as 0.
            report.segments = parts.Select(x => x.segmentId).ToArray();
            return report;
        }

        public override string ToString()
        {
            string debugParts = "";

            foreach (var p in parts)
                debugParts += p.ToString() + ", ";

            return $"[FileEntity] fullpath = {fullPath}. path = {path}. sha = {sha256}. parts = [{debugParts}]";
        }
    }
}
