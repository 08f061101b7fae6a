/*
 * Uploads one file once a day at a chosen time of day. UploadTimer keeps the user, album, file and
 * run time given by setTimer and checks every minute on a timer. Once the run time has passed and
 * a day has gone by since the last recorded upload, it asks Data to put the file in S3 and record
 * it in DynamoDB. The file LastUploaded.txt is the shared state: its last write time marks the
 * last complete upload. Data fetches access keys over HTTP in setKeys, which must run before any
 * upload because it builds both service clients.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Timers;

using System.Collections.Generic;

using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.Util;

namespace postTest
{
    public class UploadTimer
    {
        /// <summary>
        /// Forces an upload on the next tick past the run time, regardless of the 24-hour rule. It
        /// is set when the marker file is new, after changeTime and after a failed upload.
        /// </summary>
        private bool firstUp = false;

        private System.Timers.Timer uploadTick;

        private string userID;
        private string albumID;
        private string upFile;
        /// <summary>
        /// Only the time of day is kept, so the schedule repeats daily whatever date was given.
        /// </summary>
        private TimeSpan runTime;
        private Data awsSender;

        public UploadTimer()
        {
            
        }

        public string Timestamp()
        {
            // Seconds since the Unix epoch in UTC, as a decimal string.
            string unixTimeStampInString = ((int)(System.DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            return unixTimeStampInString;
        }

        /// <summary>
        /// Must be called before startTimer, since every tick reads upFile and calls awsSender.
        /// </summary>
        public void setTimer(string uID, string aID, string filePath, DateTime goTime, Data sender)
        {
            userID = uID;
            albumID = aID;
            upFile = filePath;
            runTime = goTime.TimeOfDay;
            awsSender = sender;
        }

        /// <summary>
        /// Each call builds a new timer, and stopTimer stops only the one made last; calling
        /// stopTimer before startTimer throws because uploadTick is still null. The handler runs on
        /// a thread-pool thread, not the caller's.
        /// </summary>
        public void startTimer()
        {
            uploadTick = new System.Timers.Timer();
            //Fires on minute interval
            uploadTick.Interval = 60000;
            uploadTick.Elapsed += new ElapsedEventHandler(uTickElapse);
            uploadTick.AutoReset = true;
            uploadTick.Start();
        }

        public void stopTimer()
        {
            uploadTick.Stop();
        }

        public void updateAlbum(string ID)
        {
            albumID = ID;
        }

        /// <summary>
        /// Setting firstUp makes the new time take effect today: the first tick after it uploads
        /// even if the last upload was less than a day ago.
        /// </summary>
        public void changeTime(DateTime goTime)
        {
            runTime = goTime.TimeOfDay;
            firstUp = true;
        }

        public void updateFile(string fileID)
        {
            upFile = fileID;
        }

        private void uTickElapse(object sender, ElapsedEventArgs e)
        {
            //So that if the Uploader isn't started from scratch it doesn't need to be run right away
            if (!File.Exists("LastUploaded.txt"))
            {
                // Creating the file also sets its write time to now; with firstUp set, an upload
                // still happens once the run time has passed.
                File.Create("LastUploaded.txt").Dispose();
                firstUp = true;
            }

            //Separate file name from total path
            string file = upFile.Substring(upFile.LastIndexOf('\\') + 1);

            //Check current time with runTime
            DateTime uTime = DateTime.Today.Add(runTime);

            // The marker's last write time stands for the last completed upload, since only a
            // successful upload appends to it.
            DateTime lastMod = File.GetLastWriteTime("LastUploaded.txt");

            // If it is later than the time to run again
            if(DateTime.Now > uTime)
            {
                //Get difference between now and last runtime under a day
                TimeSpan difference = DateTime.Now - lastMod;
                // Only whole hours count, so 23 hours 59 minutes is 23 and waits. With runTime
                // 14:00 and the last write yesterday at 14:00:30, the tick at 14:01 sees 24 hours
                // and uploads.
                int hoursElapsed = difference.Days * 24 + difference.Hours;

                if(hoursElapsed > 23 || firstUp)
                {
                    firstUp = false;
                    //call dynamo and s3
                    string[] data = { albumID, userID, userID + "/" + albumID + "/" + file, file };
                    // The table row is written only if the S3 upload returned no error code. For
                    // the CSV table, data holds albumID, userID, the user/album/file location and
                    // the file name, in that order.
                    string error = awsSender.SendAWS(upFile, file, userID, albumID);
                    if (error == "") error = awsSender.SendTableData("CSV", data);
                    //Only a whole upload is recorded; after a failure the next tick tries again
                    if (error == "") File.AppendAllText("LastUploaded.txt", "Uploaded file" + upFile);
                    else firstUp = true;
                }
            }
        }
    }

    /// <summary>
    /// Holds the service clients and credentials; setKeys fills them and the other public methods
    /// use them.
    /// </summary>
    public class Data
    {
        private AmazonDynamoDBClient dbClient;

        private string accessKey = "";
        private string secretKey = "";

        /// <summary>
        /// Static, so every Data instance shares the S3 client built by the most recent setKeys
        /// call, while dbClient belongs to each instance.
        /// </summary>
        private static IAmazonS3 client;

        public Data()
        {
        }

        public bool setKeys(string name, string pass)
        {
            // The request URL is the configured KeysUrl followed by name, a slash and pass, posted
            // with an empty body. The reply is expected as the access key and secret key separated
            // by a comma, or Failed.
            string response = getKeys(System.Configuration.ConfigurationManager.AppSettings["KeysUrl"] + name + "/" + pass, Encoding.UTF8.GetBytes(""), "application/x-www-form-urlencoded");

            string[] split = response.Split(new string[] { "," }, StringSplitOptions.None);

            if (!split[0].Equals("Failed"))
            {
                accessKey = split[0];
                secretKey = split[1];
            }

            // The clients are built even when no keys were received, using the empty defaults;
            // only the false return tells the caller.
            dbClient = new AmazonDynamoDBClient(accessKey, secretKey, Amazon.RegionEndpoint.USWest2);
            client = new AmazonS3Client(accessKey, secretKey, Amazon.RegionEndpoint.USWest2);

            if (accessKey == "") return false;
            else return true;
        }

        /// <summary>
        /// Uploads the file under GalleryData/user/gallery/name with a public-read ACL. It returns
        /// the S3 error code, or an empty string on success. Only AmazonS3Exception becomes a
        /// return value; other exceptions reach the caller.
        /// </summary>
        public string SendAWS(string file, string name, string user, string gallery)
        {
            string error = "";

            StreamReader reader = new StreamReader(file);

            if (file.Length > 0)
            {
                try
                {
                    PutObjectRequest photoRequest = new PutObjectRequest();
                    photoRequest.BucketName = "brivavex";
                    photoRequest.CannedACL = S3CannedACL.PublicRead;
                    photoRequest.Key = "GalleryData/" + user + "/" + gallery + "/" + name;
                    photoRequest.InputStream = reader.BaseStream;
                    client.PutObject(photoRequest);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    error = amazonS3Exception.ErrorCode;
                }
            }
            return error;
        }

        /// <summary>
        /// Same as above, except that add is joined directly before name in the key, with no
        /// separator.
        /// </summary>
        public string SendAWS(string file, string name, string user, string gallery, string add)
        {
            string error = "";

            StreamReader reader = new StreamReader(file);

            if (file.Length > 0)
            {
                try
                {
                    PutObjectRequest photoRequest = new PutObjectRequest();
                    photoRequest.BucketName = "brivavex";
                    photoRequest.CannedACL = S3CannedACL.PublicRead;
                    photoRequest.Key = "GalleryData/" + user + "/" + gallery + "/" + add + name;
                    photoRequest.InputStream = reader.BaseStream;
                    client.PutObject(photoRequest);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    error = amazonS3Exception.ErrorCode;
                }
            }
            return error;
        }

        /// <summary>
        /// Same again, with the bucket and the first key segment given by the caller: the key is
        /// root/user/gallery/ followed by add and name.
        /// </summary>
        public string SendAWS(string file, string name, string user, string gallery, string add, string root, string bucketName)
        {
            string error = "";

            StreamReader reader = new StreamReader(file);

            if (file.Length > 0)
            {
                try
                {
                    PutObjectRequest photoRequest = new PutObjectRequest();
                    photoRequest.BucketName = bucketName;
                    photoRequest.CannedACL = S3CannedACL.PublicRead;
                    photoRequest.Key = root + "/" + user + "/" + gallery + "/" + add + name;
                    photoRequest.InputStream = reader.BaseStream;
                    client.PutObject(photoRequest);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    error = amazonS3Exception.ErrorCode;
                }
            }
            return error;
        }

        /// <summary>
        /// Writes one item to the Pictures or CSV table and returns an empty string, or the full
        /// exception text on failure. Any other table name writes nothing and still returns an
        /// empty string. Pictures reads data[0] to data[7] and CSV reads data[0] to data[3], so a
        /// shorter array throws and comes back as the error text.
        /// </summary>
        public string SendTableData(string TableName, string[] data)
        {
            string result = "";
            try
            {
                var tableName = TableName;

                if (tableName == "Pictures")
                {
                    // The item key joins the Unix seconds with ten random characters, so two items
                    // written in the same second still get different keys.
                    var request = new PutItemRequest
                    {
                        TableName = tableName,
                        Item = new Dictionary<string, AttributeValue>()
                    {
                        { "pic_ID", new AttributeValue { S = Timestamp() + RandomText(10, 65, 90) } },
                        { "albumID", new AttributeValue { S = data[0] } },
                        { "userID", new AttributeValue { S = data[1] } },
                        { "badgeID", new AttributeValue { S = data[2] } },
                        { "imageLocation", new AttributeValue { S = data[3] } },
                        { "thumbnail", new AttributeValue { S = data[4] } },
                        { "setID", new AttributeValue { S = data[5] } },
                        { "setPosID", new AttributeValue { S = data[6] } },
                        { "creationTime", new AttributeValue { S = data[7] } },
                    }
                    };

                    dbClient.PutItem(request);
                }
                else if (tableName == "CSV")
                {
                    var request = new PutItemRequest
                    {
                        TableName = tableName,
                        Item = new Dictionary<string, AttributeValue>()
                    {
                        { "csvID", new AttributeValue { S = Timestamp() + RandomText(10, 65, 90) } },
                        { "albumID", new AttributeValue { S = data[0] } },
                        { "userID", new AttributeValue { S = data[1] } },
                        { "imageLocation", new AttributeValue { S = data[2] } },
                        { "name", new AttributeValue { S = data[3] } },
                        { "timestamp", new AttributeValue { S = Timestamp() } },
                    }
                    };

                    dbClient.PutItem(request);
                }

            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds textLength characters with codes from LowByte up to HighByte minus one, since
        /// Random.Next excludes its upper bound.
        /// </summary>
        private string RandomText(int textLength, byte LowByte, byte HighByte)
        {
            string s = string.Empty;
            Random random = new Random();
            for (int i = 0; i < textLength; ++i)
            {
                s += ((char)random.Next(LowByte, HighByte)).ToString();
            }
            return s;
        }

        //Get proper unix timestamp
        private string Timestamp()
        {
            string unixTimeStampInString = ((int)(System.DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            return unixTimeStampInString;
        }

        /// <summary>
        /// POSTs message with the given content type and a 10-second timeout and returns the whole
        /// response body. Any failure, including a timeout or an error status, returns the literal
        /// Failed, which setKeys checks for.
        /// </summary>
        public string getKeys(string url, byte[] message, string type)
        {
            try
            {
                //making the webrequest
                var webRequest = (HttpWebRequest)WebRequest.Create(url);

                webRequest.Method = "POST";
                webRequest.ContentType = type;
                webRequest.ContentLength = message.Length;
                webRequest.Timeout = 10000;

                //grabbing the request stream then writing to it and then closing it
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(message, 0, message.Length);
                }

                //creating our response and reading from it
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    return result;
                }
            }
            catch
            {
                return "Failed";
            }
        }
    }
}
