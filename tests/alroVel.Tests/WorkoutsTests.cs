/*
 * Tests the backend's workout manager against the cloud test server. It covers list sync and
 * reload from disk, filtered finds, details, favourites, renames, passages, file import,
 * TrainingPeaks access and workout images. Each test gets the logged-in user and backend from
 * LoggedInTest. The tests run in the "cloud" collection, so xUnit runs them one after another
 * rather than in parallel. Most tests sync first, because later asserts read the manager's cached
 * lists and look up workouts by id.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Api;
using alroVel.User;
using alroVel.User.Social;
using alroVel.Workout;
using alroVel.Workout.Tp;
using Xunit;
using static alroVel.Tests.CloudTestServer;

namespace alroVel.Tests
{
    /// <summary>Workout jobs of the backend against the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class WorkoutsTests : LoggedInTest
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so this field is assigned again
        /// for every fact.
        /// </summary>
        private readonly dravivioWorkoutManager workouts;

        public WorkoutsTests()
        {
            workouts = backend.Workouts;
        }

        /// <summary>
        /// Task.Wait wraps a fault in AggregateException, so this returns the inner exception for
        /// callers to check its type. A task still running after 15 s makes Wait return false
        /// without throwing, and Assert.Throws then fails.
        /// </summary>
        private static Exception Fails(Task task)
        {
            var e = Assert.Throws<AggregateException>(() => task.Wait(15000));
            return e.InnerException;
        }

        private void SyncWorkouts()
        {
            // Both passes must report success, so a sync over data that is already synced must not
            // fail.
            Assert.True(RoutesTests.Sync(workouts));
            Assert.True(RoutesTests.Sync(workouts));
        }

        /// <summary>
        /// The handler is attached before begin() runs, so a finish raised during the begin call is
        /// still caught. TrySetResult ignores any later raise, and the handler is detached
        /// afterwards so it cannot complete a later find.
        /// </summary>
        private dravivioWorkout[] Find(Func<bool> begin)
        {
            var result = new TaskCompletionSource<dravivioWorkout[]>();
            dravivioWorkoutManager.dravivioWorkoutManagerAction finished = m => result.TrySetResult(m.FindingRoutesResult);
            workouts.WorkoutFindFinished += finished;
            Assert.True(begin());
            Wait(result.Task);
            workouts.WorkoutFindFinished -= finished;
            return result.Task.Result;
        }

        [Fact]
        public void CategoriesAndTheirListsSyncAndLoadFromDisk()
        {
            SyncWorkouts();
            Assert.Equal(new[] { "Popular", "My workouts", "Favourites", "TrainingPeaks" }, workouts.Categories.Select(c => c.Name));
            // The order is the one the server gives, not sorted by id.
            Assert.Equal(new[] { 2, 1, 3 }, workouts.PopularWorkouts.Select(w => w.Id));
            Assert.Equal(4, workouts.MyWorkouts.Single().Id);
            Assert.Same(workouts.GetWorkoutById(4), workouts.MyWorkouts.Single());

            // This is a second manager for the same user, built from files, so its lists and
            // segment details must come from what the sync wrote to disk.
            var reloaded = new dravivioWorkoutFileBaseManager(user);
            Assert.Equal(2, reloaded.MyWorkouts.Single().Segments.Count);
            Assert.Equal(new[] { 2, 1, 3 }, reloaded.PopularWorkouts.Select(w => w.Id));
        }

        [Fact]
        public void FindWithFiltersAndPremiumOfTheOlderModel()
        {
            var power = Find(() => workouts.BeginFind(new dravivioWorkoutFindRequest() { WorkoutType = dravivioWorkoutType.Power }));
            // Ids are sorted before comparing because the order of find results is not checked.
            Assert.Equal(new[] { 2, 4 }, power.Select(w => w.Id).OrderBy(i => i));
            var premium = Find(() => workouts.BeginFindRoutes(new dravivioWorkoutFindRequest() { Premium = true }));
            Assert.True(premium.Single().Premium);
        }

        [Fact]
        public void DetailFavouriteRenameAndPasses()
        {
            SyncWorkouts();
            dravivioWorkout sweetSpot = Wait(workouts.DownloadWorkoutById(1));
            Assert.Equal(7, sweetSpot.Segments.Count);
            Assert.Equal(3300, sweetSpot.Duration);
            Assert.Equal("Spin easy", sweetSpot.Instructions.Single().Text);

            // This refetches the manager's cached instance, because the favourites list is later
            // asserted to hold that same object.
            sweetSpot = workouts.GetWorkoutById(1);
            Assert.True(Wait(workouts.FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add, sweetSpot)));
            Assert.True(RoutesTests.Sync(workouts.GetWorkoutsByCategoryId(3)));
            Assert.Same(sweetSpot, workouts.GetWorkoutsByCategoryId(3).Single());

            dravivioWorkout own = workouts.MyWorkouts.Single();
            Assert.True(workouts.ChangeWorkoutName(own, "Openers").Wait(15000));
            Assert.Equal("Openers", Wait(workouts.DownloadWorkoutById(own.Id)).Name);
            Assert.IsAssignableFrom<alroVelException>(Fails(workouts.ChangeWorkoutName(sweetSpot, "Mine now")));
            Assert.Equal("Sweet Spot 3x10", sweetSpot.Name);

            var passes = Wait(workouts.GetWorkoutPassageList(1, 10));
            Assert.Equal(new[] { "demo", "riverside" }, passes.Select(p => p.UserName));
        }

        [Fact]
        public void AFileIsImportedOnceAndAnUnknownFormatIsRefused()
        {
            SyncWorkouts();
            // The course data gives 0–5 at 100, 5–6 at 250 and 6–10 at 120. The asserts expect
            // three power segments of 100, 250 and 120, and a duration of 600, so 10 counts as ten
            // minutes.
            var erg = new dravivioWorkoutImportRequest()
            {
                FileName = "openers.erg",
                Content = "[COURSE HEADER]\nDESCRIPTION = Openers\n[END COURSE HEADER]\n[COURSE DATA]\n0 100\n5 100\n5 250\n6 250\n6 120\n10 120\n[END COURSE DATA]\n"
            };
            dravivioWorkoutImportResult first = Wait(workouts.Import(erg));
            Assert.True(first.IsNew);
            Assert.Equal("Openers", first.Workout.Name);
            Assert.Equal(dravivioWorkoutType.Power, first.Workout.Type);
            Assert.Equal(new float[] { 100, 250, 120 }, first.Workout.Segments.Select(s => s.Value));
            Assert.Equal(600, first.Workout.Duration);
            Assert.Contains(first.Workout, workouts.MyWorkouts);

            // Importing the same file again must return the existing workout, flagged as not new.
            dravivioWorkoutImportResult again = Wait(workouts.Import(erg));
            Assert.False(again.IsNew);
            Assert.Same(first.Workout, again.Workout);

            // A .zwo file is refused with an API exception.
            Assert.IsAssignableFrom<dravivioApiException>(Fails(workouts.Import(new dravivioWorkoutImportRequest() { FileName = "ride.zwo", Content = "<workout_file/>" })));
        }

        [Fact]
        public void TrainingPeaksWorkoutsNeedAConnection()
        {
            SyncWorkouts();
            // Before a TrainingPeaks connection exists, listing workouts fails as not authorized.
            Assert.IsType<dravivioApiNotAuthorizedForRemoteApiException>(Fails(workouts.GetTpWodList()));

            var connect = new dravivioApiOperationSocialConnectViaLogin(user, dravivioUserSocialConnectionType.TrainingPeaks, "tp-demo", "secret");
            Assert.True(connect.Start().Wait(15000) && connect.Success);

            dravivioTpWodWorkout wod = Wait(workouts.GetTpWodList()).Single();
            Assert.Equal(230, wod.FTP);
            dravivioWorkout imported = Wait(workouts.ImportTpWod(wod.Id));
            Assert.Equal("TP Tempo", imported.Name);
            // The imported workout becomes the only entry of category 11.
            Assert.Same(imported, workouts.GetWorkoutsByCategoryId(11).Single());
        }

        [Fact]
        public void WorkoutImageShowsTheSegmentsUnderTheScale()
        {
            SyncWorkouts();
            dravivioWorkout vo2 = workouts.GetWorkoutById(2);
            using (Bitmap image = dravivioWorkoutImageGenerator.GetImageForWorkout(vo2, 70, 250, new Size(330, 100)))
            {
                Assert.Equal(new Size(330, 100), image.Size);
                // The top-left corner must stay the white background.
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 2).ToArgb());
                // 320 W at FTP 250 is 128 %, drawn up to 128/150 of the height; 150 W (60 %) only to 40 %.
                Assert.NotEqual(Color.White.ToArgb(), image.GetPixel(113, 30).ToArgb());
                // At x=50 the 150 W bar covers only the lower 40 of the 100 rows (rows 60–99), so
                // row 30 is white and row 90 is drawn.
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(50, 30).ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), image.GetPixel(50, 90).ToArgb());
            }
            // A zero-width image size is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => dravivioWorkoutImageGenerator.GetImageForWorkout(vo2, 70, 250, new Size(0, 100)));
        }
    }
}
