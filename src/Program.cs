/*
 * Launches the Windows Forms uploader by running Form1 on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Uploader
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
