using alroVel;
using alroVel.Route.RouteVideo;
using System.IO;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Settings.Download
{
    /// <summary>
    /// The folder route videos are downloaded to: shown, chosen by the user or set back to the default.
    /// </summary>
    public class DownloadViewModel : ViewModelBase
    {
        private readonly dravivioRouteVideoManager _videos = IoC.Get<dravivioRouteVideoManager>();

        public string Folder => _videos.SaveDirectory == null ? null : _videos.SaveDirectory.FullName;

        public bool CanSetDefault => !_videos.IsDefaultSaveDirectory;

        public void ChangeFolder()
        {
            var folder = IoC.Get<DialogService>().OpenFolderDialog(Folder);
            if (string.IsNullOrEmpty(folder))
                return;
            _videos.SaveDirectory = new DirectoryInfo(folder);
            Refresh();
        }

        public void SetDefault()
        {
            _videos.SaveDirectory = null;
            Refresh();
        }
    }
}
