using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.IO;
using System.Windows.Resources;
using System.Collections.Generic;

namespace Uploader
{
    /// <summary>
    /// Arguments for process event
    /// </summary>
    [ScriptableType]
    public class ProcessingEventArgs : EventArgs
    {
        #region IsProcessed
        /// <summary>
        /// Set by a script handler to stop the uploader's default writing for the step being
        /// raised.
        /// </summary>
        bool isProcessed;
        /// <summary>
        /// True if further event processing has to be stopped, otherwise - False
        /// </summary>
        public bool IsProcessed
        {
            get { return isProcessed; }
            set { isProcessed = value; }
        }
        #endregion
    }

    /// <summary>
    /// Arguments for UploadStarted event
    /// </summary>
    [ScriptableType]
    public class UploadStartedEventArgs : ProcessingEventArgs
    {
        #region Ctor
        /// <summary>
        /// The list and stream are shared, not snapshots, so handlers change the upload itself by
        /// editing entries or writing to StreamOut.
        /// </summary>
        public UploadStartedEventArgs(IList<RadUploadSelectedFile> selectedFiles, Stream streamOut)
        {
            this.selectedFiles = selectedFiles;
            this.streamOut = streamOut;
        }
        #endregion

        #region SelectedFiles
        IList<RadUploadSelectedFile> selectedFiles;
        /// <summary>
        /// Selected files for upload
        /// </summary>
        [ScriptableMember]
        public IList<RadUploadSelectedFile> SelectedFiles
        {
            get { return selectedFiles; }
        }
        #endregion

        #region StreamOut
        /// <summary>
        /// This is the open request body. Bytes written here land before any file part.
        /// </summary>
        Stream streamOut;
        /// <summary>
        /// Output stream for write operation
        /// </summary>
        [ScriptableMember]
        public Stream StreamOut
        {
            get { return streamOut; }
        }
        #endregion
    }

    /// <summary>
    /// Arguments for file upload event
    /// </summary>
    [ScriptableType]
    public class FileUploadEventArgs : ProcessingEventArgs
    {
        #region Ctor
        /// <summary>
        /// One instance of this type can be raised through several events in turn, so IsProcessed
        /// set in one handler is still set in the next.
        /// </summary>
        public FileUploadEventArgs(RadUploadSelectedFile file, Stream streamOut, bool uploadFinished)
        {
            this.file = file;
            this.streamOut = streamOut;
            this.uploadFinished = uploadFinished;
        }
        #endregion

        #region File
        RadUploadSelectedFile file;
        /// <summary>
        /// File info
        /// </summary>
        public RadUploadSelectedFile File
        {
            get { return file; }
        }
        #endregion

        #region StreamOut
        Stream streamOut;
        /// <summary>
        /// Stream for output
        /// </summary>
        public Stream StreamOut
        {
            get { return streamOut; }
        }
        #endregion

        #region UploadFinished
        /// <summary>
        /// False for FileStartedEventArgs and true for FileCompletedEventArgs, so one handler can
        /// tell the two phases apart.
        /// </summary>
        bool uploadFinished = false;
        /// <summary>
        /// True if upload has been finished, otherwise False
        /// </summary>
        public bool UploadFinished
        {
            get { return uploadFinished; }
        }
        #endregion
    }

    /// <summary>
    /// Arguments for File started event
    /// </summary>
    [ScriptableType]
    public class FileStartedEventArgs : FileUploadEventArgs
    {
        /// <summary>
        /// Also passed to the StreamFileName, StreamContentType and StreamFileContent events, where
        /// IsProcessed replaces only that field's default value.
        /// </summary>
        public FileStartedEventArgs(RadUploadSelectedFile file, Stream streamOut)
            : base(file, streamOut, false)
        {
        }
    }

    /// <summary>
    /// Arguments for File completed event
    /// </summary>
    [ScriptableType]
    public class FileCompletedEventArgs : FileUploadEventArgs
    {
        public FileCompletedEventArgs(RadUploadSelectedFile file, Stream streamOut)
            : base(file, streamOut, true)
        {
        }
    }

    /// <summary>
    /// File selected for upload
    /// </summary>
    [ScriptableType]
    public class RadUploadSelectedFile
    {
        #region Ctor
        public RadUploadSelectedFile(FileInfo file)
        {
            this.file = file;
        }
        #endregion

        #region File
        FileInfo file;
        /// <summary>
        /// File info
        /// </summary>
        [ScriptableMember]
        public FileInfo File
        {
            get { return file; }
        }
        #endregion
    }

    /// <summary>
    /// Arguments for UploadCompleted event
    /// </summary>
    [ScriptableType]
    public class UploadCompletedEventArgs : UploadStartedEventArgs
    {
        #region Ctor
        public UploadCompletedEventArgs(IList<RadUploadSelectedFile> selectedFiles, string response, Stream streamOut)
            : base(selectedFiles, streamOut)
        {
            this.response = response;
        }
        #endregion

        #region Response
        string response;
        /// <summary>
        /// Reply of the upload destination
        /// </summary>
        [ScriptableMember]
        public string Response
        {
            get { return response; }
        }
        #endregion
    }
}
