/*
 * Tests that build a ride by hand, check the statistics computed from it, and follow it through
 * upload, list sync, detail download, deletion and sponsorship lookup against the local cloud
 * server. Record fills an activity with 120 samples and a lap, then refreshes its statistic.
 * Upload takes an activity from Record, or from a test that builds one itself, marks it for
 * import, and polls until the server's answer moves it out of the import states. The backend, user
 * and server come from LoggedInTest and are fresh for each test, so each test uploads its own
 * activity.
 */
using System;
using System.Linq;
using System.Threading;
using alroVel.Activity;
using alroVel.Activity.Sponsorship;
using alroVel.Training;
using alroVel.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>Activities of the logged user against the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class ActivityTests : LoggedInTest
    {
        /// <summary>A recorded ride: 60 s at 100 W then 60 s at 300 W, heart rate, speed and one lap.</summary>
        internal static dravivioActivity Record(dravivioActivityManager manager, dravivioTrainingType type = dravivioTrainingType.FreeRide)
        {
            dravivioActivity activity = manager.CreateNewActivity();
            activity.TrainingType = type;
            activity.ActivityName = "test ride";
            // The start is set five minutes back, which leaves room for the 120 samples before
            // now.
            activity.StartTime = DateTime.Now.AddMinutes(-5);
            activity.SportId = (int)dravivioSport.IndoorBike;
            var power = new dravivioActivityTimeseries(dravivioAttribute.Power);
            var heart = new dravivioActivityTimeseries(dravivioAttribute.HeartRate);
            var speed = new dravivioActivityTimeseries(dravivioAttribute.Speed);
            // The first 60 samples are 100 W at 110 bpm and the last 60 are 300 W at 160 bpm, so
            // average power is (60 × 100 + 60 × 300) / 120 = 200. Speed stays at 10 throughout.
            for (int i = 0; i < 120; i++)
            {
                power.AddValue(i < 60 ? 100 : 300);
                heart.AddValue(i < 60 ? 110 : 160);
                speed.AddValue(10);
            }
            activity.Timeseries.Add(power);
            activity.Timeseries.Add(heart);
            activity.Timeseries.Add(speed);
            // 1190 is the constant speed of 10 times the 119 steps from sample 0 to sample 119,
            // the same span the lap covers.
            activity.Distance = 1190;
            activity.Laps.Add(new dravivioActivityLap { Name = "Lap 1", StartTime = 0, EndTime = 119, StartDistance = 0, EndDistance = 1190, Statistic = new Activity.Statistic.dravivioActivityStatistic(manager.User) });
            // The statistic is computed only after all three series and the lap are in place, and
            // the tests read this result directly.
            activity.Statistic.Refresh(activity, true);
            return activity;
        }

        /// <summary>Uploads as the training does at its end, and waits until the server's answer is in.</summary>
        internal static dravivioActivity Upload(dravivioActivity activity)
        {
            // Import is the state that marks a finished activity for upload. Save stores it before
            // the first forced sync.
            activity.State = dravivioActivityState.Import;
            activity.Save();
            activity.ForceSynchronize();
            // The loop polls at most 200 times, 50 ms apart, which is about 10 s. It stops as soon
            // as the state leaves Import and Importing, and the caller asserts whether the outcome
            // was Finished or Error.
            for (int i = 0; i < 200 && (activity.State == dravivioActivityState.Import || activity.State == dravivioActivityState.Importing); i++)
            {
                Thread.Sleep(50);
                // If a sync ends while the state is still an import state, a new one is started so
                // the wait does not stall.
                if (!activity.SynchronizationRunning)
                    activity.ForceSynchronize();
            }
            return activity;
        }

        [Fact]
        public void RecordedActivityGivesItsStatistics()
        {
            var activity = Record(backend.Activities);
            var stat = activity.Statistic;
            // These numbers trace back to Record: the average is (6000 + 18000) / 120 = 200 and
            // the maximum is the 300 W minute.
            Assert.Equal(200, stat.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Power).Average, 1);
            Assert.Equal(300, stat.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Power).Max, 1);
            // Peaks 0 and 2 can only reach 300 if their whole windows fall inside the 300 W
            // minute.
            Assert.Equal(300, stat.PowerPeaks[0].PeakValue, 1);
            Assert.Equal(300, stat.PowerPeaks[2].PeakValue, 1);
            // Normalized power must land above the 200 W average, because the harder minute weighs
            // more, and cannot exceed the 300 W maximum.
            Assert.InRange(stat.NormalizedPower, 200.5, 300);
            // 300 W is in the 4 to 6 W/kg band of a 72.5 kg rider: one surge, none in the others
            Assert.Equal(new[] { 1, 0, 0, 0 }, stat.PowerSurges.Select(s => s.SurgesCount).ToArray());
            // Every one of the 120 samples falls in exactly one zone, so the zone times sum to the
            // sample count.
            Assert.Equal(120, stat.PowerZonesStatistic.TimeInZones.Sum());
            Assert.Equal(120, stat.HeartRateZonesStatistic.TimeInZones.Sum());

            // a recount starts every counter again, so nothing is counted twice
            stat.RecountAllStatistis(activity);
            Assert.Equal(120, stat.PowerZonesStatistic.TimeInZones.Sum());
            Assert.Equal(120, stat.HeartRateZonesStatistic.TimeInZones.Sum());
            // After the recount the count stays at 120; counting every sample twice would give
            // 240.
            Assert.Equal(120, stat.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Power).Count);

            // the share of 0 W seconds, from a ride that starts standing
            Assert.Equal(25, new Activity.Statistic.dravivioActivityNormalizeValue(dravivioAttribute.Power, new float[] { 0, 100, 100, 100 }).ZeroValueTimePercent);
        }

        [Fact]
        public void LapRefreshedAsTheRideGoesOnCountsEachSampleOnce()
        {
            var activity = backend.Activities.CreateNewActivity();
            var power = new dravivioActivityTimeseries(dravivioAttribute.Power);
            activity.Timeseries.Add(power);
            // The lap has a start time but no end, as a lap that is still running does.
            var lap = new dravivioActivityLap { StartTime = 0, Statistic = new Activity.Statistic.dravivioActivityStatistic(backend.Activities.User) };
            // As the training refreshes its current lap: after 60 s at 100 W, then after 60 s more at 300 W.
            foreach (var watts in new[] { 100, 300 })
            {
                for (int i = 0; i < 60; i++)
                    power.AddValue(watts);
                // The end moves to the sample count, 60 after the first pass and 120 after the
                // second, so the second refresh covers the first minute again.
                lap.EndTime = power.Values.Count;
                lap.Statistic.Refresh(activity, lap);
            }
            // 24 is (60 × 100 + 60 × 300) / 1000. Counting the first minute twice would add 6 and
            // give 30.
            Assert.Equal(24, lap.Statistic.Work, 1);
        }

        [Fact]
        public void FinishedActivityIsUploadedAndGetsTheServersId()
        {
            // Upload returns only once the state has left the import states. Finished means the
            // server accepted the activity.
            var activity = Upload(Record(backend.Activities));
            Assert.Equal(dravivioActivityState.Finished, activity.State);
            // The server must hold exactly one activity for the user, and its workoutid becomes
            // the local Id.
            JObject onServer = Assert.Single(cloud.Server.State.Of("activities", user.Id));
            Assert.Equal((int)onServer["workoutid"], activity.Id);
            // The series stored with atributeid 4 carries all 120 samples.
            Assert.Equal(120, (int)onServer["series"].First(s => (int)s["atributeid"] == 4)["data"].Count());
            Assert.Equal("test ride", (string)onServer["title"]);
            // A free ride is stored with source type 1, while the route ride in TrainingTests gets
            // 2.
            Assert.Equal(1, (int)onServer["activitysourcetype"]);
        }

        [Fact]
        public void UploadTheServerCannotReadEndsInError()
        {
            // Unlike Record's activity, this one has no series, name, sport or distance. Its
            // upload ends in Error with nothing stored on the server.
            var activity = backend.Activities.CreateNewActivity();
            activity.TrainingType = dravivioTrainingType.FreeRide;
            activity.StartTime = DateTime.Now;
            Upload(activity);
            Assert.Equal(dravivioActivityState.Error, activity.State);
            Assert.NotNull(activity.Error);
            Assert.Empty(cloud.Server.State.Of("activities", user.Id));
        }

        [Fact]
        public void ListIsSyncedAndDetailDownloadedWithItsSeries()
        {
            int id = Upload(Record(backend.Activities)).Id;

            // the list comes from the server; the detail is downloaded on demand
            var manager = new dravivioActivityFileBasedManager(user);
            Assert.True(CloudTestServer.Sync(manager.ActivityInfos));
            dravivioActivityInfo info = Assert.Single(manager.ActivityInfos.ToArray(), i => i.Id == id);
            // The list entry already carries the 200 W average without the detail being loaded.
            Assert.Equal(200, info.StatisticAveragePower, 0);
            Assert.Equal(dravivioTrainingType.FreeRide, info.TrainingType);

            // GetOrLoadActivity returns a task, and Result blocks until the download finishes.
            dravivioActivity detail = manager.GetOrLoadActivity(info).Result;
            Assert.Equal(id, detail.Id);
            Assert.Equal(120, detail.GetTimeseries(dravivioAttribute.Power).Values.Count);
            Assert.Equal(10, detail.GetTimeseries(dravivioAttribute.Speed).Values.First(), 1);
            Assert.Equal("Lap 1", Assert.Single(detail.Laps).Name);
            Assert.Equal(300, detail.Statistic.PowerPeaks[0].PeakValue, 0);
            // The downloaded statistic holds seven power peaks and four surge bands.
            Assert.Equal(7, detail.Statistic.PowerPeaks.Count);
            Assert.Equal(4, detail.Statistic.PowerSurges.Count);
            // 100 W falls in the zone up to 105; the sixth zone (300 W) is not among the five the detail gives
            Assert.Equal(new[] { 0, 0, 0, 60, 0, 0 }, detail.Statistic.PowerZonesStatistic.TimeInZones);
            Assert.Equal(200, detail.GetAverageValue(dravivioAttribute.Power), 0);

            // now kept on disk: another manager reads it without the server
            cloud.Server.State.Of("activities", user.Id).First().Remove();
            var again = new dravivioActivityFileBasedManager(user);
            Assert.Equal(120, again.GetOrLoadActivity(again.ActivityInfos.First(i => i.Id == id)).Result.GetTimeseries(dravivioAttribute.Power).Values.Count);
        }

        [Fact]
        public void DeletedActivityIsGoneHereAndOnTheServer()
        {
            var activity = Upload(Record(backend.Activities));
            var manager = new dravivioActivityFileBasedManager(user);
            Assert.True(CloudTestServer.Sync(manager.ActivityInfos));
            var loaded = manager.GetOrLoadActivity(manager.ActivityInfos.First(i => i.Id == activity.Id)).Result;

            // Wait blocks until the deletion is done on both sides. The third check uses a new
            // manager, which shows the entry is also gone from disk.
            manager.DeleteActivity(loaded).Wait();
            Assert.DoesNotContain(manager.ActivityInfos.ToArray(), i => i.Id == activity.Id);
            Assert.Empty(cloud.Server.State.Of("activities", user.Id));
            Assert.DoesNotContain(new dravivioActivityFileBasedManager(user).ActivityInfos.ToArray(), i => i.Id == activity.Id);
        }

        [Fact]
        public void SponsorshipFollowsTheTrainingType()
        {
            // A Route sponsorship is a video of the same training type. Asking for a Workout
            // returns an image of type Unspecify.
            dravivioSponsorship route = backend.Activities.GetSponsorship(dravivioTrainingType.Route, 1).Result;
            Assert.Equal(dravivioContentType.Video, route.ContentType);
            Assert.Equal(dravivioTrainingType.Route, route.Type);
            dravivioSponsorship other = backend.Activities.GetSponsorship(dravivioTrainingType.Workout, 5).Result;
            Assert.Equal(dravivioTrainingType.Unspecify, other.Type);
            Assert.Equal(dravivioContentType.Image, other.ContentType);
        }
    }
}
