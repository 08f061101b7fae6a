/*
 * Tests the multipart Uploader against a Python receiver that replies with one line per file part
 * it receives. Create writes zero-filled files of the given sizes and records the order of the
 * uploader's events. Send starts the upload, waits up to 30 seconds for UploadCompleted and
 * returns its Response. Handlers that set IsProcessed write their own file name or content in
 * place of the default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Uploader.Tests
{
    public class Receiver : IDisposable
    {
        public const string Url = "http://127.0.0.1:8093/upload";
        /// <summary>
        /// Started through Services.Start, so the receiver's port is open before the first test
        /// sends.
        /// </summary>
        readonly Process process = Services.Start("python3", "stubs/upload_receiver.py 8093", 8093);

        public void Dispose()
        {
            Services.Stop(process);
        }
    }

    public class UploaderTests : IClassFixture<Receiver>
    {
        /// <summary>
        /// A new list for each test, since xUnit creates a new class instance per test.
        /// </summary>
        readonly List<string> events = new List<string>();

        Uploader Create(params int[] sizes)
        {
            var uploader = new Uploader();
            string dir = Services.TempDir();
            for (int i = 0; i < sizes.Length; i++)
            {
                string path = Path.Combine(dir, "part" + i + ".bin");
                File.WriteAllBytes(path, new byte[sizes[i]]);
                uploader.AddFile(new FileInfo(path));
            }
            uploader.UploadStarted += (s, e) => events.Add("UploadStarted");
            uploader.FileStarted += (s, e) => events.Add("FileStarted");
            uploader.StreamFileName += (s, e) => events.Add("StreamFileName");
            uploader.StreamContentType += (s, e) => events.Add("StreamContentType");
            uploader.StreamFileContent += (s, e) => events.Add("StreamFileContent");
            uploader.FileCompleted += (s, e) => events.Add("FileCompleted");
            return uploader;
        }

        static string Send(Uploader uploader, string url = Receiver.Url)
        {
            string reply = null;
            // UploadCompleted may fire after SendRequest returns, so the test waits on this event.
            var completed = new ManualResetEventSlim();
            uploader.UploadCompleted += (s, e) =>
            {
                reply = ((UploadCompletedEventArgs)e).Response;
                completed.Set();
            };
            uploader.SendRequest(url);
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            return reply;
        }

        static void Write(FileStartedEventArgs e, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            e.StreamOut.Write(data, 0, data.Length);
            // Setting IsProcessed tells the uploader that this handler wrote the data, so the
            // default writing is skipped.
            e.IsProcessed = true;
        }

        [Fact]
        public void SendRequestPostsEverySelectedFile()
        {
            var uploader = Create(6, 5000);

            string reply = Send(uploader);

            // Parts are named file0, file1 and so on in order, each with its file name and byte
            // count.
            Assert.Equal("name=file0 filename=part0.bin bytes=6\nname=file1 filename=part1.bin bytes=5000\n", reply);
            Assert.Equal(reply, uploader.FinalResponse);
            // The expected order is one UploadStarted, then the same five events for each file.
            var perFile = new[] { "FileStarted", "StreamFileName", "StreamContentType", "StreamFileContent", "FileCompleted" };
            var expected = new List<string> { "UploadStarted" };
            expected.AddRange(perFile);
            expected.AddRange(perFile);
            Assert.Equal(expected, events);

            // An error status still completes the upload, with the status and a hint as the reply.
            using (new LocalHttp(path => (413, "")))
                Assert.StartsWith("Request Entity Too Large\r\nProbably the length", Send(Create(6), LocalHttp.Url));
        }

        [Fact]
        public void ProcessedEventsReplaceTheDefaultWriting()
        {
            var uploader = Create(6, 7);
            uploader.FileStarted += (s, e) =>
            {
                var file = (FileStartedEventArgs)e;
                // Marking the first file processed at FileStarted leaves it out of the request,
                // while the second file gets the renamed name and the replaced content.
                file.IsProcessed = file.File == uploader.SelectedFiles[0];
            };
            uploader.StreamFileName += (s, e) => Write((FileStartedEventArgs)e, "renamed.txt");
            uploader.StreamFileContent += (s, e) => Write((FileStartedEventArgs)e, "abc");

            Assert.Equal("name=file1 filename=renamed.txt bytes=3\n", Send(uploader));
            // FileCompleted still fires for the file that was left out.
            Assert.Equal(2, events.FindAll(e => e == "FileCompleted").Count);
        }

        [Fact]
        public void NothingIsSentWithoutSelectedFiles()
        {
            var uploader = Create();
            // Set beforehand to show that an empty upload leaves FinalResponse alone.
            uploader.FinalResponse = "earlier";
            bool completed = false;
            uploader.UploadCompleted += (s, e) => completed = true;

            uploader.SendRequest(Receiver.Url);
            // A fixed wait, since no completion event is expected to arrive.
            Thread.Sleep(500);

            Assert.Empty(events);
            Assert.False(completed);
            Assert.Equal("earlier", uploader.FinalResponse);
        }
    }
}
