/*
 * Video manager variant whose SetupContainer backs its video list with file-based storage.
 */
namespace alroVel.Route.RouteVideo
{
	public class dravivioRouteFileBasedVideoManager : dravivioRouteVideoManager
	{
		protected override void SetupContainer()
		{
			this.videoStorage = new dravivioRouteVideosFileStorageManager(this.videos);
		}
	}
}
