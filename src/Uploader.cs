/*
 * Builds a multipart/form-data POST body from a list of local files and sends it asynchronously,
 * raising script-visible events at each stage so page script can watch, replace or skip parts.
 * SendRequest creates the request and asks for the request stream; RequestStarted then writes each
 * selected file as a part, in list order, adds the closing boundary and asks for the response;
 * OnResponce stores the reply in FinalResponse and raises UploadCompleted. The fields webrequest
 * and streamOut carry one request's state across these callbacks, and every Write helper depends
 * on streamOut being open.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.IO;
using System.Windows.Resources;
using System.Text;

namespace Uploader
{
    /// <summary>
    /// RadUpload Silverlight
    /// </summary>
    [ScriptableType]
    public class Uploader
    {
        #region Fields
        /// <summary>
        /// Set by SendRequest and read by both asynchronous callbacks; set to null once the
        /// response has been handled.
        /// </summary>
        HttpWebRequest webrequest;
        /// <summary>
        /// Open only inside RequestStarted, between EndGetRequestStream and Close; all Write
        /// helpers and StreamFileData write here.
        /// </summary>
        Stream streamOut;
        string finalResponse = string.Empty;
        /// <summary>
        /// Empty means no boundary has been chosen yet; the Boundary getter fills it on first read.
        /// </summary>
        string boundary = string.Empty;
        /// <summary>
        /// Stays null until SelectedFiles is first read.
        /// </summary>
        IList<RadUploadSelectedFile> selectedFiles = null;
        #endregion

        #region Ctor
        /// <summary>
        /// Ctor
        /// </summary>
        public Uploader()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised right before the upload is actually begun. Allows access to the upload destination Stream.
        /// </summary>
        [ScriptableMember]
        public event EventHandler UploadStarted = null;

        /// <summary>
        /// Raised just before a file is written to the upload stream. Applies generally to all files of a multi-file device. Allows modification of any file properties, adding additional file properties and setting a custom header on the output stream.
        /// </summary>
        [ScriptableMember]
        public event EventHandler FileStarted = null;

        /// <summary>
        /// Raised just before a filename to written to the upload stream. Allows providing an alternate name for the file.
        /// </summary>
        [ScriptableMember]
        public event EventHandler StreamFileName = null;

        /// <summary>
        /// Raised just before the content type of the file is written to the upload stream. Used to provide and alternate content type for the file.
        /// </summary>
        [ScriptableMember]
        public event EventHandler StreamContentType = null;

        /// <summary>
        /// Raised just before the content of the file is written to the upload stream. Used to provide alternate content for the file.
        /// </summary>
        [ScriptableMember]
        public event EventHandler StreamFileContent = null;

        /// <summary>
        /// Raised after the file has been written to the upload stream. Used to inspect the file after it has been uploaded.
        /// </summary>
        [ScriptableMember]
        public event EventHandler FileCompleted = null;

        /// <summary>
        /// Raised after the upload stream has been sealed.
        /// Allows access to upload destination response string stream.
        /// </summary>
        [ScriptableMember]
        public event EventHandler UploadCompleted = null;
        #endregion

        #region Properties
        /// <summary>
        /// Files selected for upload
        /// </summary>
        public IList<RadUploadSelectedFile> SelectedFiles
        {
            get
            {
                // Creating the list lazily means ClearFiles, AddFile and the Count check in
                // SendRequest never see null.
                if(null == selectedFiles)
                {
                    selectedFiles = new List<RadUploadSelectedFile>();
                }
                return selectedFiles;
            }
        }

        public string FinalResponse
        {
            get { return finalResponse; }
            set { finalResponse = value; }
        }

        public string Boundary 
        {
            get 
            {
                // Generated once and then reused, so the header set in SendRequest and every
                // boundary line in the body carry the same value: 27 dashes followed by a GUID
                // string. Setting it to null or empty makes the next read generate a fresh one.
                return (string.IsNullOrEmpty(boundary))
                    ? boundary = "---------------------------" + Guid.NewGuid().ToString()
                    : boundary;
            }
            set { boundary = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Clean selected files
        /// </summary>
        public void ClearFiles()
        {
            SelectedFiles.Clear();
        }

        /// <summary>
        /// Add file
        /// </summary>
        /// <param name="file"></param>
        public void AddFile(FileInfo file)
        {
            SelectedFiles.Add(new RadUploadSelectedFile(file));
        }

        /// <summary>
        /// Select files for upload via OpenFileDialog
        /// </summary>
        /// <returns>True if the user clicks the OK button, otherwise False</returns>
        [ScriptableMember]
        public bool SelectFiles()
        {
            // The old list is cleared even if the dialog is then cancelled, leaving no files, so a
            // later SendRequest sends nothing.
            ClearFiles();

            var dialog = new OpenFileDialog() { Multiselect = true };
            // ShowDialog returns a nullable bool; comparing with true counts null as not selected.
            bool selected = true == dialog.ShowDialog();
            if (selected)
            {
                foreach (var file in dialog.Files)
                {
                    AddFile(file);
                }
            }
            return selected;
        }
        #endregion

        #region Requests
        /// <summary>
        /// Send POST request
        /// </summary>
        /// <param name="url">Destination server url</param>
        [ScriptableMember]
        public void SendRequest(string url)
        {
            // With an empty list no request is made, no event is raised and FinalResponse keeps
            // its previous text.
            if (0 < SelectedFiles.Count)
            {
                FinalResponse = "";

                try
                {
                    webrequest = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                    webrequest.Method = "POST";
                    webrequest.ContentType = "multipart/form-data; boundary=" + Boundary;
                    // Returns at once; the body is written later in RequestStarted. The catch
                    // blocks below only cover errors raised while the request is being set up
                    // here.
                    webrequest.BeginGetRequestStream(RequestStarted, this);
                }
                catch (WebException ex)
                {
                    // The stored text is thrown again as a new exception, so the caller sees the
                    // same message that FinalResponse holds; the original exception is not
                    // attached.
                    FinalResponse = string.Format("Web Interface Error: {0}", ex.Message);
                    throw new WebException(FinalResponse);
                }
                catch (Exception ex)
                {
                    FinalResponse = ex.Message;
                    throw new Exception(FinalResponse);
                }
            }
        }
        #endregion

        #region On UploadStarted
        void RequestStarted(IAsyncResult asyncResult)
        {
            streamOut = webrequest.EndGetRequestStream(asyncResult);

            // Handlers get the stream before any boundary is written, so anything they write ends
            // up ahead of the first part. IsProcessed on these arguments is not read.
            OnUploadStarted(new UploadStartedEventArgs(SelectedFiles, streamOut));

            // The index becomes the form field name of each part: the first file is file0, the
            // second file1, and so on.
            for (int num = 0; num < SelectedFiles.Count; num++)
            {
                StreamFile(num, SelectedFiles[num]);
            }
            WriteContentFinalBoundary();
            // The body must be closed before BeginGetResponse so the request is complete when the
            // response is requested.
            streamOut.Close();
            streamOut = null;
            webrequest.BeginGetResponse(OnResponce, this);
        }
        #endregion

        #region On Responce
        void OnResponce(IAsyncResult asyncResult)
        {
            HttpWebResponse webResponse;
            try
            {
                // EndGetResponse signals an error status by throwing; the filter keeps only
                // exceptions that still carry a response and lets others propagate.
                webResponse = webrequest.EndGetResponse(asyncResult) as HttpWebResponse;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status arrives as an exception that still holds the reply.
                webResponse = ex.Response as HttpWebResponse;
            }
            // Any status other than OK replaces the reply body with the status description plus a
            // hint.
            if (HttpStatusCode.OK != webResponse.StatusCode)
            {
                // For any non-OK status the reply body is not read; FinalResponse becomes the
                // status description plus a fixed hint about request size.
                finalResponse = webResponse.StatusDescription + "\r\nProbably the length of the upload request exceeded maximum length allowed for destination site";
            }
            else
            {
                finalResponse = string.Empty;
                using (StreamReader webResponceReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    finalResponse = webResponceReader.ReadToEnd();
                }
            }

            // Only Response is filled here; the file list and stream arguments are null, so
            // handlers must not rely on them.
            OnUploadCompleted(new UploadCompletedEventArgs(null, finalResponse, null));

            webResponse.Close();
            webrequest = null;
        }
        #endregion

        #region Stream writings
        #region Utility
        /// <summary>
        /// Opens the file anew on each call and does a single Read, so loaded may be less than
        /// toLoad; the returned array is always toLoad bytes long, for example 512 bytes with
        /// loaded 100 for a 100-byte file.
        /// </summary>
        static byte[] LoadSomeFileData(FileInfo file, int toLoad, ref int loaded)
        {
            loaded = 0;
            byte[] fileContents = null;
            Stream stream = null;

            try
            {
                stream = file.OpenRead();
                fileContents = new byte[toLoad];
                loaded = stream.Read(fileContents, 0, toLoad);
            }
            finally
            {
                if (null != stream)
                {
                    stream.Close();
                }
            }
            return fileContents;
        }

        void StreamFileData(FileInfo file)
        {
            Stream _stream = null;
            try
            {
                // 1024 << 2 gives a 4096-byte buffer; the loop copies until Read returns 0,
                // writing only the bytes actually read each time.
                byte[] buffer = new byte[1024 << 2];
                _stream = file.OpenRead();
                int read = 0;
                while (0 < (read = _stream.Read(buffer, 0, buffer.Length)))
                {
                    streamOut.Write(buffer, 0, read);
                }
            }
            finally
            {
                if (null != _stream)
                {
                    _stream.Close();
                }
            }
        }
        #endregion
        #region Content
        /// <summary>
        /// Starts from application/octet-stream and changes it only when the matching content check
        /// succeeds. The extension switch is case-sensitive, so a name like photo.JPG falls to the
        /// default branch and is checked as text.
        /// </summary>
        static string ContentType(FileInfo file)
        {
            string content = "application/octet-stream";
            if (false == string.IsNullOrEmpty(file.Name))
            {
                string file_name_ext = Path.GetExtension(file.Name);
                switch (file_name_ext)
                {
                    case ".gif":
                        if (IsContentImageGif(file))
                            content = "image/gif";
                        break;
                    case ".jpg":
                        if (IsContentImageJpg(file))
                            content = "image/jpeg";
                        break;
                    default:
                        if (IsContentTextPlain(file))
                            content = "text/plain";
                        break;
                }
            }
            return content;
        }

        static bool IsContentImageGif(FileInfo file)
        {
            int loaded = 0;
            LoadSomeFileData(file, 512, ref loaded);
            return false;
        }

        static bool IsContentImageJpg(FileInfo file)
        {
            int loaded = 0;
            LoadSomeFileData(file, 512, ref loaded);
            return false;
        }

        static bool IsContentTextPlain(FileInfo file)
        {
            int loaded = 0;
            LoadSomeFileData(file, 512, ref loaded);
            return false;
        }
        #endregion
        #region Write
        /// <summary>
        /// Encodes as UTF-8, so a file name with non-ASCII characters goes into the part header as
        /// UTF-8 bytes.
        /// </summary>
        void Write(string data)
        {
            byte[] buff = UTF8Encoding.UTF8.GetBytes(data);
            streamOut.Write(buff, 0, buff.Length);
        }

        void WriteRowSeparator()
        {
            Write("\r\n");
        }

        /// <summary>
        /// Every header line and the boundary line end with this CRLF; the extra call in StreamFile
        /// makes the empty line that ends a part's headers.
        /// </summary>
        void WriteContentSeparator()
        {
            WriteRowSeparator();
        }

        /// <summary>
        /// The "Content-Type: " prefix is written before the event, so a handler that sets
        /// IsProcessed must write only the type value itself to StreamOut; the closing CRLF follows
        /// in both cases.
        /// </summary>
        void WriteContentType(RadUploadSelectedFile file)
        {
            Write("Content-Type: ");

            FileStartedEventArgs ea = new FileStartedEventArgs(file, streamOut);
            OnStreamContentType(ea);
            if (false == ea.IsProcessed)
            {
                Write(ContentType(file.File));
            }

            WriteContentSeparator();
        }

        /// <summary>
        /// Produces "--" plus the boundary plus CRLF, the line that opens each part.
        /// </summary>
        void WriteContentBoundary()
        {
            Write("--");
            Write(Boundary);
            WriteContentSeparator();
        }

        /// <summary>
        /// The trailing "--" marks the end of the whole multipart body.
        /// </summary>
        void WriteContentFinalBoundary()
        {
            Write("--");
            Write(Boundary);
            Write("--");
            WriteContentSeparator();
        }

        /// <summary>
        /// The opening quote of filename is already written when StreamFileName is raised, so a
        /// handler that sets IsProcessed writes its alternate name between the quotes; the closing
        /// quote is added either way.
        /// </summary>
        void WriteContentDisposition(int fileNo, RadUploadSelectedFile file)
        {
            Write("Content-Disposition: form-data; name=\"file" + fileNo.ToString() + "\"; filename=\"");

            FileStartedEventArgs ea = new FileStartedEventArgs(file, streamOut);
            OnStreamFileName(ea);
            if (false == ea.IsProcessed)
            {
                Write(file.File.Name);
            }

            Write("\"");

            WriteContentSeparator();
        }
        #endregion

        /// <summary>
        /// One argument object serves both FileStarted and StreamFileContent. If a FileStarted
        /// handler sets IsProcessed, no boundary, headers or data are written for this file, yet
        /// FileCompleted is still raised.
        /// </summary>
        void StreamFile(int fileNo, RadUploadSelectedFile file)
        {
            FileStartedEventArgs ea = new FileStartedEventArgs(file, streamOut);
            OnFileStarted(ea);
            if (false == ea.IsProcessed)
            {
                WriteContentBoundary();
                WriteContentDisposition(fileNo, file);
                WriteContentType(file);

                WriteContentSeparator();

                // Handlers see the stream right after the blank line, so content they write
                // becomes the part body; setting IsProcessed stops the file's own bytes from being
                // copied.
                OnStreamFileContent(ea);
                if (false == ea.IsProcessed)
                {
                    StreamFileData(file.File);
                }

                // This CRLF ends the part data and comes before the next boundary or the final
                // boundary.
                WriteContentSeparator();
            }
            OnFileCompleted(new FileCompletedEventArgs(file, streamOut));
        }
        #endregion

        #region OnEvent raising
        /// <summary>
        /// Each raise helper checks for subscribers first, so with no handlers attached the event
        /// is skipped and the upload goes on unchanged.
        /// </summary>
        void OnUploadCompleted(UploadCompletedEventArgs e)
        {
            if (null != UploadCompleted)
            {
                UploadCompleted(this, e);
            }
        }

        void OnFileStarted(FileStartedEventArgs e)
        {
            if (null != FileStarted)
            {
                FileStarted(this, e);
            }
        }

        void OnStreamFileName(FileStartedEventArgs e)
        {
            if (null != StreamFileName)
            {
                StreamFileName(this, e);
            }
        }

        void OnStreamContentType(FileStartedEventArgs e)
        {
            if (null != StreamContentType)
            {
                StreamContentType(this, e);
            }
        }

        void OnStreamFileContent(FileStartedEventArgs e)
        {
            if (null != StreamFileContent)
            {
                StreamFileContent(this, e);
            }
        }

        void OnFileCompleted(FileCompletedEventArgs e)
        {
            if (null != FileCompleted)
            {
                FileCompleted(this, e);
            }
        }

        void OnUploadStarted(UploadStartedEventArgs e)
        {
            if (null != UploadStarted)
            {
                UploadStarted(this, e);
            }
        }
        #endregion
    }
}
