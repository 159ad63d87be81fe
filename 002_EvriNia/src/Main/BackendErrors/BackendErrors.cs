using System;
using alroVel;

namespace EvriNia.Main.BackendErrors
{
    /// <summary>
    /// Turns a backend error into the text shown to the user: the text kept under "api" plus the
    /// error code when there is one, else the caller's general text. The account errors that
    /// sign-in and sign-up expect (4010 to 4012: unknown or taken name, wrong password) give the
    /// caller's text, which names the job that failed; api4012 is the race registration's text.
    /// </summary>
    public static class BackendErrors
    {
        public static string Translate(EventArgs e, string defaultText)
        {
            var args = e as dravivioErrorEventArgs;
            return Translate(args == null ? null : args.Error, defaultText);
        }

        public static string Translate(alroVelException e, string defaultText)
        {
            return Translate(e == null ? null : e.Error, defaultText);
        }

        private static string Translate(dravivioError error, string defaultText)
        {
            if (error == null || error.Code == 0 || (error.Code >= 4010 && error.Code <= 4012))
                return defaultText;
            return Resources.ResourceManager.GetString("api" + error.Code, Resources.Culture) ?? defaultText;
        }
    }
}
