using System;
using System.IO;
using System.Threading;
using System.Windows.Browser;

namespace UploadExample
{
    /// <summary>
    /// Does the page script's part: UploadExample URL [FILE...] posts the files (or those picked in
    /// the dialog when none are named) to URL and prints the reply.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // As Page_Loaded does.
            var uploader = new Uploader.Uploader();
            HtmlPage.RegisterScriptableObject("Uploader", uploader);

            for (int i = 1; i < args.Length; i++)
                uploader.AddFile(new FileInfo(args[i]));
            if (args.Length == 1 && !uploader.SelectFiles())
                return 1;

            var completed = new ManualResetEvent(false);
            uploader.UploadCompleted += (sender, e) =>
            {
                Console.Write(((Uploader.UploadCompletedEventArgs)e).Response);
                completed.Set();
            };
            uploader.SendRequest(args[0]);
            return completed.WaitOne(TimeSpan.FromMinutes(1)) ? 0 : 2;
        }
    }
}
