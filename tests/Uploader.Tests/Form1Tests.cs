/*
 * Drives Form1 through its controls against a database seeded with three FTP servers and a local
 * FTP server. The tests check the server lists, the HLS conversion and upload, the links shown and
 * the messages raised. Servers is an xUnit collection fixture, so both processes start once for
 * all tests in the servers collection and stop when it is disposed. Each test passes
 * FormDriver.Run an action on the form, a condition on the messages seen so far and optionally a
 * reader of controls, then checks the messages returned.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Uploader.Tests
{
    /// <summary>
    /// The database stand-in, seeded with three servers, and the FTP server they name; the third
    /// server's user may make folders but not store files.
    /// </summary>
    public class Servers : IDisposable
    {
        /// <summary>
        /// The FTP server serves this folder, and the tests look for uploaded files under it.
        /// </summary>
        public readonly string FtpRoot = Services.TempDir();
        readonly Process database, ftp;

        public Servers()
        {
            // Each seed row gives a name, an FTP URL, a user, a password and a base URL for links.
            // Second points into the second subfolder, and Third logs in as the folders user.
            string seed = Path.Combine(Services.TempDir(), "ftp.csv");
            File.WriteAllText(seed, "NameOfFtp,server,username,password,Baseurl\n" +
                "First,ftp://127.0.0.1:2122,tester,secret,http://media.test/first\n" +
                "Second,ftp://127.0.0.1:2122/second,tester,secret,http://media.test/second\n" +
                "Third,ftp://127.0.0.1:2122,folders,secret,http://media.test/third\n");
            // Created up front so that uploads through Second's URL have a folder to enter.
            Directory.CreateDirectory(Path.Combine(FtpRoot, "second"));
            // Services.Start blocks until the port accepts connections, so both servers are ready
            // before any form loads.
            database = Services.Start("python3", "stubs/tds_server.py 14331 src/MediaDb.sql " + seed, 14331);
            ftp = Services.Start("/usr/bin/python3", "tests/Uploader.Tests/ftp_server.py 2122 " + FtpRoot + " tester:secret:elradfmwMT folders:secret:elrm", 2122);
        }

        public void Dispose()
        {
            Services.Stop(database);
            Services.Stop(ftp);
        }
    }

    /// <summary>
    /// Binds Servers to the servers collection, so every class marked with that collection shares
    /// one instance, created before its first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }

    [Collection("servers")]
    public class Form1Tests
    {
        /// <summary>
        /// Compared verbatim with the form's messages: Converted follows a successful BtnConvert
        /// and Uploaded follows a successful BtnUpload.
        /// </summary>
        const string Converted = "فیلم با موفقیت به سرور منتقل شد";
        const string Uploaded = "فیلم با موفقیت انتقال داده شد";
        readonly Servers servers;

        public Form1Tests(Servers servers)
        {
            this.servers = servers;
        }

        static void Click(Form1 form, string button)
        {
            FormDriver.Get<Button>(form, button).PerformClick();
        }

        [Fact]
        public void LoadListsTheServersOfTheFtpTable()
        {
            string[] names = null, names2 = null;
            DataRowView second = null;
            // The condition seen => true stops waiting at once, so only messages raised during
            // load are returned. The reader then inspects both combo boxes.
            var messages = FormDriver.Run(form => { }, seen => true, form =>
            {
                var box = FormDriver.Get<ComboBox>(form, "CbFtp");
                // GetItemText gives each row's display text, which the check expects to be the
                // NameOfFtp column.
                names = box.Items.Cast<DataRowView>().Select(row => box.GetItemText(row)).ToArray();
                var box2 = FormDriver.Get<ComboBox>(form, "CbFtp2");
                names2 = box2.Items.Cast<DataRowView>().Select(row => box2.GetItemText(row)).ToArray();
                // Selecting index 1 lets the test read every column of the Second row through
                // SelectedItem.
                box.SelectedIndex = 1;
                second = (DataRowView)box.SelectedItem;
            });

            Assert.Empty(messages);
            Assert.Equal(new[] { "First", "Second", "Third" }, names);
            Assert.Equal(names, names2);
            Assert.Equal("ftp://127.0.0.1:2122/second", second["server"]);
            Assert.Equal("tester", second["username"]);
            Assert.Equal("secret", second["password"]);
            Assert.Equal("http://media.test/second", second["Baseurl"]);
        }

        [Fact]
        public void ConvertMakesHlsAndUploadsEveryFile()
        {
            string dir = Services.TempDir(), video = Path.Combine(dir, "clip.mp4"), link = null;
            // Builds a real three-second H.264/AAC clip with ffmpeg, so the conversion has valid
            // input.
            Process.Start("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=3:size=160x120:rate=10 -f lavfi -i sine=duration=3 -c:v libx264 -c:a aac -shortest " + video).WaitForExit();

            var messages = FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddress").Text = video;
                // CbFtp is left at its default, which the link check shows to be the first server.
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0, form => link = FormDriver.Get<TextBox>(form, "TxtLink").Text);

            Assert.Equal(new[] { Converted }, messages);
            // Conversion writes its output into exactly one new folder next to the video, named
            // clip_ plus 14 digits. A folder with the same name appears at the FTP root.
            string folder = Path.GetFileName(Directory.GetDirectories(dir).Single());
            Assert.Matches(@"^clip_\d{14}$", folder);
            string[] uploaded = Directory.GetFiles(Path.Combine(servers.FtpRoot, folder)).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            // Every local output file, meaning the playlist and its .ts segments, must appear on
            // the server under the same name.
            Assert.Equal(Directory.GetFiles(Path.Combine(dir, folder)).Select(Path.GetFileName).OrderBy(n => n), uploaded);
            Assert.Contains("clip.m3u8", uploaded);
            Assert.Contains(uploaded, name => name.EndsWith(".ts"));
            // The link joins the server's Baseurl, the folder name and the playlist name.
            Assert.Equal("http://media.test/first/" + folder + "/clip.m3u8", link);

            // A file the server refuses stops the upload with its error, and no link is given.
            File.Copy(video, video = Path.Combine(dir, "refused.mp4"));
            // Index 2 selects Third, whose user cannot store files, so the upload fails after
            // conversion.
            messages = FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddress").Text = video;
                FormDriver.Get<ComboBox>(form, "CbFtp").SelectedIndex = 2;
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0, form => link = FormDriver.Get<TextBox>(form, "TxtLink").Text);

            // The error is the only message shown, so Converted is not raised.
            Assert.StartsWith("Error: ", Assert.Single(messages));
            // TxtLink is left empty after a failed run.
            Assert.Equal("", link);
        }

        [Fact]
        public void UploadHlsSendsThePlaylistAndItsSegments()
        {
            string dir = Services.TempDir(), playlist = Path.Combine(dir, "show.m3u8"), link = null;
            // The playlist names two segments. notes.txt sits beside them to show that files not
            // named in the playlist are not sent.
            File.WriteAllText(playlist, "#EXTM3U\n#EXTINF:2,\nshow0.ts\n#EXTINF:2,\nshow1.ts\n");
            File.WriteAllBytes(Path.Combine(dir, "show0.ts"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(dir, "show1.ts"), new byte[] { 4, 5 });
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a segment");

            var messages = FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddressHls").Text = playlist;
                // Index 1 selects Second, so the files go under its second folder, in a subfolder
                // named after the playlist without its extension.
                FormDriver.Get<ComboBox>(form, "CbFtp2").SelectedIndex = 1;
                Click(form, "BtnUpload");
            }, seen => seen.Count > 0, form => link = FormDriver.Get<TextBox>(form, "TxtLink2").Text);

            Assert.Equal(new[] { Uploaded }, messages);
            string target = Path.Combine(servers.FtpRoot, "second", "show");
            Assert.Equal(new[] { "show.m3u8", "show0.ts", "show1.ts" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            // Contents are compared as well as names, so the segment bytes must arrive unchanged.
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(target, "show1.ts")));
            // The link is Second's Baseurl, then the playlist folder, then the playlist name.
            Assert.Equal("http://media.test/second/show/show.m3u8", link);
        }

        [Fact]
        public void ChecksShowTheirMessages()
        {
            string dir = Services.TempDir(), video = Path.Combine(dir, "unconverted.mp4");
            File.WriteAllText(video, "not converted");

            // A missing input file is reported before the server choice is checked.
            Assert.Equal(new[] { "File not found!" }, FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddress").Text = Path.Combine(dir, "missing.mp4");
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0));

            Assert.Equal(new[] { "لطفا سرور را انتخاب نمایید" }, FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddress").Text = video;
                // With no server selected, the form refuses to start even though the file exists.
                FormDriver.Get<ComboBox>(form, "CbFtp").SelectedIndex = -1;
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0));

            // Each run that reaches the FTP server has its own name, as one with a name taken within
            // the same second would find its FTP folder there.
            string broken = Path.Combine(dir, "broken.mp4");
            File.Copy(video, broken);
            // A text file given the .mp4 extension makes ffmpeg fail, and ffmpeg's error text
            // reaches the message.
            Assert.Contains("Invalid data found", Assert.Single(FormDriver.Run(form =>
            {
                FormDriver.Get<Label>(form, "LblAddress").Text = broken;
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0)));

            Assert.Equal(new[] { "فایل ffmpeg پیدا نشد" }, FormDriver.Run(form =>
            {
                // Setting the private executableFolder field to an empty folder makes the ffmpeg
                // lookup fail.
                typeof(Form1).GetField("executableFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, Services.TempDir());
                FormDriver.Get<Label>(form, "LblAddress").Text = video;
                Click(form, "BtnConvert");
            }, seen => seen.Count > 0));

            Assert.Equal(new[] { "فایل HLS وجود ندارد." }, FormDriver.Run(form =>
            {
                // A missing playlist is reported without contacting the server.
                FormDriver.Get<Label>(form, "LblAddressHls").Text = Path.Combine(dir, "missing.m3u8");
                Click(form, "BtnUpload");
            }, seen => seen.Count > 0));
        }
    }

    /// <summary>
    /// Runs outside the servers collection, so it gets no Servers fixture and expects the database
    /// to be unreachable.
    /// </summary>
    public class Form1WithoutDatabaseTests
    {
        [Fact]
        public void AnUnreachableDatabaseShowsTheErrorAndLeavesTheListsEmpty()
        {
            int items = -1;
            // Sums the item counts of both combo boxes. The starting value of -1 makes the check
            // fail if the reader never ran.
            var messages = FormDriver.Run(form => { }, seen => true, form => items = FormDriver.Get<ComboBox>(form, "CbFtp").Items.Count + FormDriver.Get<ComboBox>(form, "CbFtp2").Items.Count);

            Assert.StartsWith("Error: ", Assert.Single(messages));
            Assert.Equal(0, items);
        }
    }
}
