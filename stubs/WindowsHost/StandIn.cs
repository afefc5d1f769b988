// Windows host stand-in: the folder where the stand-ins of services, event log and IIS keep their state.
using System;
using System.IO;

namespace WindowsHost
{
    internal static class StandIn
    {
        /// <summary>A sub-folder of $WINDOWS_STANDIN_STATE (default: &lt;temp&gt;/windows-standin).</summary>
        internal static string Folder(string Name)
        {
            string root = Environment.GetEnvironmentVariable("WINDOWS_STANDIN_STATE");
            if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(Path.GetTempPath(), "windows-standin");
            string folder = Path.Combine(root, Name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
