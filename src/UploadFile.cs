/*
 * Sends one binary segment plus form fields as a hand-built multipart/form-data POST and returns
 * the raw response bytes.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Uploader
{
    public class UploadFile
    {
        private static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Writes one text part per form value, then the bytes as a part named "segment" of
        /// octet-stream type, then the closing boundary with a trailing "--". It closes the stream
        /// itself when done.
        /// </summary>
        private static void WriteMultipartFormDataSegment(Stream formDataStream, byte[] segmentData,
            NameValueCollection values, string boundary)
        {
            foreach (string key in values)
            {
                string value = values[key];
                string template = $"--{boundary}\r\nContent-Disposition: form-data; name=\"{key}\"\r\n\r\n{value}\r\n";
                // GetByteCount matches the length GetBytes produces, so the whole encoded text is
                // written.
                formDataStream.Write(encoding.GetBytes(template), 0, encoding.GetByteCount(template));
            }

            string header =
                $"--{boundary}\r\nContent-Disposition: form-data; name=\"segment\"; filename=\"segment\";\r\nContent-Type: application/octet-stream\r\n\r\n";
            string footer = "\r\n--" + boundary + "--\r\n";

            formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));
            formDataStream.Write(segmentData, 0, segmentData.Length);
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            formDataStream.Close();
        }

        public static byte[] UploadFiles(string address, byte[] segmentData, NameValueCollection values)
        {
            // The boundary is dashes plus the current UTC ticks in hex, so it varies from call to
            // call.
            string boundary = "---------------------------" + DateTime.UtcNow.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
            WebRequest request = WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // With an infinite timeout, GetRequestStream and GetResponse wait without limit.
            request.Timeout = Timeout.Infinite;

            using (Stream requestStream = request.GetRequestStream())
            {
                WriteMultipartFormDataSegment(requestStream, segmentData, values, boundary);
            }

            // The request body is fully written before GetResponse is called, and the response is
            // copied whole into memory.
            using (WebResponse response = request.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        Utils.CopyStreamAToB(responseStream, memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            }
        }
    }
}
