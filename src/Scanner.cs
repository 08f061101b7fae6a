/*
 * Builds FileEntity records for every file under a directory or in a given list, working on files
 * in parallel and keying each by its path relative to the base directory. Each file is opened once
 * and hashed in 10 MiB parts, with a running whole-file SHA-256 fed part by part. A file that
 * cannot be read is added to the shared error counter and still gets an entity, with size 0, null
 * parts and the exception message in sha256.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Uploader
{
    class Scanner
    {
        public static ConcurrentDictionary<string, FileEntity> FindAllFiles(string sourceDirectory, out int errors)
        {
            int errorCounter = 0;
            ConcurrentDictionary<string, FileEntity> filesDict = new ConcurrentDictionary<string, FileEntity>();

            IEnumerable<string> files = Directory.EnumerateFiles(sourceDirectory, "*.*", SearchOption.AllDirectories);
            Parallel.ForEach(files, (currentFile) =>
            {
                // Drops the base directory and one separator: base "/data" and file
                // "/data/a/b.txt" give key "a/b.txt".
                string key = currentFile.Substring(sourceDirectory.Length + 1); // remove trailing '/'
                filesDict[key] = CreateEntity(currentFile, key, ref errorCounter);
            });
            errors = errorCounter;
            return filesDict;
        }

        /// <summary>
        /// Scans parentDirectory/relDirectory, but keys stay relative to parentDirectory, so
        /// relDirectory "a" yields keys like "a/b.txt".
        /// </summary>
        public static ConcurrentDictionary<string, FileEntity> FindAllFiles(string parentDirectory, string relDirectory, out int errors)
        {
            int errorCounter = 0;
            ConcurrentDictionary<string, FileEntity> filesDict = new ConcurrentDictionary<string, FileEntity>();
            var directory = Path.Combine(parentDirectory, relDirectory);

            IEnumerable<string> files = Directory.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories);
            Parallel.ForEach(files, (currentFile) =>
            {
                string key = currentFile.Substring(parentDirectory.Length + 1); // remove trailing '/'
                filesDict[key] = CreateEntity(currentFile, key, ref errorCounter);
            });
            errors = errorCounter;
            return filesDict;
        }

        private static FileEntity CreateEntity(string fullPath, string shortPath, ref int errorCounter)
        {
            try
            {
                using (FileStream fileStream = File.OpenRead(fullPath))
                {
                    long fileSize = fileStream.Length;

                    if (fileSize == 0)
                        return FileEntity.EmptyEntity(fullPath, shortPath);

                    // Example: a 25 MiB file gives 3 parts at offsets 0, 10 MiB and 20 MiB, with
                    // sizes 10, 10 and 5 MiB.
                    int numberOfParts = FilePartEntity.PartsCountByFileSize(fileSize);

                    Console.WriteLine($"[{fullPath}] processing " + numberOfParts + " parts...");

                    FileEntity result = new FileEntity()
                    {
                        fullPath = fullPath,
                        path = shortPath,
                        size = fileSize,
                        parts = new FilePartEntity[numberOfParts],
                    };

                    // With several parts, the file hash comes from the incremental hasher, which
                    // CreatePartEntity finalizes on the last part. With one part, that part's hash
                    // is already the file hash.
                    if (numberOfParts > 1)
                    {
                        SHA256Managed fileSHA256 = new SHA256Managed();
                        long offset = 0;
                        for (int i = 0; i < numberOfParts; i++)
                        {
                            result.parts[i] = FilePartEntity.CreatePartEntity(result, offset, fileStream, fileSHA256);
                            // Offset only labels each part; reading continues from where the
                            // previous part stopped in the stream.
                            offset += FilePartEntity.PartSize;
                        }
                        result.sha256 = Utils.dataToString(fileSHA256.Hash);
                    }
                    else
                    {
                        result.parts[0] = FilePartEntity.CreateOnePart(result, fileStream);
                        result.sha256 = result.parts[0].sha256;
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                // Interlocked is used because the parallel scans share one counter.
                Interlocked.Add(ref errorCounter, 1);
                Console.WriteLine("[" + fullPath + "] error = " + e.Message);

                return new FileEntity()
                {
                    fullPath = fullPath,
                    path = shortPath,
                    size = 0,
                    sha256 = e.Message,
                    parts = null,
                };
            }
        }

        /// <summary>
        /// Adds one file under its relative key if it exists; a missing file changes neither the
        /// dictionary nor errors.
        /// </summary>
        public static void AppendFileIfExists(string parentFolder, string relativeFileName, IDictionary<string, FileEntity> dict, ref int errors)
        {
            var filePath = Path.Combine(parentFolder, relativeFileName);
            if (File.Exists(filePath))
                dict[relativeFileName] = CreateEntity(filePath, relativeFileName, ref errors);
        }

        /// <summary>
        /// Counts into a local, then adds it to errors once the parallel loop has finished. A
        /// missing directory returns without changing anything.
        /// </summary>
        public static void AppendFolderIfExists(string parentDirectory, string relDirectory, IDictionary<string, FileEntity> filesDict, ref int errors)
        {
            int errorCounter = 0;
            var directory = Path.Combine(parentDirectory, relDirectory);
            if (!Directory.Exists(directory))
                return;

            IEnumerable<string> files = Directory.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories);
            Parallel.ForEach(files, (currentFile) =>
            {
                string key = currentFile.Substring(parentDirectory.Length + 1); // remove trailing '/'
                filesDict[key] = CreateEntity(currentFile, key, ref errorCounter);
            });
            errors += errorCounter;
        }

        /// <summary>
        /// Each path in files must start with sourceDirectory followed by one separator for its key
        /// to come out relative.
        /// </summary>
        public static ConcurrentDictionary<string, FileEntity> FindAllFilesFromArray(string sourceDirectory, IEnumerable<string> files, out int errors)
        {
            int errorCounter = 0;
            ConcurrentDictionary<string, FileEntity> filesDict = new ConcurrentDictionary<string, FileEntity>();

            Parallel.ForEach(files, (currentFile) =>
            {
                string key = currentFile.Substring(sourceDirectory.Length + 1); // remove trailing '/'
                filesDict[key] = CreateEntity(currentFile, key, ref errorCounter);
            });

            errors = errorCounter;

            return filesDict;
        }
    }
}
