/*
 * Tests create one instance per using block. The fixed port means only one can be open at a time,
 * and closing it ends the serving thread's loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Uploader.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that keeps every request and answers with what the test gives.
    /// </summary>
    sealed class LocalHttp : IDisposable
    {
        public const string Url = "http://127.0.0.1:8094/";
        /// <summary>
        /// Appended under a lock on the list from the serving thread, and read by tests after their
        /// calls have returned.
        /// </summary>
        public readonly List<(string Method, string Path, string ContentType, string Body)> Requests = new List<(string, string, string, string)>();
        readonly HttpListener listener = new HttpListener();

        public LocalHttp(Func<string, (int Status, string Body)> answer)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes the blocked GetContext throw, which is how the
                    // thread exits normally.
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    // The body is read in full before the answer is chosen, so every request is
                    // recorded first.
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string path = context.Request.Url.PathAndQuery;
                    lock (Requests)
                        Requests.Add((context.Request.HttpMethod, path, context.Request.ContentType, body));
                    var (status, reply) = answer(path);
                    byte[] data = Encoding.UTF8.GetBytes(reply);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    // Closing the response sends it to the client.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
