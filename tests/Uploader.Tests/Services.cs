/*
 * Finds the repository root by walking up to Uploader.sln, hands out fresh temporary folders, and
 * starts and stops server processes. The assembly attribute runs all tests one after another,
 * which the fixed ports and working-directory changes require.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Uploader.Tests
{
    /// <summary>
    /// Starts the servers a test needs as child processes on this machine.
    /// </summary>
    static class Services
    {
        /// <summary>
        /// Used as the working directory of started processes, so their relative script paths
        /// resolve.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        static string FindRoot(string dir)
        {
            // Trims a trailing slash so that GetDirectoryName steps up exactly one level.
            return File.Exists(Path.Combine(dir, "Uploader.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "uploader-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Starts the command and waits until its port accepts connections.
        /// </summary>
        public static Process Start(string file, string arguments, int port)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = Root });
            // Tries 100 times, 100 ms apart, about ten seconds in all, before killing the process
            // and throwing.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            process.Kill();
            throw new TimeoutException(file + " did not open port " + port);
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            // Waits even after Kill, so the process is gone before the call returns.
            process.WaitForExit();
        }
    }
}
