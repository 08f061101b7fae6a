using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Does the web host's part: WebHost.exe PATH... renders each path of the web root (the folder
    /// above this program's bin/) to standard output.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public void Render(string page, TextWriter output)
        {
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
            output.WriteLine();
        }

        static void Main(string[] args)
        {
            string root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
            foreach (string page in args)
                host.Render(page, Console.Out);
        }
    }
}
