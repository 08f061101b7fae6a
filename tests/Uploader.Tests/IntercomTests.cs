/*
 * Tests UnityIntercom and the WebClientProvider transport against LocalHttp. The cases cover URL
 * rewriting, parsing of artifact lists and file trees, throttled progress posts, and the exact
 * form and multipart bodies sent. Replies are chosen by request path, and recorded requests are
 * compared exactly, so field order and encoding matter.
 */
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using Xunit;

namespace Uploader.Tests
{
    public class IntercomTests
    {
        /// <summary>
        /// Points at the local listener, and the report id 42 is what the rewritten files URL
        /// keeps.
        /// </summary>
        const string Artifacts = LocalHttp.Url + "api/build-report/42/artifacts";

        /// <summary>
        /// Everything after the build-report id is dropped and /files?depth=999999999 is appended.
        /// A URL without build-report gives an empty string, and null stays null.
        /// </summary>
        [Theory]
        [InlineData("http://h/api/build-report/42/artifacts", "http://h/api/build-report/42/files?depth=999999999")]
        [InlineData("http://h/api/build-report/42", "http://h/api/build-report/42/files?depth=999999999")]
        [InlineData("http://h/api/artifacts", "")]
        [InlineData(null, null)]
        public void FilesUrlCutsAfterTheBuildReportId(string artifacts, string files)
        {
            Assert.Equal(files, UnityIntercom.FilesUrlFromArtifacetsUrl(artifacts));
        }

        [Fact]
        public void ReportClientReadsArtifactsAndFileLeaves()
        {
            // The files reply nests dir/deep.txt below dir and includes a null child, which must
            // be skipped.
            using (new LocalHttp(path => path.Contains("/files?depth=")
                ? (200, "{\"fileHierarchy\":{\"path\":\"/\",\"hasChildren\":true,\"children\":[" +
                    "{\"path\":\"dir\",\"hasChildren\":true,\"children\":[{\"path\":\"dir/deep.txt\",\"hasChildren\":false},null]}," +
                    "{\"path\":\"top.txt\",\"hasChildren\":false}]}}")
                : (200, "{\"paths\":[\"a.zip\",\"b.zip\"]}")))
            {
                var intercom = new UnityIntercom(Artifacts);

                Assert.Equal(new[] { "a.zip", "b.zip" }, intercom.RequestArtifacts().paths);
                // Only entries without children are returned, and here the top-level leaf comes
                // before the nested one.
                Assert.Equal(new[] { "top.txt", "dir/deep.txt" }, intercom.ExtractListOfFiles());
            }
            // A tree with no children list, and a paths value that is a number, both parse to null
            // instead of throwing.
            using (new LocalHttp(path => (200, "{\"fileHierarchy\":{\"path\":\"/\"},\"paths\":5}")))
            {
                Assert.Null(new UnityIntercom(Artifacts).ExtractListOfFiles());
                Assert.Null(new UnityIntercom(Artifacts).RequestArtifacts());
            }
        }

        [Fact]
        public void ProgressIsThrottledToOneASecondAndTheFinalReportIsNot()
        {
            using (var server = new LocalHttp(path => (200, "")))
            {
                var intercom = new UnityIntercom(Artifacts);

                // The 0.5 report comes within a second of the 0.25 one and is dropped. After the
                // 1.1-second sleep, 0.75 is sent.
                intercom.ReportStatus(0.25f);
                intercom.ReportStatus(0.5f);
                Thread.Sleep(1100);
                intercom.ReportStatus(0.75f);
                // Final reports are never throttled. Success sends progress 1.0 with a status
                // JSON, and failure sends progress 1.0 with the given status text.
                intercom.ReportStatus(true);
                intercom.ReportStatus(false, "broken");

                // Every post goes to the artifacts URL with /SetProgress appended.
                Assert.All(server.Requests, r => Assert.Equal("/api/build-report/42/artifacts/SetProgress", r.Path));
                Assert.Equal(new[]
                {
                    "{\"progress\":0.25,\"status\":null,\"success\":false}",
                    "{\"progress\":0.75,\"status\":null,\"success\":false}",
                    "{\"progress\":1.0,\"status\":\"{\\\"success\\\":true}\",\"success\":true}",
                    "{\"progress\":1.0,\"status\":\"broken\",\"success\":false}",
                }, server.Requests.ConvertAll(r => r.Body));
            }
        }

        [Fact]
        public void TransportPostsFormsAndSegmentsAndGets()
        {
            // One reply serves all three requests, and each parse reads only the fields its type
            // needs.
            using (var server = new LocalHttp(path => (200, "{\"session_id\":7,\"segment_id\":9,\"segment_ids\":[{\"key\":\"abc\",\"value\":5},{\"key\":\"def\"}]}")))
            {
                INetworkProvider provider = new WebClientProvider();
                var fields = new NameValueCollection { { "name", "a b" }, { "size", "3" } };

                // Form posts are URL-encoded, so the space in "a b" is sent as +, as the first
                // recorded request shows.
                Assert.Equal(7, Utils.FromJSON<SessionId>(provider.POST(LocalHttp.Url + "start", fields)).session_id);
                Assert.Equal(9, Utils.FromJSON<SegmentId>(provider.POSTSegment(LocalHttp.Url + "segment", fields, new byte[] { 65, 66, 67 })).segment_id);
                var ids = Utils.FromJSON<SegmentIds>(provider.GET(LocalHttp.Url + "ids")).segment_ids;

                // Each key is read as sha256 and each value as segmentId. A missing value becomes
                // 0.
                Assert.Equal(new long[] { 5, 0 }, ids.ConvertAll(i => i.segmentId));
                Assert.Equal("abc", ids[0].sha256);
                Assert.Equal(("POST", "/start", "application/x-www-form-urlencoded", "name=a+b&size=3"), server.Requests[0]);
                var segment = server.Requests[1];
                Assert.Equal("/segment", segment.Path);
                // The boundary is read back from the content type because it is not fixed in
                // advance.
                string boundary = segment.ContentType.Substring("multipart/form-data; boundary=".Length);
                // Fields come first in insertion order, then the bytes as a part named segment,
                // and the body closes with the boundary followed by two dashes.
                Assert.Equal(
                    $"--{boundary}\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\na b\r\n" +
                    $"--{boundary}\r\nContent-Disposition: form-data; name=\"size\"\r\n\r\n3\r\n" +
                    $"--{boundary}\r\nContent-Disposition: form-data; name=\"segment\"; filename=\"segment\";\r\nContent-Type: application/octet-stream\r\n\r\nABC\r\n--{boundary}--\r\n",
                    segment.Body);
                Assert.Equal(("GET", "/ids"), (server.Requests[2].Method, server.Requests[2].Path));
            }
        }

        [Fact]
        public void RepliesParseOrFallBack()
        {
            // Replies that lack the expected field, or are empty, parse to null.
            Assert.Null(Utils.FromJSON<SessionId>("{\"other\":1}"));
            Assert.Null(Utils.FromJSON<SegmentId>(""));
            // Valid status JSON is summarized, and any other text is returned unchanged.
            Assert.Equal("[StatusResponse] success = True raw json = '{\"success\":true}'", Utils.StatusJsonResponseToString("{\"success\":true}"));
            Assert.Equal("not json", Utils.StatusJsonResponseToString("not json"));

            // A 400 status makes GET throw WebException, and the error object in the body is
            // formatted with its code, message and type.
            using (new LocalHttp(path => (400, "{\"error\":{\"code\":190,\"message\":\"bad token\",\"type\":\"OAuth\"}}")))
            {
                var e = Assert.Throws<WebException>(() => new WebClientProvider().GET(LocalHttp.Url));
                Assert.Equal("[StatusResponse] ERROR #190 bad token type OAuth) raw json = '{\"error\":{\"code\":190,\"message\":\"bad token\",\"type\":\"OAuth\"}}'", Utils.WebExceptionToString(e));
            }
            // A null exception formats as (NULL).
            Assert.Equal("(NULL)", Utils.WebExceptionToString(null));
        }
    }
}
