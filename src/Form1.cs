/*
 * Converts a chosen video to HLS with an ffmpeg.exe found under the application folder and uploads
 * the result to an FTP server, or uploads an existing HLS playlist and its segments, and in both
 * cases shows the public link. On Load, the server list is read from the ftp table of a SQL Server
 * database into one DataTable bound to two combo boxes. Every later step reads the server address,
 * credentials and base URL from the selected row. The convert button creates a timestamped local
 * folder and a matching FTP folder, runs ffmpeg off the UI thread into that folder, then uploads
 * every file in it. The upload button names the FTP folder after the playlist and uploads the
 * playlist followed by the .ts files beside it.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Uploader
{
    public class Form1 : Form
    {
        public Form1()
        {
            // The controls exist after this call, but the FTP server list is filled only when Load
            // fires.
            InitializeComponent();
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "Video Files (*.mp4;*.avi;*.mkv)|*.mp4;*.avi;*.mkv";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The label text is the only place the chosen path is kept; BtnConvert_Click reads
                // it back from here.
                LblAddress.Text = dialog.FileName;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            FtpForm();
        }
        /// <summary>
        /// Wires CbFtp's selection handler, which the designer code does not, then loads the server
        /// list into the bound combo boxes.
        /// </summary>
        private void FtpForm()
        {
            CbFtp.SelectedIndexChanged += new EventHandler(CbFtp_SelectedIndexChanged);
            // Adding CbFtp1 to the form's own Controls moves it out of groupBox1, since a control
            // has one parent; its Location is then measured from the form.
            Controls.Add(CbFtp1);

            LoadFtpData();

        }
        private void LoadFtpData()
        {
            // The MediaDb connection string comes from the application's config file; the selected
            // columns are the names the handlers later read from the selected row.
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MediaDb"].ConnectionString;
            string query = "SELECT NameOfFtp, server, username, password, Baseurl FROM ftp";

            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(query, connection))
                    {
                        // Fill appends rows to the shared ftpTable field; the form calls this
                        // once, from Load, so the list is built a single time.
                        dataAdapter.Fill(ftpTable);

                        // Both combo boxes bind the same table and show and return NameOfFtp; the
                        // other columns are reached by casting SelectedItem to DataRowView.
                        CbFtp.DataSource = ftpTable;
                        CbFtp.DisplayMember = "NameOfFtp";
                        CbFtp.ValueMember = "NameOfFtp";


                        CbFtp2.DataSource = ftpTable;
                        CbFtp2.DisplayMember = "NameOfFtp";
                        CbFtp2.ValueMember = "NameOfFtp";


                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the combo boxes stay empty, so both buttons later stop at their
                // "select a server" message.
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private async void BtnConvert_Click(object sender, EventArgs e)
        {
            // The path chosen in BtnBrowse_Click is read back from the label; with nothing chosen
            // the label is empty and File.Exists returns false.
            string filePath = LblAddress.Text;
            if (!File.Exists(filePath))
            {
                MessageBox.Show("File not found!");
                return;
            }

            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string directoryPath = Path.GetDirectoryName(filePath);
            string dateTimeString = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The name is the file name plus a 14-digit timestamp, e.g. "movie" becomes "movie_"
            // followed by the digits. The same name is used for the local folder, the FTP folder
            // and the link. Two runs within the same second get the same name, and the second stops
            // because the FTP folder already exists.
            string folderName = fileName + "_" + dateTimeString;
            string newFolderPath = Path.Combine(directoryPath, folderName);
            // A failure here is reported but does not stop the run; ConvertToHLS creates the
            // folder again if it is still missing.
            try
            {
                Directory.CreateDirectory(newFolderPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }

            // The server check comes after the local folder is made, so a run stopped here leaves
            // that empty folder behind.
            if (CbFtp.SelectedIndex >= 0)
            {
                DataRowView selectedRow = (DataRowView)CbFtp.SelectedItem;
                string ftpServer = selectedRow["server"].ToString();
                string ftpUsername = selectedRow["username"].ToString();
                string ftpPassword = selectedRow["password"].ToString();
                string ftpDirectoryUrl = ftpServer + "/" + folderName;

                try
                {

                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpDirectoryUrl);
                    request.Method = WebRequestMethods.Ftp.MakeDirectory;
                    request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
                    // GetResponse sends the make-directory command; a refusal, such as an existing
                    // folder, throws and ends the run before any conversion.
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {


                    }


                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error creating FTP folder: " + ex.Message);
                    return;
                }
            }
            else
            {
                MessageBox.Show("لطفا سرور را انتخاب نمایید");
                return;
            }

            // ffmpeg.exe is looked up on every click by searching the application folder and all
            // its subfolders.
            string ffmpegExePath = SearchForFFmpeg(executableFolder);
            if (!string.IsNullOrEmpty(ffmpegExePath))
            {
                try
                {
                    await ConvertToHLS(filePath, newFolderPath, ffmpegExePath);


                    // This playlist name matches the one ConvertToHLS passes to ffmpeg, so the
                    // link points at the file ffmpeg wrote.
                    string filename = Path.GetFileNameWithoutExtension(filePath) + ".m3u8";
                    // A nonzero ffmpeg exit throws from ConvertToHLS into the catch below, so this
                    // upload only runs after a clean exit.
                    await UploadFilesToFTP(newFolderPath, folderName, filename);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message);
                }

            }
            else
            {
                MessageBox.Show("فایل ffmpeg پیدا نشد");
            }

        }

        /// <summary>
        /// Runs ffmpeg on a thread-pool thread and completes when it exits, throwing with ffmpeg's
        /// last error line on a nonzero exit code; the status label is set first, on the caller's
        /// thread.
        /// </summary>
        private async Task ConvertToHLS(string inputFilePath, string newFolderPath, string ffmpegExePath)
        {
            LblConvertToHls.Text = "در حال تبدیل فایل . . .  ";
            if (!Directory.Exists(newFolderPath))
            {
                Directory.CreateDirectory(newFolderPath);
            }

            // ffmpeg writes the playlist here and its segment files beside it, and
            // UploadFilesToFTP later sends everything in this folder.
            string hlsOutputPath = Path.Combine(newFolderPath, Path.GetFileNameWithoutExtension(inputFilePath) + ".m3u8");

            await Task.Run(() =>
            {
                // Video is encoded with libx264 and audio with aac; -hls_list_size 0 keeps every
                // segment in the playlist instead of a sliding window, so the playlist covers the
                // whole video.
                var ffmpegProcessInfo = new ProcessStartInfo
                {
                    FileName = ffmpegExePath,
                    Arguments = $"-i \"{inputFilePath}\" -c:v libx264 -threads 16 -c:a aac -strict -2 -f hls -hls_list_size 0 \"{hlsOutputPath}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (var ffmpegProcess = Process.Start(ffmpegProcessInfo))
                {
                    string output = "";
                    string errors = "";

                    // These handlers run on other threads as lines arrive, each line appended with
                    // a newline; the null Data that marks the end of a stream is skipped.
                    ffmpegProcess.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            output += e.Data + Environment.NewLine;
                        }
                    };

                    ffmpegProcess.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            errors += e.Data + Environment.NewLine;
                        }
                    };

                    // Both redirected streams are read asynchronously so that neither pipe fills
                    // up and blocks ffmpeg, which writes its progress to standard error.
                    ffmpegProcess.BeginOutputReadLine();
                    ffmpegProcess.BeginErrorReadLine();

                    // The parameterless WaitForExit also waits for the asynchronous readers to
                    // finish, so errors is complete when the exit code is checked.
                    ffmpegProcess.WaitForExit();
                    // A failed conversion stops here, so nothing is uploaded. ffmpeg ends its error
                    // output with the reason it stopped.
                    if (ffmpegProcess.ExitCode != 0)
                    {
                        // Trim drops the final newline before splitting, e.g. "a\r\nb\r\n" becomes
                        // "a\r\nb", splits into "a\r" and "b", and "b" is thrown; empty error
                        // output gives one empty line and an empty message.
                        string[] lines = errors.Trim().Split('\n');
                        // The exception leaves Task.Run through the await and is shown by the
                        // catch in BtnConvert_Click.
                        throw new Exception(lines[lines.Length - 1]);
                    }

                }
            });
        }

        private string SearchForFFmpeg(string startDirectory)
        {
            try
            {
                // Subfolders are searched too, and the first path returned is used; an unreadable
                // subfolder makes GetFiles throw, which ends the whole search.
                string[] files = Directory.GetFiles(startDirectory, "ffmpeg.exe", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    return file;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while searching for ffmpeg.exe: " + ex.Message);
            }
            // Null means not found or failed; either way BtnConvert_Click then shows its
            // ffmpeg-not-found message, after any error shown above.
            return null;
        }

        /// <summary>
        /// Uploads every file in the local folder to the FTP folder of the same name, then shows
        /// the link to the playlist. A failed request throws out to BtnConvert_Click's catch, which
        /// leaves the remaining files unsent and shows no link.
        /// </summary>
        private async Task UploadFilesToFTP(string localFolderPath, string ftpFolderPath, string filename)
        {
            LblConvertToHls.Text = "در حال انتقال فایل به سرور . . .  ";
            // Only the top level of the folder is listed, which is where ffmpeg wrote the playlist
            // and segments.
            string[] files = Directory.GetFiles(localFolderPath);

            // خوندن اطلاعات سرور انتخاب شده از Ds
            DataRowView selectedRow = (DataRowView)CbFtp.SelectedItem;

            // The server row is read again here from CbFtp's current selection rather than passed
            // in from BtnConvert_Click.
            string ftpServer = selectedRow["server"].ToString();
            string ftpUsername = selectedRow["username"].ToString();
            string ftpPassword = selectedRow["password"].ToString();
            // The query returns this column as Baseurl; the lookup still finds it because
            // DataTable matches column names without regard to case.
            string BaseUrl = selectedRow["BaseUrl"].ToString();
            //مقدار دهی شروع این نوار پیشرفت با مقدار صفر
            progressBar1.Value = 0;
            // With a playlist and nine segments, ten files give Maximum 11; the loop leaves Value
            // at 10, and the bar fills only when the link is set.
            foreach (string filePath in files)
            {
                //مقدار حداکثر بودن نوار پیشرفت به تعداد فایل ها
                progressBar1.Maximum = files.Length+1 ;
                string fileName = Path.GetFileName(filePath);
                // ftpFolderPath is only the folder name here, so each file lands at
                // server/folder/file inside the folder BtnConvert_Click created.
                string ftpFileUrl = $"{ftpServer}/{ftpFolderPath}/{fileName}";

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFileUrl);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                byte[] fileContents;
                // Each file is read whole into memory before the request stream is opened.
                using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    fileContents = new byte[sourceStream.Length];
                    await sourceStream.ReadAsync(fileContents, 0, fileContents.Length);
                }

                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(fileContents, 0, fileContents.Length);
                }

                // The transfer is confirmed only by this response; a rejected upload throws here.
                using (FtpWebResponse response = (FtpWebResponse)await request.GetResponseAsync())
                {
                    Console.WriteLine("Upload File Complete, status " + response.StatusDescription);
                }
                //اضافه شدن یک به نوار پیشرفت هر بار که یک فایل کامل ارسال میشود
                progressBar1.Value+=1;
            }


            // For folder movie_ plus stamp and playlist movie.m3u8, the link is BaseUrl followed
            // by /movie_<stamp>/movie.m3u8.
            TxtLink.Text = BaseUrl + "/" + ftpFolderPath + "/" + filename;
            LblConvertToHls.Text = "انجام شد.";
            //مقدار صد درصد برای نوار پیشرفت
            progressBar1.Value = progressBar1.Maximum;
            MessageBox.Show("فیلم با موفقیت به سرور منتقل شد");
        }




        private void BtnBrowseHls_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "M3U8 Files (*.m3u8)|*.m3u8";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // BtnUpload_Click reads this label's text as the playlist path.
                LblAddressHls.Text = dialog.FileName;
            }
        }

        private void CbFtp_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (CbFtp.SelectedIndex >= 0)
            {
                DataRowView tmpCbItem = (DataRowView)CbFtp.SelectedItem;
                string NameOfFtp = tmpCbItem["NameOfFtp"].ToString();
                string server = tmpCbItem["server"].ToString();
                string username = tmpCbItem["username"].ToString();
                string password = tmpCbItem["password"].ToString();
                string Baseurl = tmpCbItem["BaseUrl"].ToString();
            }
        }

        private void CbFtp1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CbFtp.SelectedIndex >= 0)
            {
                DataRowView tmpCbItem = (DataRowView)CbFtp.SelectedItem;
                string NameOfFtp = tmpCbItem["NameOfFtp"].ToString();
                string server = tmpCbItem["server"].ToString();
                string username = tmpCbItem["username"].ToString();
                string password = tmpCbItem["password"].ToString();
                string Baseurl = tmpCbItem["BaseUrl"].ToString();
            }
        }

        private void CbFtp2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CbFtp2.SelectedIndex >= 0)
            {
                DataRowView tmpCbItem = (DataRowView)CbFtp.SelectedItem;
                string NameOfFtp = tmpCbItem["NameOfFtp"].ToString();
                string server = tmpCbItem["server"].ToString();
                string username = tmpCbItem["username"].ToString();
                string password = tmpCbItem["password"].ToString();
                string Baseurl = tmpCbItem["BaseUrl"].ToString();
            }
        }
        /// <summary>
        /// This runs synchronously on the UI thread, so the form does not repaint during the
        /// uploads. With no row selected it asks for a server before the file check.
        /// </summary>
        private void BtnUpload_Click(object sender, EventArgs e)
        {
            if (CbFtp2.SelectedIndex < 0)
            {
                MessageBox.Show("لطفا سرور را انتخاب نمایید");
                return;
            }
            DataRowView selectedRow = (DataRowView)CbFtp2.SelectedItem;
            string ftpServerName = selectedRow["NameOfFtp"].ToString();
            string ftpServer = selectedRow["server"].ToString();
            string ftpUsername = selectedRow["username"].ToString();
            string ftpPassword = selectedRow["password"].ToString();
            string BaseUrl = selectedRow["BaseUrl"].ToString();

            string m3u8FilePath = LblAddressHls.Text;
            if (string.IsNullOrEmpty(m3u8FilePath) || !File.Exists(m3u8FilePath))
            {
                MessageBox.Show("فایل HLS وجود ندارد.");
                return;
            }

            // The FTP folder is named after the playlist, e.g. movie.m3u8 gives folder movie, so
            // playlists with the same name share one server folder.
            string m3u8FolderName = Path.GetFileNameWithoutExtension(m3u8FilePath);
            string ftpFolderPath = ftpServer + "/" + m3u8FolderName;
            // Errors from this call are swallowed, so an existing folder is simply reused for the
            // uploads below.
            CreateFtpDirectory(ftpFolderPath, ftpUsername, ftpPassword);

            //مقدار دهی نواز پیشرفت صفر
            progressBar.Value = 0;
            // Upload m3u8 file
            bool uploaded = UploadFileToFtp(m3u8FilePath, ftpFolderPath + "/" + Path.GetFileName(m3u8FilePath), ftpUsername, ftpPassword);
            //یک واحد به نوار پیشرفت اضافه شدن 
            progressBar.Value += 1;
            // Upload all .ts files
            string m3u8FolderPath = Path.GetDirectoryName(m3u8FilePath);
            // Only .ts files in the playlist's own directory are sent, whether or not the playlist
            // lists them.
            string[] tsFiles = Directory.GetFiles(m3u8FolderPath, "*.ts");
            //مقدار حداکثر بودن نوار پیشرفت به تعداد فایل های
            // و یکدرصد ارسال فایل در سایپت
            progressBar.Maximum = tsFiles.Length+1; // یک واحد از فایل 
            // The step added for the playlist is discarded here; with five .ts files, Maximum is
            // 6, the loop leaves Value at 5, and success sets it to 6.
            progressBar.Value = 0;
                foreach (string tsFile in tsFiles)
            {
                // The compound &= always calls UploadFileToFtp, so the remaining files are still
                // sent after a failure and only the false result is kept.
                uploaded &= UploadFileToFtp(tsFile, ftpFolderPath + "/" + Path.GetFileName(tsFile), ftpUsername, ftpPassword);
                //یک واحد به نوار پیشرفت اضافه شدن 
                progressBar.Value += 1;
            }
            // Each failed file has shown its message; no link or success follows.
            if (!uploaded)
            {
                return;
            }

            string filename = Path.GetFileName(m3u8FilePath);
            // For movie.m3u8 the link is BaseUrl followed by /movie/movie.m3u8.
            TxtLink2.Text = BaseUrl + "/" + m3u8FolderName + "/" + filename;
            progressBar.Value = progressBar.Maximum;
            MessageBox.Show("فیلم با موفقیت انتقال داده شد");
        }
        /// <summary>
        /// Gives the caller no result; if the folder could not be made for a reason other than
        /// already existing, the uploads that follow fail and report it.
        /// </summary>
        private void CreateFtpDirectory(string ftpFolderPath, string username, string password)
        {
            try
            {
                // ftpFolderPath is a full URL here, server plus folder name, unlike in
                // UploadFilesToFTP, where it is only the folder name.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFolderPath);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.Credentials = new NetworkCredential(username, password);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (Exception)
            {
                // در صورت وجود پوشه روی سرور یا اشکال روی سرور
            }
        }
        /// <summary>
        /// The whole file is read into memory. A failure shows one message for that file and returns
        /// false, and the caller moves on to the next.
        /// </summary>
        private bool UploadFileToFtp(string localFilePath, string ftpFilePath, string username, string password)
        {
            try
            {
                // ftpFilePath is a full ftp URL that ends in the file name.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFilePath);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(username, password);

                byte[] fileContent = File.ReadAllBytes(localFilePath);
                request.ContentLength = fileContent.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(fileContent, 0, fileContent.Length);
                }

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در ارسال فایل به سرور FTP: " + ex.Message);
                return false;
            }
        }





        /// <summary>
        /// components stays null unless the designer adds non-control components; the controls
        /// themselves are disposed by base.Dispose as children of the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds two sections laid out right to left: groupBox1 for convert-and-upload and
        /// groupBox2 for uploading an existing playlist. It also hooks Load and the selection
        /// handlers of CbFtp1 and CbFtp2.
        /// </summary>
        private void InitializeComponent()
        {
            this.BtnBrowse = new System.Windows.Forms.Button();
            this.LblAddress = new System.Windows.Forms.Label();
            this.BtnConvert = new System.Windows.Forms.Button();
            this.LblConvertToHls = new System.Windows.Forms.Label();
            this.TxtLink = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.CbFtp = new System.Windows.Forms.ComboBox();
            this.CbFtp1 = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.CbFtp2 = new System.Windows.Forms.ComboBox();
            this.LblUpload = new System.Windows.Forms.Label();
            this.LblAddressHls = new System.Windows.Forms.Label();
            this.TxtLink2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.BtnUpload = new System.Windows.Forms.Button();
            this.BtnBrowseHls = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // BtnBrowse
            // 
            this.BtnBrowse.Location = new System.Drawing.Point(6, 40);
            this.BtnBrowse.Margin = new System.Windows.Forms.Padding(4);
            this.BtnBrowse.Name = "BtnBrowse";
            this.BtnBrowse.Size = new System.Drawing.Size(589, 38);
            this.BtnBrowse.TabIndex = 0;
            this.BtnBrowse.Text = "mp4 انتخاب فیلم";
            this.BtnBrowse.UseVisualStyleBackColor = true;
            this.BtnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // LblAddress
            // 
            this.LblAddress.AutoSize = true;
            this.LblAddress.Location = new System.Drawing.Point(6, 82);
            this.LblAddress.Name = "LblAddress";
            this.LblAddress.Size = new System.Drawing.Size(0, 23);
            this.LblAddress.TabIndex = 1;
            // 
            // BtnConvert
            // 
            this.BtnConvert.Font = new System.Drawing.Font("B Nazanin", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.BtnConvert.Location = new System.Drawing.Point(5, 173);
            this.BtnConvert.Margin = new System.Windows.Forms.Padding(4);
            this.BtnConvert.Name = "BtnConvert";
            this.BtnConvert.Size = new System.Drawing.Size(590, 34);
            this.BtnConvert.TabIndex = 2;
            this.BtnConvert.Text = "تبدیل و ارسال به سرور";
            this.BtnConvert.UseVisualStyleBackColor = true;
            this.BtnConvert.Click += new System.EventHandler(this.BtnConvert_Click);
            // 
            // LblConvertToHls
            // 
            this.LblConvertToHls.AutoSize = true;
            this.LblConvertToHls.Location = new System.Drawing.Point(5, 290);
            this.LblConvertToHls.Name = "LblConvertToHls";
            this.LblConvertToHls.Size = new System.Drawing.Size(0, 23);
            this.LblConvertToHls.TabIndex = 4;
            // 
            // TxtLink
            // 
            this.TxtLink.Location = new System.Drawing.Point(6, 217);
            this.TxtLink.Multiline = true;
            this.TxtLink.Name = "TxtLink";
            this.TxtLink.Size = new System.Drawing.Size(506, 66);
            this.TxtLink.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(518, 140);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 23);
            this.label1.TabIndex = 6;
            this.label1.Text = "آدرس سرور";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(525, 238);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 23);
            this.label2.TabIndex = 7;
            this.label2.Text = "لینک فیلم";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.CbFtp);
            this.groupBox1.Controls.Add(this.CbFtp1);
            this.groupBox1.Controls.Add(this.TxtLink);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.BtnBrowse);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.LblAddress);
            this.groupBox1.Controls.Add(this.BtnConvert);
            this.groupBox1.Controls.Add(this.LblConvertToHls);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupBox1.Size = new System.Drawing.Size(609, 352);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "تبدیل فیلم و آپلود در سرور";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(7, 332);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(506, 14);
            this.progressBar1.TabIndex = 17;
            // 
            // CbFtp
            // 
            this.CbFtp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbFtp.FormattingEnabled = true;
            this.CbFtp.Location = new System.Drawing.Point(361, 132);
            this.CbFtp.Name = "CbFtp";
            this.CbFtp.Size = new System.Drawing.Size(151, 29);
            this.CbFtp.TabIndex = 10;
            // 
            // CbFtp1
            // 
            this.CbFtp1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbFtp1.FormattingEnabled = true;
            this.CbFtp1.Location = new System.Drawing.Point(204, 132);
            this.CbFtp1.Name = "CbFtp1";
            this.CbFtp1.Size = new System.Drawing.Size(151, 29);
            this.CbFtp1.TabIndex = 9;
            this.CbFtp1.SelectedIndexChanged += new System.EventHandler(this.CbFtp1_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.progressBar);
            this.groupBox2.Controls.Add(this.CbFtp2);
            this.groupBox2.Controls.Add(this.LblUpload);
            this.groupBox2.Controls.Add(this.LblAddressHls);
            this.groupBox2.Controls.Add(this.TxtLink2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.BtnUpload);
            this.groupBox2.Controls.Add(this.BtnBrowseHls);
            this.groupBox2.Location = new System.Drawing.Point(12, 370);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupBox2.Size = new System.Drawing.Size(608, 300);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "آپلود در سرور";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(7, 279);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(506, 14);
            this.progressBar.TabIndex = 16;
            // 
            // CbFtp2
            // 
            this.CbFtp2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbFtp2.FormattingEnabled = true;
            this.CbFtp2.Location = new System.Drawing.Point(375, 108);
            this.CbFtp2.Name = "CbFtp2";
            this.CbFtp2.Size = new System.Drawing.Size(137, 29);
            this.CbFtp2.TabIndex = 15;
            this.CbFtp2.SelectedIndexChanged += new System.EventHandler(this.CbFtp2_SelectedIndexChanged);
            // 
            // LblUpload
            // 
            this.LblUpload.AutoSize = true;
            this.LblUpload.Location = new System.Drawing.Point(7, 267);
            this.LblUpload.Name = "LblUpload";
            this.LblUpload.Size = new System.Drawing.Size(0, 23);
            this.LblUpload.TabIndex = 14;
            // 
            // LblAddressHls
            // 
            this.LblAddressHls.AutoSize = true;
            this.LblAddressHls.Location = new System.Drawing.Point(7, 76);
            this.LblAddressHls.Name = "LblAddressHls";
            this.LblAddressHls.Size = new System.Drawing.Size(0, 23);
            this.LblAddressHls.TabIndex = 13;
            // 
            // TxtLink2
            // 
            this.TxtLink2.Location = new System.Drawing.Point(7, 193);
            this.TxtLink2.Multiline = true;
            this.TxtLink2.Name = "TxtLink2";
            this.TxtLink2.Size = new System.Drawing.Size(506, 66);
            this.TxtLink2.TabIndex = 10;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(526, 214);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 23);
            this.label3.TabIndex = 12;
            this.label3.Text = "لینک فیلم";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(519, 116);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 23);
            this.label4.TabIndex = 11;
            this.label4.Text = "آدرس سرور";
            // 
            // BtnUpload
            // 
            this.BtnUpload.Font = new System.Drawing.Font("B Nazanin", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.BtnUpload.Location = new System.Drawing.Point(6, 149);
            this.BtnUpload.Margin = new System.Windows.Forms.Padding(4);
            this.BtnUpload.Name = "BtnUpload";
            this.BtnUpload.Size = new System.Drawing.Size(590, 34);
            this.BtnUpload.TabIndex = 8;
            this.BtnUpload.Text = "ارسال به سرور";
            this.BtnUpload.UseVisualStyleBackColor = true;
            this.BtnUpload.Click += new System.EventHandler(this.BtnUpload_Click);
            // 
            // BtnBrowseHls
            // 
            this.BtnBrowseHls.Location = new System.Drawing.Point(7, 34);
            this.BtnBrowseHls.Margin = new System.Windows.Forms.Padding(4);
            this.BtnBrowseHls.Name = "BtnBrowseHls";
            this.BtnBrowseHls.Size = new System.Drawing.Size(589, 38);
            this.BtnBrowseHls.TabIndex = 1;
            this.BtnBrowseHls.Text = "HLS انتخاب فیلم";
            this.BtnBrowseHls.UseVisualStyleBackColor = true;
            this.BtnBrowseHls.Click += new System.EventHandler(this.BtnBrowseHls_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 681);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("B Nazanin", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Convertor & Uploader";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button BtnBrowse;
        private System.Windows.Forms.Label LblAddress;
        private System.Windows.Forms.Button BtnConvert;
        private System.Windows.Forms.Label LblConvertToHls;
        private System.Windows.Forms.Button BtnTest;
        private System.Windows.Forms.TextBox TxtLink;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label LblUpload;
        private System.Windows.Forms.Label LblAddressHls;
        private System.Windows.Forms.TextBox TxtLink2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button BtnUpload;
        private System.Windows.Forms.Button BtnBrowseHls;
        private System.Windows.Forms.ComboBox CbFtp2;
        private System.Windows.Forms.ComboBox CbFtp1;
        private System.Windows.Forms.ComboBox CbFtp;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// One table shared as the data source of CbFtp and CbFtp2, filled by LoadFtpData when the
        /// form loads.
        /// </summary>
        DataTable ftpTable = new DataTable();
        /// <summary>
        /// The application's base directory, taken when the form is constructed, and the root of
        /// the ffmpeg search.
        /// </summary>
        string executableFolder = AppDomain.CurrentDomain.BaseDirectory;
    }
}
