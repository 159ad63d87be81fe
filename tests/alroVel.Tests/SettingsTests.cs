using System;
using System.IO;
using alroVel.Route.RouteVideo;
using Xunit;

namespace alroVel.Tests
{
    // In the cloud collection: its CloudTestServer sets the backend's static settings, and its backend's Dispose
    // disposes the process's one dongle controller, which the BlueGiga tests are using.
    [Collection("cloud")]
    public class SettingsTests : IDisposable
    {
        private readonly CloudTestServer cloud = new CloudTestServer();
        private readonly dravivioApplicationBackend backend = new dravivioApplicationBackend() { AutoSynchronizationEnabled = false };

        public void Dispose()
        {
            backend.RouteVideos.SaveDirectory = null;
            backend.Dispose();
            cloud.Dispose();
        }

        /// <summary>The download folder as the settings screen changes it and sets it back to the default.</summary>
        [Fact]
        public void DownloadFolderIsChangedAndSetBackToTheDefault()
        {
            var videos = backend.RouteVideos;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vt-videos-" + Guid.NewGuid().ToString("N")));
            videos.SaveDirectory = folder;
            Assert.False(videos.IsDefaultSaveDirectory);
            Assert.Equal(folder.FullName, videos.SaveDirectory.FullName);
            videos.SaveDirectory = null;
            Assert.True(videos.IsDefaultSaveDirectory);
            Assert.Equal(dravivioRouteVideoManager.GetDefaultVideoDirectory().FullName, videos.SaveDirectory.FullName);
            folder.Delete(true);
        }
    }
}
