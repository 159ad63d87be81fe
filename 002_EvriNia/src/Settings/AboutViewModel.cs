/*
 * Backs the about page: the constructor gets the dialog service from the Caliburn.Micro IoC
 * container and sets Version, with change notification, from the assembly's informational version.
 * The update button starts an explicit update check, and OpenOss shows the open-source view in an
 * OK dialog.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Updater;

namespace EvriNia.Settings
{
    public class AboutViewModel : ViewAware
    {
        private string _version;

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        private readonly DialogService _dialogService;

        public AboutViewModel()
        {
            _dialogService = IoC.Get<DialogService>();

            Version = VersionToHuman(AssemblyInfoHelper.GetInformationalVersion());
        }

        public void btnCheckForUpdates()
        {
            Updater.Updater updater = new Updater.Updater(UpdateMode.ExplicitCheck);
            updater.CheckForUpdate();
        }

        public void OpenOss()
        {
            var v = new AboutOss();
            _dialogService.ShowOkDialog(v, Resources.txtAboutOss);
        }

        private static string VersionToHuman(string version)
        {
            if (String.IsNullOrEmpty(version)) return version;

            string[] vs = version.Split('.');
            string res = String.Join(".", vs.Take(3));
            if (vs.Length >= 4)
            {
                res += " build " + vs[3];
            }

            return res;
        }
    }
}
