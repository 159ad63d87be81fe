/*
 * Drives the route manager of a logged-in backend through the cloud test server: category and list
 * sync, search, favourites, overview and detail download, ratings, splits, videos, records and
 * virtual partners, plus editor folders and imported ride files. Most backend calls are
 * asynchronous and report through events, so each test subscribes a TaskCompletionSource, starts
 * the call, waits on it and unsubscribes. Several tests build a new file-based manager for the
 * same user to check that what was synced was also written to disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.Route;
using alroVel.Route.OldModel;
using alroVel.Route.RouteRecords;
using alroVel.Route.Rlv;
using alroVel.Training.VirtualPartner;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User;
using Xunit;
using static alroVel.Tests.CloudTestServer;

namespace alroVel.Tests
{
    /// <summary>Route jobs of the backend against the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class RoutesTests : LoggedInTest
    {
        /// <summary>
        /// Taken from the logged-in backend that LoggedInTest sets up; xUnit builds a new test
        /// instance for every test.
        /// </summary>
        private readonly dravivioRouteManager routes;

        public RoutesTests()
        {
            routes = backend.Routes;
        }

        /// <summary>One forced sync round of a manager or list, waited for.</summary>
        internal static bool Sync(dravivioISynchronizable o)
        {
            // The handler is attached before ForceSynchronize so that a round finishing at once is
            // not missed; if no round starts, no event will come, so the result is set to false
            // directly.
            var done = new TaskCompletionSource<bool>();
            dravivioSynchronizableFinishAction finished = (s, ok) => done.TrySetResult(ok);
            o.SynchronizationFinished += finished;
            if (!o.ForceSynchronize())
                done.TrySetResult(false);
            bool ok2 = Wait(done.Task);
            // Detached so the handler does not stay on an object that outlives this call.
            o.SynchronizationFinished -= finished;
            return ok2;
        }

        /// <summary>Two rounds: the categories, then their route lists.</summary>
        private void SyncRoutes()
        {
            // Each assert stops the test as soon as a round reports failure.
            Assert.True(Sync(routes));
            Assert.True(Sync(routes));
        }

        [Fact]
        public void CategoriesAndTheirListsSyncAndLoadFromDisk()
        {
            SyncRoutes();
            Assert.Equal(new[] { "Popular", "Created", "Favourites", "Mountains" }, routes.Categories.Select(c => c.Name));
            Assert.Equal(new[] { 1, 2, 3 }, routes.PopularRoutes.Select(r => r.ID).OrderBy(i => i));
            Assert.Equal(new[] { 1 }, routes.GetRouteOverviewsByCategoryId(2).Select(r => r.ID));
            // Assert.Same shows that a route found in several categories is one shared overview
            // object, not a copy per list.
            Assert.Same(routes.GetRouteOverviewsByCategoryId(4).GetById(1), routes.PopularRoutes.GetById(1));

            // A new file-based manager for the same user builds from what is stored, so these
            // checks show that the sync wrote the categories, lists and overviews to disk.
            var reloaded = new dravivioRouteFileBasedManager(user);
            Assert.Equal(4, reloaded.Categories.Length);
            Assert.Equal(new[] { 1, 3 }, reloaded.GetRouteOverviewsByCategoryId(4).Select(r => r.ID).OrderBy(i => i));
            Assert.Equal("Passo Alpino", reloaded.GetRouteOverviewById(1).Name);
        }

        [Fact]
        public void FindWithFiltersAndPremiumOfTheOlderModel()
        {
            var result = new TaskCompletionSource<dravivioRouteOverview[]>();
            // One handler serves both searches: the lambda reads the captured variable result, so
            // after it is reassigned below the handler completes the new source.
            dravivioRouteManager.dravivioRouteManagerAction finished = m => result.TrySetResult(m.FindingRoutesResult);
            routes.FindFinished += finished;
            // The filters combine: HasVideo together with ClimbFrom 100 leave only routes 1 and 3,
            // each of them with video and GPS.
            Assert.True(routes.BeginFind(new dravivioRouteFindRequest() { HasVideo = true, ClimbFrom = 100 }));
            dravivioRouteOverview[] found = Wait(result.Task);
            Assert.Equal(new[] { 1, 3 }, found.Select(r => r.ID).OrderBy(i => i));
            Assert.True(found.All(r => r.HasVideo && r.HasGps));

            result = new TaskCompletionSource<dravivioRouteOverview[]>();
            // The older request model starts through BeginFindRoutes but reports on the same
            // FindFinished event; only route 3 is premium.
            routes.BeginFindRoutes(new dravivioRouteManagerFindRequest() { Premium = true });
            found = Wait(result.Task);
            routes.FindFinished -= finished;
            Assert.Equal(3, found.Single().ID);
            Assert.True(found[0].Premium);
        }

        [Fact]
        public void FavouriteIsToggledOnServerAndInCategoryThree()
        {
            SyncRoutes();
            dravivioRouteOverview lake = routes.PopularRoutes.GetById(2);
            // Adding a favourite changes the overview in place and puts that same object into the
            // favourites list before any sync; the sync afterwards must keep exactly that one.
            Assert.True(Wait(routes.FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add, lake)));
            Assert.True(lake.IsFavourite);
            Assert.Same(lake, routes.FavouriteRoutes.GetById(2));
            Assert.True(Sync(routes.FavouriteRoutes));
            Assert.Same(lake, routes.FavouriteRoutes.Single());

            Assert.True(Wait(routes.FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove, lake)));
            Assert.False(lake.IsFavourite);
            // Removing takes the route out locally at once, and the following sync must not bring
            // it back from the server.
            Assert.Empty(routes.FavouriteRoutes);
            Assert.True(Sync(routes.FavouriteRoutes));
            Assert.Empty(routes.FavouriteRoutes);
        }

        [Fact]
        public void OverviewsByIdsSkipUnknownIds()
        {
            // Id 99 is unknown to the server and is dropped without failing the request; the order
            // of the result is not relied on, hence OrderBy.
            var overviews = Wait(routes.DownloadRouteOverviews(3, 99, 1));
            Assert.Equal(new[] { 1, 3 }, overviews.Select(o => o.ID).OrderBy(i => i));
        }

        [Fact]
        public void DetailIsDownloadedStoredAndReloaded()
        {
            dravivioRoute route = Wait(routes.DownloadRoute(1));
            WaitFor(() => !route.SynchronizationRunning); // the detail sync DownloadRoute starts refills the points
            // These counts are those of route 1's detail on the server; 1320 s is a record time of
            // 22 minutes.
            Assert.Equal(11, route.GeometryPoints.Count);
            Assert.Equal(6, route.VideoPoints.Count);
            Assert.Equal(TimeSpan.FromSeconds(1320), route.OverallRecordTime);
            // The downloaded route is cached by id, and the reloaded manager finds it on disk
            // together with its points.
            Assert.Same(route, routes.GetDownloadedRouteByID(1));

            var reloaded = new dravivioRouteFileBasedManager(user);
            Assert.Equal(11, reloaded.GetDownloadedRouteByID(1).GeometryPoints.Count);
        }

        [Fact]
        public void RatingIsSentAndAWrongRatingIsRefused()
        {
            Assert.True(Wait(routes.AddComment(2, 5, "flat and fast")));
            // A rating of 9 is refused with false, not an exception, and leaves the earlier rating
            // of 5 in place.
            Assert.False(Wait(routes.AddComment(2, 9, null)));
            Assert.Equal(5, Wait(routes.DownloadRouteOverviews(2)).Single().Rating);
        }

        [Fact]
        public void SplitResultsAreKeptOnTheRoute()
        {
            dravivioRoute route = Wait(routes.DownloadRoute(1));
            // ContinueWith yields a task that completes even if the splits call faults, so the
            // test only waits for it and checks the splits afterwards.
            Wait(routes.DownloadRouteSplits(route).ContinueWith(t => true));
            // The detail sync DownloadRoute starts, and any later one, keeps them: the detail carries none.
            WaitFor(() => !route.SynchronizationRunning);
            Assert.True(Sync(route));
            Assert.Equal(new[] { "Half way", "Top" }, route.Splits.Select(s => s.SplitName));
            Assert.Equal("riverside", route.Splits[1].UserResults[0].UserName);
        }

        [Fact]
        public void VideoIsDownloadedToTheVideoFolder()
        {
            dravivioRouteOverview alpino = Wait(routes.DownloadRouteOverviews(1)).Single();
            var videos = backend.RouteVideos;
            var result = new TaskCompletionSource<dravivioRouteVideo>();
            dravivioRouteVideo.dravivioRouteVideoAction finished = x => result.TrySetResult(x);
            // The handler is attached only after BeginDownloadRoute returns, so a download already
            // finished by then would never reach it; the IsDownloaded check covers that case.
            dravivioRouteVideo video = videos.BeginDownloadRoute(alpino, false);
            video.VideoDownloadFinished += finished;
            if (video.IsDownloaded)
                result.TrySetResult(video);
            Wait(result.Task);
            video.VideoDownloadFinished -= finished;
            Assert.True(video.IsDownloaded);
            // The file has the server's full video size and is named after the route id.
            Assert.Equal(CloudServer.CloudServer.VideoSize, new FileInfo(video.LocalFilePath).Length);
            Assert.Equal("1.mp4", Path.GetFileName(video.LocalFilePath));
            Assert.Same(video, videos.GetVideoInfoForRoute(1));
            // For route 2 no download is started and null comes back.
            Assert.Null(videos.BeginDownloadRoute(Wait(routes.DownloadRouteOverviews(2)).Single(), false));
        }

        [Fact]
        public void RecordsOfTheCurrentFormulaAndVirtualPartnerSearch()
        {
            // a ride that reached the route's finish in race mode becomes one of its records
            dravivioActivity ride = ActivityTests.Record(backend.Activities, dravivioTrainingType.Route);
            // Setting the route id and the race flag is what makes the upload count among route
            // 1's records.
            ride.VirtualRouteId = 1;
            ride.RaceRecord = true;
            Assert.Equal(dravivioActivityState.Finished, ActivityTests.Upload(ride).State);

            // As the route detail view does: the route comes with its records once its sync is done.
            var downloaded = new TaskCompletionSource<dravivioRoute>();
            dravivioRouteManager.dravivioRouteManagerAction finished = m => downloaded.TrySetResult(m.DownloadedRoute);
            routes.RouteDownloadFinished += finished;
            Assert.True(routes.BeginDownloadRoute(1));
            dravivioRoute route = Wait(downloaded.Task);
            routes.RouteDownloadFinished -= finished;
            Assert.Same(route, routes.GetDownloadedRouteByID(1));
            // The uploaded ride now leads the list ahead of riverside, and the user's own record
            // time equals the ride's duration.
            Assert.Equal(new[] { "demo", "riverside" }, route.RecordsList.Select(r => r.UserName));
            Assert.Equal(3.5f, route.RecordsList.Last().AverageWattPerKG);
            Assert.Equal(ride.Duration, route.UserRecordTime);

            var partners = new dravivioVirtualPartnerManager(1, user);
            // With SortDuration false the order differs from the route's record list: riverside,
            // climber, then demo.
            var filter = new dravivioApiOperationGetRouteRecords.Filter() { SortDuration = false };
            Assert.Equal(new[] { "riverside", "climber", "demo" }, Wait(partners.SearchAsync(filter, 0, 10)).Select(r => r.UserName));
            // UserName matches part of a name, so "rivers" leaves only riverside.
            filter.UserName = "rivers";
            Assert.Equal(TimeSpan.FromSeconds(1380), Wait(partners.SearchAsync(filter, 0, 10)).Single().Duration);
            // For the unknown route id 99 the search yields null rather than an empty array.
            Assert.Null(Wait(new dravivioVirtualPartnerManager(99, user).SearchAsync(filter, 0, 10)));
        }

        [Fact]
        public void EditorRoutesAreLoadedFromTheEditorFolder()
        {
            string dir = Path.Combine(dravivioApplicationBackendConfig.DataDir.FullName, "Editor");
            var track = new Track() { Name = "Home loop", GID = -1 };
            for (int i = 0; i <= 4; i++)
                track.AltitudePoints.Add(new AltitudePoint(i * 250, 300 + i * 5) { Latitude = 50 + i * 0.002, Longitude = 14 });
            Directory.CreateDirectory(Path.Combine(dir, "loop"));
            dravivioFileLoader<Track>.SaveToFile(Path.Combine(dir, "loop", Track.TRACK_FILE), track);
            try
            {
                // The editor folder is a static setting, reset in finally so other tests do not
                // load routes from it.
                EditorRouteManager.EditorDirectory = dir;
                backend.RouteVideos.ReloadEditorRoutes();
                dravivioRoute loop = backend.RouteVideos.EditorRoutes.Single();
                Assert.Equal("Home loop", loop.OverView.Name);
                Assert.Equal(1000, loop.OverView.Length);
                Assert.Equal(5, loop.GeometryPoints.Count);
                Assert.Same(loop, backend.RouteVideos.GetEditorRoute(loop.Id));
                Assert.True(loop.Id < 0);
            }
            finally
            {
                EditorRouteManager.EditorDirectory = null;
            }
        }

        [Fact]
        public void RealLifeVideoXmlRouteIsImportedAndOtherFormatsRefused()
        {
            string file = Path.Combine(dravivioApplicationBackendConfig.DataDir.FullName, "ride.xml");
            // The points lie 0.009° of latitude apart, about 1000 m each, so the length is near
            // 2000 m; only the rise from 500 to 560 counts as climb, giving an UpClimb of 60 while
            // the drop to 540 is ignored.
            File.WriteAllText(file, "<gpx version=\"1.1\"><trk><trkseg>"
                + "<trkpt lat=\"46.0\" lon=\"11.0\"><ele>500</ele></trkpt>"
                + "<trkpt lat=\"46.009\" lon=\"11.0\"><ele>560</ele></trkpt>"
                + "<trkpt lat=\"46.018\" lon=\"11.0\"><ele>540</ele></trkpt></trkseg></trk></gpx>");
            RlvRoute rlv = RlvLoader.LoadAnyRlv(file);
            // The route name comes from the file name without its extension.
            Assert.Equal("ride", rlv.Route.OverView.Name);
            Assert.InRange(rlv.Route.OverView.Length, 1995, 2005);
            Assert.Equal(60, rlv.Route.OverView.UpClimb);
            Assert.True(rlv.Route.OverView.HasGps);
            Assert.False(rlv.Route.OverView.HasVideo);

            File.WriteAllText(file, "<route/>");
            // An XML file without track points loads as null.
            Assert.Null(RlvLoader.LoadRlvDeXmlRoute(file));
            // The pgmf file is never written by this test, and LoadAnyRlv gives null for it as
            // well.
            Assert.Null(RlvLoader.LoadAnyRlv(Path.ChangeExtension(file, "pgmf")));
        }
    }
}
