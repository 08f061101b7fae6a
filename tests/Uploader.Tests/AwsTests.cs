/*
 * Runs Data and UploadTimer against local S3 and DynamoDB services and checks that files land
 * under the expected bucket keys and that table rows record them. The constructor creates any
 * missing buckets and tables before each test. Read fetches objects back, and Items scans tables
 * for rows with a given attribute value. Each test uses a fresh GUID as its user, so keys and rows
 * from other runs never match its scans. The timer tests switch the working directory because they
 * read the LastUploaded.txt marker from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.S3;
using Amazon.S3.Model;
using postTest;
using Xunit;

namespace Uploader.Tests
{
    /// <summary>
    /// Needs moto's server at AWS_ENDPOINT_URL and the keys stand-in for tester/secret, as .ci/run
    /// starts them; makes the bucket and the tables the code writes to.
    /// </summary>
    public class AwsTests
    {
        /// <summary>
        /// Both clients use fixed keys and USWest2, the region the buckets are created in.
        /// </summary>
        readonly AmazonS3Client s3 = new AmazonS3Client("test", "test", Amazon.RegionEndpoint.USWest2);
        readonly AmazonDynamoDBClient db = new AmazonDynamoDBClient("test", "test", Amazon.RegionEndpoint.USWest2);
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own Data with
        /// keys already set by the constructor.
        /// </summary>
        readonly Data data = new Data();

        public AwsTests()
        {
            // Missing buckets and tables are made first, so no test fails because a resource is
            // absent.
            MakeServiceState();
            data.setKeys("tester", "secret");
        }

        /// <summary>
        /// Lists the existing buckets and tables and creates only the missing ones, so it can run
        /// before every test and again after a test deletes the CSV table. Null lists from
        /// ListBuckets or ListTables are treated as empty. Each table gets one string hash key:
        /// csvID for CSV and pic_ID for Pictures.
        /// </summary>
        void MakeServiceState()
        {
            foreach (string bucket in new[] { "brivavex", "other" }.Except((s3.ListBuckets().Buckets ?? new List<S3Bucket>()).Select(b => b.BucketName)))
                s3.PutBucket(new PutBucketRequest { BucketName = bucket, BucketRegion = S3Region.USWest2 });
            var tables = db.ListTables(new ListTablesRequest()).TableNames ?? new List<string>();
            foreach (var table in new[] { ("CSV", "csvID"), ("Pictures", "pic_ID") }.Where(t => !tables.Contains(t.Item1)))
                db.CreateTable(new CreateTableRequest
                {
                    TableName = table.Item1,
                    KeySchema = new List<KeySchemaElement> { new KeySchemaElement(table.Item2, KeyType.HASH) },
                    AttributeDefinitions = new List<AttributeDefinition> { new AttributeDefinition(table.Item2, ScalarAttributeType.S) },
                    BillingMode = BillingMode.PAY_PER_REQUEST,
                });
        }

        string Read(string bucket, string key)
        {
            using (var reader = new StreamReader(s3.GetObject(bucket, key).ResponseStream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Scans the whole table and keeps the items whose attribute is a string equal to value.
        /// Every scanned item must carry the attribute, because the dictionary indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        List<Dictionary<string, AttributeValue>> Items(string table, string attribute, string value)
        {
            return db.Scan(new ScanRequest(table)).Items.Where(item => item[attribute].S == value).ToList();
        }

        /// <summary>
        /// Writes photo.txt in a new temporary folder on every call, so each call gets its own file
        /// even though the name repeats.
        /// </summary>
        static string NewFile(string text)
        {
            string path = Path.Combine(Services.TempDir(), "photo.txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SetKeysGivesKeysOnlyForTheRightPassword()
        {
            // Fresh Data instances are used, so the shared instance's keys are left untouched.
            Assert.True(new Data().setKeys("tester", "secret"));
            Assert.False(new Data().setKeys("tester", "wrong"));
        }

        [Fact]
        public void SendAwsPutsTheFileUnderItsKey()
        {
            string user = Guid.NewGuid().ToString("N");

            // An empty string means success. With the defaults, the object goes to the brivavex
            // bucket under GalleryData/user/album/name with no prefix.
            Assert.Equal("", data.SendAWS(NewFile("one"), "a.txt", user, "trip"));
            // The prefix is prepended to the name in the key: thumb_ plus b.txt gives thumb_b.txt.
            Assert.Equal("", data.SendAWS(NewFile("two"), "b.txt", user, "trip", "thumb_"));
            // The root folder and the bucket can both be overridden, which gives
            // Root/user/trip/big_c.txt in the bucket other.
            Assert.Equal("", data.SendAWS(NewFile("three"), "c.txt", user, "trip", "big_", "Root", "other"));
            // A failed upload returns the service's error code instead of throwing.
            Assert.Equal("NoSuchBucket", data.SendAWS(NewFile("four"), "d.txt", user, "trip", "", "Root", "missing-bucket"));

            Assert.Equal("one", Read("brivavex", "GalleryData/" + user + "/trip/a.txt"));
            Assert.Equal("two", Read("brivavex", "GalleryData/" + user + "/trip/thumb_b.txt"));
            Assert.Equal("three", Read("other", "Root/" + user + "/trip/big_c.txt"));
        }

        [Fact]
        public void SendTableDataWritesOneItem()
        {
            string user = Guid.NewGuid().ToString("N");

            // The second value becomes userID, the third imageLocation and the fourth name, as the
            // checks below read them.
            Assert.Equal("", data.SendTableData("CSV", new[] { "album", user, "loc", "name.csv" }));
            // Pictures takes eight values, and the fifth is stored as thumbnail.
            Assert.Equal("", data.SendTableData("Pictures", new[] { "album", user, "badge", "loc", "thumb", "set", "1", "now" }));
            // Too few values return the exception text instead of throwing and write no row, which
            // the Single check on Pictures depends on.
            Assert.Contains("IndexOutOfRange", data.SendTableData("Pictures", new[] { "album", user }));

            var csv = Assert.Single(Items("CSV", "userID", user));
            Assert.Equal("name.csv", csv["name"].S);
            Assert.Equal("loc", csv["imageLocation"].S);
            Assert.Equal("thumb", Assert.Single(Items("Pictures", "userID", user))["thumbnail"].S);
        }

        [Fact]
        public void TimerUploadsOnItsTickAndRecordsIt()
        {
            string user = Guid.NewGuid().ToString("N"), dir = Services.TempDir(), before = Environment.CurrentDirectory;
            File.WriteAllText(Path.Combine(dir, "daily.txt"), "daily");
            Environment.CurrentDirectory = dir;
            try
            {
                var timer = new UploadTimer();
                // The schedule is today's date, so the upload is expected on a tick within the
                // wait loop below.
                timer.setTimer(user, "album", "daily.txt", DateTime.Today, data);
                timer.startTimer();
                // Polls once a second for up to 90 seconds until LastUploaded.txt exists and is
                // not empty. An empty file counts as not yet uploaded.
                for (int i = 0; i < 90 && (!File.Exists("LastUploaded.txt") || File.ReadAllText("LastUploaded.txt") == ""); i++)
                    Thread.Sleep(1000);
                timer.stopTimer();
                // The marker is the text "Uploaded file" followed directly by the file name, with
                // no space between them.
                Assert.Equal("Uploaded filedaily.txt", File.ReadAllText("LastUploaded.txt"));
            }
            finally
            {
                // Restores the working directory even when the wait or an assertion fails, so
                // later tests resolve relative paths as before.
                Environment.CurrentDirectory = before;
            }
            Assert.Equal("daily", Read("brivavex", "GalleryData/" + user + "/album/daily.txt"));
            // The CSV row stores the location without the GalleryData root, in the form
            // user/album/file.
            Assert.Equal(user + "/album/daily.txt", Assert.Single(Items("CSV", "userID", user))["imageLocation"].S);
        }

        [Fact]
        public void TimerTriesAFailedUploadAgainOnTheNextTick()
        {
            string user = Guid.NewGuid().ToString("N"), dir = Services.TempDir(), before = Environment.CurrentDirectory;
            File.WriteAllText(Path.Combine(dir, "daily.txt"), "daily");
            var timer = new UploadTimer();
            timer.setTimer(user, "album", "daily.txt", DateTime.Today, data);
            // The private tick handler is called through reflection, so the test decides exactly
            // when each tick happens instead of waiting on the timer.
            var tick = typeof(UploadTimer).GetMethod("uTickElapse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Environment.CurrentDirectory = dir;
            try
            {
                // Deleting the CSV table makes the tick's table write fail, so the tick must leave
                // the marker empty.
                db.DeleteTable("CSV");
                tick.Invoke(timer, new object[] { null, null });
                Assert.Equal("", File.ReadAllText("LastUploaded.txt"));

                // Recreating the table lets the next tick retry the same upload and succeed.
                MakeServiceState();
                tick.Invoke(timer, new object[] { null, null });
                Assert.Equal("Uploaded filedaily.txt", File.ReadAllText("LastUploaded.txt"));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                // Recreates the CSV table even when an assertion fails, so other tests still find
                // it.
                MakeServiceState();
            }
            // A single CSV row shows that the failed tick left no row behind.
            Assert.Equal(user + "/album/daily.txt", Assert.Single(Items("CSV", "userID", user))["imageLocation"].S);
        }
    }
}
