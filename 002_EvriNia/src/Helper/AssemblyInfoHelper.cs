using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EvriNia.Helper
{
    /// <summary>
    /// Version and place of the running program; falls back to this assembly when there is no
    /// entry assembly (as under a test runner).
    /// </summary>
    public static class AssemblyInfoHelper
    {
        private static Assembly Program
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(AssemblyInfoHelper).Assembly; }
        }

        public static string GetEntryAssemblyDir()
        {
            return Path.GetDirectoryName(Program.Location);
        }

        public static FileVersionInfo GetAssemblyFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(Program.Location);
        }

        public static string GetInformationalVersion()
        {
            var attribute = Program.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            return attribute != null ? attribute.InformationalVersion : Program.GetName().Version.ToString();
        }
    }
}
