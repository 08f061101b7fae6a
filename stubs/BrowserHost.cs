// Stand-in for the browser plug-in host's API that Page.xaml.cs and Uploader.cs call.
// No registry serves that host; this keeps only the members the project uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HtmlPage
    {
        /// <summary>
        /// Objects that page script can reach, by the key they were registered under.
        /// </summary>
        public static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            ScriptableObjects[scriptKey] = instance;
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Hands on to Windows Forms' dialog.
    /// </summary>
    public class OpenFileDialog
    {
        public bool Multiselect { get; set; }

        public IEnumerable<FileInfo> Files { get; private set; } = new FileInfo[0];

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog { Multiselect = Multiselect })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                Files = dialog.FileNames.Select(name => new FileInfo(name)).ToArray();
                return true;
            }
        }
    }
}
