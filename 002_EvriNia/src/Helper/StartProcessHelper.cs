using System;
using System.Diagnostics;
using System.IO;

namespace EvriNia.Helper
{
    /// <summary>
    /// An error the program reports to the user with its message.
    /// </summary>
    public class VTException : Exception
    {
        public VTException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Starts other programs; a program that cannot be started gives a VTException.
    /// </summary>
    public static class StartProcessHelper
    {
        /// <summary>Starts a program installed beside this one, by its path relative to it.</summary>
        public static void StartRelative(string relativePath)
        {
            var path = Path.Combine(AssemblyInfoHelper.GetEntryAssemblyDir(), relativePath);
            if (!File.Exists(path))
                throw new VTException("The program " + path + " is not installed.");
            StartAbsolute(path, null);
        }

        public static void StartAbsolute(string fileName, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName, arguments ?? "") { UseShellExecute = true });
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException || e is FileNotFoundException)
            {
                throw new VTException("Cannot start " + fileName + ": " + e.Message, e);
            }
        }
    }
}
