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
            Open(MyWebUrl(path, null));
        }

        public static string GenerateUrlForBuyOrExtendLicence(string userName, object licenceNumber) => MyWebUrl("licence/" + licenceNumber, userName);
        public static string GenerateUrlForChallengeDetail(string userName, object id) => MyWebUrl("challenges/" + id, userName);
        public static string GenerateUrlForCreateOnlineRace(string userName) => MyWebUrl("races/new", userName);
        public static string GenerateUrlForOnlineRaceDetail(string userName, object id) => MyWebUrl("races/" + id, userName);
        public static string GenerateUrlForRouteDetail(string userName, object id) => MyWebUrl("routes/" + id, userName);
        public static string GenerateUrlForWorkoutDetail(string userName, object id) => MyWebUrl("workouts/" + id, userName);

        /// <summary>Hex digest of a race password, compared (ignoring case) with the one the race carries.
        /// SHA-256 of the UTF-8 text is assumed: the server's scheme is not in the code.</summary>
        public static string GetPasswordControlHash(string password)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password))).Replace("-", "");
        }

        /// <summary>An address of the user's web site, with the user name as a query parameter.</summary>
        private static string MyWebUrl(string path, string userName)
        {
            var url = new Uri(EvriNiaIni.VTMyWeb, path).ToString();
            return userName == null ? url : url + "?user=" + Uri.EscapeDataString(userName);
        }
    }
}
