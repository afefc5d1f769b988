// Stand-in for IIS's Microsoft.Web.Administration (not served): application pools are files <name>.apppool under
// the "iis" folder of $WINDOWS_STANDIN_STATE (default: <temp>/windows-standin); each Recycle appends a line to the pool's file.
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        public ApplicationPoolCollection ApplicationPools { get; } = new ApplicationPoolCollection();

        public void Dispose()
        {
        }
    }

    public sealed class ApplicationPoolCollection
    {
        public ApplicationPool this[string name]
        {
            get
            {
                string file = Path.Combine(WindowsHost.StandIn.Folder("iis"), name + ".apppool");
                return File.Exists(file) ? new ApplicationPool(name, file) : null;
            }
        }
    }

    public sealed class ApplicationPool
    {
        private readonly string m_File;

        internal ApplicationPool(string name, string file)
        {
            Name = name;
            m_File = file;
        }

        public string Name { get; }

        public void Recycle()
        {
            File.AppendAllText(m_File, "recycled " + DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + Environment.NewLine);
        }
    }
}
