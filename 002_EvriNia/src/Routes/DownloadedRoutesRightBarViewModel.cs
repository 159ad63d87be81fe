/*
 * Lets the user open local real-life-video route files in several formats and start a pretraining
 * for them. Each public entry point opens a file dialog in a remembered folder, saves the chosen
 * folder back to the application settings, and hands the file to a format-specific RlvLoader
 * function. LoadRlvAsync loads the file behind the main progress indicator, asks for a video when
 * the route has none, and rejects routes with neither video nor GPS. A route that passes is sent
 * to the pretraining view, and the Brarelio path also checks a licence.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Caliburn.Micro;

using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Route.OldModel;
using alroVel.Route.Rlv;
using alroVel.Brarelio;
using alroVel.User;

using EvriNia.Controls;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes
{
    public class DownloadedRoutesRightBarViewModel : ViewModelBase
    {
        private readonly DialogService _dialogService;

        private dravivioUser user;

        private RouteFilterViewModel _routeFilter;
        public RouteFilterViewModel RouteFilter
        {
            get { return _routeFilter; }
            // Every filter assigned here is switched to sort-only mode before it is kept.
            set
            {
                _routeFilter = value;
                _routeFilter.SortOnly = true;
            }
        }

        public DownloadedRoutesRightBarViewModel(dravivioUsersManager usersManager, dravivioBrarelioLicencesManager brarelioLicencesManager, DialogService dialogService)
        {
            user = usersManager?.LoggedUser;
            _dialogService = dialogService;
        }

        public void ShowDownloadManager()
        {
            _messenger.PublishOnUIThread(new Main.MainNavigateMessage(new Settings.SettingsView("tabDownload")));
        }

        public async void RlvBrarelio()
        {
            NotificationHide();

            RlvRoute rlvRoute;
            // The licence checker is disposed when this block ends, including on each early
            // return; only the loaded route is used after it.
            using (BrarelioLicencesChecker brarelioLicenceChecker = IoC.Get<BrarelioLicencesChecker>())
            {
                // Synchronize runs before the dialog opens, and CheckLicence below decides whether
                // the chosen film may be used; a false result stops without showing pretraining.
                brarelioLicenceChecker.Synchronize();

                var fileName = OpenRlvFile("tts", "BRARELIO Film", GetRlvBrarelioDir());
                if (fileName == null) return;

                // The folder of the picked file becomes the starting folder the next time this
                // dialog opens.
                Properties.Settings.Default.RlvBrarelioDir = Path.GetDirectoryName(fileName);
                Properties.Settings.Default.Save();

                rlvRoute = await LoadRlvAsync(fileName, RlvLoader.LoadTtsRoute);
                if (rlvRoute == null) return;

                var tts = (TtsRoute)rlvRoute.Data;
                if (!await brarelioLicenceChecker.CheckLicence(tts)) return;
            }

            ShowPretraining(rlvRoute.Route);
        }

        public void RlvDe()
        {
            NotificationHide();

            var fileName = OpenRlvFile("xml", "RealLifeVideo.de", GetRlvEvriNiaDir());
            if (fileName == null) return;

            // RealLifeVideo.de and BikeLab files share the RlvVtDir setting, so picking a file of
            // one type changes where the dialog for the other type starts.
            Properties.Settings.Default.RlvVtDir = Path.GetDirectoryName(fileName);
            Properties.Settings.Default.Save();

            LoadRlvAndShowPretraining(fileName, RlvLoader.LoadRlvDeXmlRoute);
        }

        public void RlvBikeLab()
        {
            NotificationHide();

            var fileName = OpenRlvFile("xml", "BikeLabVideo.it", GetRlvEvriNiaDir());
            if (fileName == null) return;

            Properties.Settings.Default.RlvVtDir = Path.GetDirectoryName(fileName);
            Properties.Settings.Default.Save();

            LoadRlvAndShowPretraining(fileName, RlvLoader.LoadBikeLabRlvRoute);
        }

        public void RlvOther()
        {
            var dir = Properties.Settings.Default.RlvOtherDir;
            // A remembered folder that no longer exists is replaced by null rather than passed to
            // the dialog.
            if (!Directory.Exists(dir))
            {
                dir = null;
            }
            // One filter entry covers all four extensions, and the file goes to LoadAnyRlv
            // whatever its extension.
            var fileFilter = $"{Resources.txtRealLifeVideoOther}|*.rlv;*.tts;*.pgmf;*.xml";
            var fileName = _dialogService.OpenFileDialog(fileFilter, null, dir);
            if (fileName == null) return;

            Properties.Settings.Default.RlvOtherDir = Path.GetDirectoryName(fileName);
            Properties.Settings.Default.Save();

            LoadRlvAndShowPretraining(fileName, RlvLoader.LoadAnyRlv);
        }

        private static string GetRlvEvriNiaDir()
        {
            var dir = Properties.Settings.Default.RlvVtDir;
            if (Directory.Exists(dir))
            {
                return dir;
            }

            // The fallback is an RLV folder inside the parent of EditorDirectory; unlike the
            // setting, it is returned without checking that it exists.
            return Path.Combine(Path.GetDirectoryName(EditorRouteManager.EditorDirectory), "RLV");
        }

        private static string GetRlvBrarelioDir()
        {
            var rlvDirectory = Properties.Settings.Default.RlvBrarelioDir;
            if (Directory.Exists(rlvDirectory))
            {
                return rlvDirectory;
            }

            var defaultTrainerSoftwareRlvDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Brarelio\TrainerSoftware\Videos");
            // DirExists may move the path up as far as two parent levels to the nearest existing
            // folder; a negative result means none of the three exists, and no start folder is
            // given.
            if (DirExists(ref defaultTrainerSoftwareRlvDirectory, 2) < 0) return null;
            return defaultTrainerSoftwareRlvDirectory;
        }

        private static int DirExists(ref string path, int keeped)
        {
            // Trace with keeped 2 and a missing ...\Videos: path becomes ...\TrainerSoftware with
            // keeped 1; if that is missing, ...\Brarelio with keeped 0; if that is also missing,
            // keeped drops to -1 without changing path and the loop ends.
            while (keeped >= 0 && !Directory.Exists(path))
            {
                if (keeped > 0)
                {
                    path = Path.GetDirectoryName(path);
                }
                keeped--;
            }
            return keeped;
        }

        public string OpenRlvFile(string extension, string rlvType, string dir)
        {
            // Builds a single-entry filter, e.g. ("xml", "RealLifeVideo.de") gives
            // "RealLifeVideo.de|*.xml", and puts the type name into the dialog title.
            return _dialogService.OpenFileDialog(
                $"{rlvType}|*.{extension}",
                string.Format(Resources.txtRealLifeVideoFileDialogTitle, rlvType),
                dir
            );
        }

        private async void LoadRlvAndShowPretraining(string fileName, Func<string, RlvRoute> loadFunc)
        {
            RlvRoute rlvRoute = await LoadRlvAsync(fileName, loadFunc);
            if (rlvRoute == null) return;

            ShowPretraining(rlvRoute.Route);
        }

        private async Task<RlvRoute> LoadRlvAsync(string fileName, Func<string, RlvRoute> loadFunc)
        {
            if (fileName == null) return null;

            RlvRoute rlvRoute = null;
            _messenger.PublishOnUIThread(Main.MainProgressMessage.Show);
            try
            {
                // The loader runs on a worker thread; the finally block hides the progress even if
                // the loader throws, and the exception then reaches the caller.
                rlvRoute = await Task.Run(() =>
                {
                    return loadFunc(fileName);
                });
            }
            finally
            {
                _messenger.PublishOnUIThread(Main.MainProgressMessage.Hide);
            }

            if (rlvRoute == null)
            {
                NotificationError(string.Format(Resources.errRealLifeVideoFormat, fileName));
                return null;
            }

            dravivioRouteOverview overView = rlvRoute.Route.OverView;
            if (!overView.HasVideo)
            {
                // The suggested video name is the route file's name with an avi extension, e.g.
                // ride.xml gives ride.avi; cancelling the dialog leaves the route without video.
                var rlvVideoNameToSearch = Path.ChangeExtension(Path.GetFileName(fileName), "avi");
                fileName = _dialogService.OpenVideoDialog(rlvVideoNameToSearch);
                if (fileName != null)
                {
                    overView.FillLocalVideo(new FileInfo(fileName));
                }
            }

            // This check comes after the video prompt, so a route without GPS is accepted once a
            // video has been attached.
            if (!overView.HasVideo && !overView.HasGps)
            {
                NotificationError(Resources.errRouteNoGpsNoVideo);
                return null;
            }

            return rlvRoute;
        }

        private void ShowPretraining(dravivioRoute route)
        {
            _messenger.PublishOnUIThread(new Main.MainNavigateMessage(new PretrainingView(route)));
        }
    }
}
