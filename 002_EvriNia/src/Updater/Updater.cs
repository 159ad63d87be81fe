using System;
using System.Net.Http;
using alroVel;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.Updater
{
    /// <summary>
    /// Asks the update server (UpdaterUrl of the ini) for the newest version, which it answers as
    /// plain text such as "1.2.0"; the installer is offered from UpdaterUrl + "setup". The
    /// startup check says nothing when the program is up to date or the server cannot be reached.
    /// </summary>
    public class Updater
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly UpdateMode _mode;

        public Updater(UpdateMode mode)
        {
            _mode = mode;
        }

        public async void CheckForUpdate()
        {
            Version latest = null;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                    latest = Version.Parse((await client.GetStringAsync(EvriNiaIni.UpdaterUrl)).Trim());
            }
            catch (Exception e)
            {
                log.Warn("Update check failed: " + e.Message);
            }

            var current = typeof(Updater).Assembly.GetName().Version;
            var explicitCheck = _mode == UpdateMode.ExplicitCheck;
            var dialogs = IoC.Get<DialogService>();
            Execute.OnUIThread(() =>
            {
                if (latest == null)
                {
                    if (explicitCheck) dialogs.ShowOkDialog("The update server cannot be reached.");
                }
                else if (latest > current)
                {
                    if (dialogs.ShowYesNoDialog("Version " + latest + " is available. Do you want to download it?"))
                        OpenUriHelper.Open(EvriNiaIni.UpdaterUrl + "setup");
                }
                else if (explicitCheck)
                {
                    dialogs.ShowOkDialog("EvriNia is up to date.");
                }
            });
        }
    }
}
