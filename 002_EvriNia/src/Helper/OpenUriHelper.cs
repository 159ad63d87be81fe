using System;
using System.Diagnostics;
using alroVel;
using EvriNia.Properties;

namespace EvriNia.Helper
{
    /// <summary>
    /// Opens pages in the user's browser; the web sites' addresses come from the ini.
    /// </summary>
    public static class OpenUriHelper
    {
        public static void Open(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                dravivioLogger.GetLogger(typeof(OpenUriHelper)).Error("Cannot open " + url, e);
            }
        }

        /// <summary>Opens a page of the public web site, path relative to VTWeb.</summary>
        public static void OpenVTWeb(string path)
        {
            Open(new Uri(EvriNiaIni.VTWeb, path).ToString());
        }

        /// <summary>Opens a page of the user's web site, path relative to VTMyWeb.</summary>
        public static void OpenVTMyWeb(string path)
        {
            Open(new Uri(EvriNiaIni.VTMyWeb, path).ToString());
        }
    }
}
