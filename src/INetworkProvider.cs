/*
 * Abstracts the HTTP calls: form POST, multipart segment POST and GET, each returning the response
 * body.
 */
using System.Collections.Specialized;

namespace Uploader
{
    interface INetworkProvider
    {
        string POST(string url, NameValueCollection data);
        string POSTSegment(string url, NameValueCollection data, byte[] segmentData);
        string GET(string url);
    }
}
