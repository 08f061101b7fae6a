/*
 * Describes one slice of a file, at most 10 MiB, identified by its own SHA-256, and builds those
 * slices while the whole-file hash is computed alongside. Parts compare and hash by sha256 alone,
 * so identical content in different files counts as one part. GetData later rereads the slice from
 * disk through the parent's full path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Uploader
{
    [Serializable]
    public class FilePartEntity
    {
        /// <summary>
        /// 10 MiB = 10,485,760 bytes; this sets both the part count and the slice bounds.
        /// </summary>
        public const long PartSize = 10 * 1024 * 1024;
        public FileEntity parent;
        public long offset;
        public long size;
        public string sha256;
        
        [JsonIgnore]
        public long segmentId = 0;
        
        [JsonIgnore]
        public byte[] debugData = null;

        public override int GetHashCode()
        {
            return sha256.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is FilePartEntity && Equals((FilePartEntity)obj);
        }
        public bool Equals(FilePartEntity p)
        {
            return sha256 == p.sha256;
        }

        /// <summary>
        /// Rounds up: 25 MiB gives ceil(2.5) = 3, exactly 20 MiB gives 2, and 0 gives 0.
        /// </summary>
        public static int PartsCountByFileSize(long size)
        {
            return (int)Math.Ceiling(size / (double) PartSize);
        }

        /// <summary>
        /// Hashes from the stream's current position to its end, so the stream should be unread;
        /// the part spans the whole file.
        /// </summary>
        public static FilePartEntity CreateOnePart(FileEntity result, FileStream fileStream)
        {
            FilePartEntity part = new FilePartEntity();
            part.parent = result;
            part.offset = 0;
            part.size = result.size;
            part.sha256 = Utils.sha256(fileStream);
            return part;
        }

        /// <summary>
        /// Reads from the stream's current position rather than seeking to offset, so callers must
        /// call this in order from offset 0. For a 25 MiB file at offset 20 MiB, end = 25 MiB and
        /// count = 5 MiB, and this last call finalizes fileSHA256.
        /// </summary>
        public static FilePartEntity CreatePartEntity(FileEntity parent, long offset, FileStream fileStream, SHA256Managed fileSHA256)
        {
            long end = Math.Min(offset + FilePartEntity.PartSize, parent.size);

            long count = end - offset;
            bool isLastBlock = end >= parent.size;

            byte[] buffer = Utils.ReadBytes(fileStream, count);
            if (isLastBlock)
                fileSHA256.TransformFinalBlock(buffer, 0, (int)count);
            else 
                fileSHA256.TransformBlock(buffer, 0, (int)count, null, 0);

            var result = new FilePartEntity();
            result.parent = parent;
            result.offset = offset;
            result.size = count;
            result.sha256 = Utils.sha256(buffer);

            return result;
        }

        public bool HasSegmentId()
        {
            return segmentId != 0;
        }

        /// <summary>
        /// Checks the mock flag, then debugData, then size 0, before opening the file. Returns null
        /// after logging if the file cannot be read.
        /// </summary>
        public byte[] GetData()
        {
            if (MockFileRead)
                return new byte[8];

            if (debugData != null)
                return debugData;
            if (size == 0)
                return new byte[0];

            try
            {
                using (FileStream stream = File.OpenRead(parent.fullPath))
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                    return Utils.ReadBytes(stream, size);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("GetData [" + parent.fullPath + "] error = " + e.Message);
                return null;
            }
        }

        public override string ToString()
        {
            return $"[FilePartEntity] offset = {offset}. size = {size}. sha = {sha256}. segmentId = {segmentId}";
        }

        public static bool MockFileRead = false;
    }
}
