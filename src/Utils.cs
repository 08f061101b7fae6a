/*
 * Shared helpers: deduplicating parts by hash, hex SHA-256, JSON conversion that logs and returns
 * default on failure, exact-length stream reads, formatting error replies, and flattening a build
 * report file tree into paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Uploader
{
    class Utils
    {
        /// <summary>
        /// Keeps the first part seen for each sha256, since FilePartEntity equality is by hash.
        /// Empty files add nothing because their parts array is empty.
        /// </summary>
        public static HashSet<FilePartEntity> UniqShaSegments(IDictionary<string, FileEntity> dicts)
        {
            var hashset = new HashSet<FilePartEntity>();
            foreach (var element in dicts.Values)
            {
                foreach (var part in element.parts)
                    hashset.Add(part);
            }

            return hashset;
        }

        public static void CopyStreamAToB(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) != 0)
                output.Write(buffer, 0, read);
        }


        /// <summary>
        /// Lowercase hex, two characters per byte: {0x0a, 0xff} gives "0aff", and a 32-byte SHA-256
        /// gives 64 characters.
        /// </summary>
        public static string dataToString(byte[] data)
        {
            string hex = string.Empty;
            
            foreach (var byteData in data)
            {
                hex += byteData.ToString("x2"); // hex format
            }
            
            return hex;
        }
        
        /// <summary>
        /// Hashes from the stream's current position to its end.
        /// </summary>
        public static string sha256(Stream inputStream)
        {
            SHA256Managed sha256 = new SHA256Managed();

            byte[] hashValue = sha256.ComputeHash(inputStream);
            
            return dataToString(hashValue);
        }
        
        public static string sha256(byte[] data)
        {
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(data);
            
            return dataToString(hashValue);
        }

        public static string sha256(byte[] data, int offset, int length)
        {
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(data, offset, length);
            
            return dataToString(hashValue);
        }

        public static string ToJSON<T>(T obj)
        {
            // Ignoring reference loops matters because each FilePartEntity points back to its
            // parent FileEntity, whose parts include it.
            return JsonConvert.SerializeObject(obj, Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>
        /// Null or empty input and parse errors, including missing required properties, are logged
        /// and give default(T), which is null for the classes used here.
        /// </summary>
        public static T FromJSON<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                Console.WriteLine("Failed to parse <" + typeof(T).FullName + "> from empty/null json");
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to parse <" + typeof(T).FullName + "> from json : " + json + " error = " + e);
                return default(T);
            }
        }

        /// <summary>
        /// Reads all byte from fileStream to byte[]
        /// </summary>
        /// <param name="fileStream">File Stream to be read from</param>
        /// <returns>byte array of read file</returns>
        public static byte[] ReadAllBytes(FileStream fileStream)
        {
            // Reads Length bytes starting from the current position, so the stream must be at its
            // start or this throws at the end.
            return ReadBytes(fileStream, fileStream.Length);
        }

        /// <summary>
        /// Fills exactly length bytes from the current position, advancing the stream; length 0
        /// gives an empty array.
        /// </summary>
        public static byte[] ReadBytes(FileStream fileStream, long length)
        {
            int offset = 0;
            int bytesLeft = (int) length;

            byte[] result = new byte[length];

            while (bytesLeft > 0)
            {
                // read may return anything from 0 to bytesLeft.
                int n = fileStream.Read(result, offset, bytesLeft);

                // The end of the file is reached.
                if (n == 0)
                    throw new IOException("Unexpected end of stream");

                offset += n;
                bytesLeft -= n;
            }

            return result;
        }
        
        /// <summary>
        /// Null gives "(NULL)" and no response gives the exception message. Otherwise the response
        /// body is read and formatted as a status reply.
        /// </summary>
        public static string WebExceptionToString(WebException e)
        {
            if (e == null)
                return "(NULL)";

            WebResponse response = e.Response;

            if (response == null)
                return e.Message;
            
            using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
            {
                string respReadToEnd = reader.ReadToEnd();
                return StatusJsonResponseToString(respReadToEnd);
            }
        }

        /// <summary>
        /// Returns the parsed status with the raw text appended, e.g. {"success":true} gives
        /// "[StatusResponse] success = True raw json = '{"success":true}'". Null gives "null", and
        /// unparsable text comes back unchanged.
        /// </summary>
        public static string StatusJsonResponseToString(string json)
        {
            if (json == null)
                return "null";
            try
            {
                var rsp = FromJSON<StatusResponse>(json);
                // rsp can be null if json != ""
                if (rsp == null)
                    return json;
                return rsp + " raw json = '" + json + "'";
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return json;
            }
        }
        
        /// <summary>
        /// Walks the tree breadth-first from the root, skipping null entries and collecting the
        /// path of each element whose hasChildren is false, so paths come out level by level.
        /// </summary>
        public static List<string> FromBuildReportFiles(string filesJson)
        {
            List<string> result = new List<string>();
            Queue<UnityIntercom.FileHierarchyElement> queue = new Queue<UnityIntercom.FileHierarchyElement>();
            var filesRoot = FromJSON<UnityIntercom.FileHierarchy>(filesJson);
            queue.Enqueue(filesRoot.fileHierarchy);
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                if (element == null)
                    continue;
                if (element.hasChildren)
                {
                    foreach (var child in element.children)
                    {
                        queue.Enqueue(child);
                    }
                }
                else
                {
                    result.Add(element.path);
                }
            }
            return result;
        }
    }
}
