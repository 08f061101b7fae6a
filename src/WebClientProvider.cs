/*
 * Implements INetworkProvider with WebClient for form POSTs and GETs and with the multipart
 * uploader for segments, decoding replies as UTF-8. Network errors are not caught here.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Uploader
{
    class WebClientProvider : INetworkProvider
    {
        public string POST(string url, NameValueCollection data)
        {
            using (WebClient client = new WebClient())
            {
                // UploadValues sends the collection form-urlencoded.
                byte[] responseBytes = client.UploadValues(url, "POST", data);

                string responsefromServer = Encoding.UTF8.GetString(responseBytes);

                return responsefromServer;
            }
        }

        public string POSTSegment(string url, NameValueCollection data, byte[] segmentData)
        {
            // Segments go as multipart/form-data, with the values as extra fields.
            byte[] responseBytes = UploadFile.UploadFiles(url, segmentData, data);

            string responsefromServer = Encoding.UTF8.GetString(responseBytes);

            return responsefromServer;
        }

        public string GET(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }
    }
}
