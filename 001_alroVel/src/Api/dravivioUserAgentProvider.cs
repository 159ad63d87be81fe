/*
 * Builds the User-Agent string from a VT/1.0 prefix, Windows version data read from the HKLM
 * registry, and dravivioApplicationBackendConfig.AppVersion. It builds the string once, on first
 * use, and every later read returns the same string. GetSystemInformation reads four values under
 * CurrentVersion, and HKLM_GetString puts a default in place of any value that is missing, empty
 * or unreadable.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace alroVel.Api
{
    class dravivioUserAgentProvider
    {
        private const string APP = "VT/1.0";

        public static string UserAgent { get { return _userAgent.Value; } }

        private static string GetUserAgent()
        {
            return "VT/1.0 (" + GetSystemInformation() + ") WINDOWS/" + dravivioApplicationBackendConfig.AppVersion;
        }

        /// <summary>
        /// With the default Lazy constructor, GetUserAgent runs only once, on the first UserAgent
        /// read, even across threads.
        /// </summary>
        private static Lazy<string> _userAgent = new Lazy<string>(GetUserAgent);

        private static string GetSystemInformation()
        {
            string major = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", "");
            string minor = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", "");
            string build = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "");
            string csd = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion", "");
            // Empty parts are dropped before joining, so 10, 0 and 19045 give 10.0.19045, and a
            // missing minor gives 10.19045.
            string version = string.Join(".", new string[] { major, minor, build }.Where((s) => !string.IsNullOrEmpty(s))); ;

            return string.Join(" ", new string[] { "Windows", version, csd }.Where((s) => !string.IsNullOrEmpty(s)));
        }



        public static object HKLM_Get(string path, string key)
        {
            try
            {
                // A missing key or value gives null through the null-conditional chain, and any
                // registry exception is caught and also returned as null.
                return Registry.LocalMachine.OpenSubKey(path)?.GetValue(key)?.ToString();
            }
            catch { return null; }
        }

        public static string HKLM_GetString(string path, string key, string def = "")
        {
            string rv = HKLM_Get(path, key)?.ToString();
            if (string.IsNullOrEmpty(rv))
            {
                return def;
            }
            return rv;
        }
    }
}
