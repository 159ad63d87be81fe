/*
 * Tests that run trainings through the backend the way the client does: a local member is added,
 * the training is created and started, the test waits with WaitFor, ends it, and then checks the
 * activity and the server's copy. ConnectMock enables the user's device manager, scans for the
 * single Mock trainer type and creates the discovered trainer, and Series reads one attribute's
 * samples from an activity. Static settings such as TrainingAutoStopTime and MockDeviceAsReal are
 * changed only inside a test and restored in finally or Dispose. Dispose cancels any running
 * training before the backend and server are disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using alroVel.Training;
using alroVel.Training.Freeride;
using alroVel.Training.FTPTest;
using alroVel.Training.Member;
using alroVel.Training.NetRace;
using alroVel.OnlineRace;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.Route.RouteRecords;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Workout;
using Newtonsoft.Json.Linq;
using Xunit;
using static alroVel.Tests.CloudTestServer;

namespace alroVel.Tests
{
    /// <summary>
    /// Trainings started through the backend as the client starts them, ridden on the project's own
    /// Mock trainer (its simulated rider pushes about 150 W).
    /// </summary>
    [Collection("cloud")]
    public class TrainingTests : LoggedInTest
    {
        public override void Dispose()
        {
            // The running training is cancelled before base.Dispose disposes the backend and the
            // server.
            backend.RunningTraining?.Cancel();
            user.SetDeviceManagerEnable(false);
            // MockDeviceAsReal is static, so it is reset here to keep it from carrying into later
            // tests.
            dravivioApplicationBackendConfig.MockDeviceAsReal = false;
            base.Dispose();
        }

        /// <summary>The Mock trainer as the user's trainer; asReal makes the backend treat it as a real one.</summary>
        private void ConnectMock(bool asReal)
        {
            dravivioApplicationBackendConfig.MockDeviceAsReal = asReal;
            // The selected bike is given one gear when it has none.
            if (user.Bikes.SelectedBike.Gears.Count == 0)
                user.Bikes.SelectedBike.Gears.Add(new dravivioGear(50, 15));
            user.SetDeviceManagerEnable(true);
            var manager = user.DeviceManager;
            // Single fails unless exactly one Mock trainer type exists.
            var mockType = dravivioMockTrainerTypeFactory.CreateTrainerTypes().Single();
            // The handler is attached before the scan starts, so the finish event cannot be
            // missed. Await fails after 45 s.
            CloudTestServer.Await<object>(done =>
            {
                manager.TrainerDiscoverFinished += m => done(m);
                Assert.True(manager.ScanForNewTrainers(mockType));
            });
            // Single fails unless the scan found exactly one trainer.
            manager.CreateTrainer(manager.DiscoveredTrainers.Single());
        }

        private static float[] Series(dravivioActivity activity, dravivioAttribute attribute)
        {
            var ts = activity.GetTimeseries(attribute);
            // A missing series gives an empty array, so length checks still work.
            return ts == null ? new float[0] : ts.SerializeValues;
        }

        [Fact]
        public void PedallingPausesResumesAndStopsTheRide()
        {
            int before = dravivioApplicationBackendConfig.TrainingAutoStopTime;
            // The auto-stop time is static; it is set to 10 s for this test and restored in
            // finally.
            dravivioApplicationBackendConfig.TrainingAutoStopTime = 10;
            try
            {
                var checker = new dravivioPedalingChangeChecker();
                DateTime t0 = DateTime.Now;
                // Pedalling at t0 and t0 + 2 s reports nothing. At t0 + 3 s it is confirmed as
                // AutoResume, and at t0 + 5 s it is not reported again.
                Assert.Null(checker.CheckPedaling(t0));
                Assert.Null(checker.CheckPedaling(t0.AddSeconds(2)));
                Assert.Equal(dravivioPedalingChangeType.AutoResume, checker.CheckPedaling(t0.AddSeconds(3)).ChangeType);
                Assert.Null(checker.CheckPedaling(t0.AddSeconds(5)));

                // stopping at 100 s: paused 3 s later, stopped after the auto-stop time
                Assert.Null(checker.CheckNotPedaling(t0.AddSeconds(100)));
                Assert.Null(checker.CheckNotPedaling(t0.AddSeconds(102)));
                // AutoPause comes at 103 s, 3 s after stopping at 100 s. AutoStop comes at 110 s,
                // the 10 s auto-stop time after the stop, and nothing more is reported at 120 s.
                Assert.Equal(dravivioPedalingChangeType.AutoPause, checker.CheckNotPedaling(t0.AddSeconds(103)).ChangeType);
                Assert.Null(checker.CheckNotPedaling(t0.AddSeconds(105)));
                Assert.Equal(dravivioPedalingChangeType.AutoStop, checker.CheckNotPedaling(t0.AddSeconds(110)).ChangeType);
                Assert.Null(checker.CheckNotPedaling(t0.AddSeconds(120)));
                Assert.False(checker.IsPedaling);
            }
            finally
            {
                dravivioApplicationBackendConfig.TrainingAutoStopTime = before;
            }
        }

        [Fact]
        public void FreeRideIsRecordedAndItsActivityUploaded()
        {
            // This test uploads its ride, so the Mock trainer is treated as a real one.
            ConnectMock(true);
            var training = new dravivioTrainingFreeride();
            var rider = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            // one training at a time
            Assert.False(backend.CreateTraining(new dravivioTrainingFreeride()));
            // Setting ResistancePower leaves the free ride in power mode, which the SlopeMode
            // check confirms.
            rider.ResistancePower = 180;
            Assert.True(training.Start());
            Assert.False(training.SlopeMode);

            // The ride runs for more than 32 s, with up to 45 s allowed.
            WaitFor(() => training.ElapsedTime > 32, 45000);
            Assert.True(rider.IsPedaling);
            // the client shows the lap just closed as PreviousLap when the new one is added
            dravivioActivityLap previousAtAdd = null;
            // The handler records PreviousLap at the moment the new lap is added.
            rider.Activity.Laps.ItemAdded += (s, e) => previousAtAdd = rider.PreviousLap;
            var closed = rider.CreateLap();
            // A lap can be missing only when the activity holds a single lap.
            Assert.True(closed != null || rider.Activity.Laps.Count == 1);
            Assert.Same(closed, previousAtAdd);
            // End clears the backend's running training, which lets a new one be created.
            Assert.True(training.End());
            Assert.Null(backend.RunningTraining);

            dravivioActivity activity = rider.Activity;
            float[] power = Series(activity, dravivioAttribute.Power);
            // Power is sampled about once a second, so roughly 32 s of riding gives between 30 and
            // 34 samples.
            Assert.InRange(power.Length, 30, 34);
            // a second without a valid reading is kept as NaN
            Assert.InRange(power.Where(v => !float.IsNaN(v)).Average(), 100, 200);
            Assert.True(activity.Distance > 100);
            // The upload happens after End and runs in the background, so the test waits up to 20
            // s for Finished.
            WaitFor(() => activity.State == dravivioActivityState.Finished, 20000);
            JObject onServer = Assert.Single(cloud.Server.State.Of("activities", user.Id));
            Assert.Equal(activity.Id, (int)onServer["workoutid"]);
            Assert.Equal(1, (int)onServer["activitysourcetype"]);
        }

        [Fact]
        public void RideLeftPausedStopsAfterTheAutoStopTime()
        {
            int before = dravivioApplicationBackendConfig.TrainingAutoStopTime;
            // The auto-stop time is lowered to 5 s here.
            dravivioApplicationBackendConfig.TrainingAutoStopTime = 5;
            try
            {
                ConnectMock(false);
                var training = new dravivioTrainingFreeride();
                var rider = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
                training.AddMember(rider);
                Assert.True(backend.CreateTraining(training));
                // auto pause on, as in the client: pedalling stopped pauses the ride
                DateTime? stopped = null;
                // The handler pauses the training on AutoPause, as the client does, and records
                // the time of AutoStop.
                GenericValueAction<dravivioPedalingChange> onChange = c =>
                {
                    if (c.ChangeType == dravivioPedalingChangeType.AutoPause)
                        training.Pause();
                    else if (c.ChangeType == dravivioPedalingChangeType.AutoStop)
                        stopped = DateTime.Now;
                };
                rider.PedalingChanged += onChange;
                training.Start();
                WaitFor(() => rider.IsPedaling, 10000);

                ((dravivioDeviceMockInfo)user.DeviceManager.Trainer.ResistanceContorollerDevice.DeviceInfo).Power = 0;
                // The stop is timed from the moment the Mock trainer's power is set to 0.
                DateTime left = DateTime.Now;
                WaitFor(() => stopped != null, 15000);
                Assert.True(training.IsPaused);
                // AutoStop comes about 5 s after pedalling stops; the upper bound of 8 s leaves
                // room for detecting the stop.
                Assert.InRange((stopped.Value - left).TotalSeconds, 4.5, 8);
                // This keeps onChange reachable until the wait is over.
                GC.KeepAlive(onChange);
            }
            finally
            {
                dravivioApplicationBackendConfig.TrainingAutoStopTime = before;
            }
        }

        [Fact]
        public void ShortRideOnTheMockTrainerIsNotKept()
        {
            ConnectMock(false);
            var training = new dravivioTrainingFreeride();
            var rider = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            training.Start();
            // Two power samples are enough to confirm the ride is recording before it is paused.
            WaitFor(() => Series(rider.Activity, dravivioAttribute.Power).Length >= 2, 10000);
            Assert.True(training.Pause());
            Assert.True(training.IsPaused);
            Assert.True(training.Resume());
            training.End();

            // The short ride is kept nowhere: not by the manager, not in its info list, and not on
            // the server.
            Assert.False(backend.Activities.HasActivity(rider.Activity));
            Assert.DoesNotContain(rider.Activity.Info, backend.Activities.ActivityInfos.ToArray());
            Assert.Empty(cloud.Server.State.Of("activities", user.Id));
        }

        [Fact]
        public void ResumedRideGoesOnInItsActivitysOwnStreams()
        {
            ConnectMock(false);
            // a ride saved after 2 s
            var activity = backend.Activities.CreateNewActivity();
            var power = new dravivioActivityTimeseries(dravivioAttribute.Power);
            power.AddValue(150);
            power.AddValue(150);
            activity.Timeseries.Add(power);
            var training = new dravivioTrainingFreeride();
            var rider = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, activity);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            training.Start();
            // Four samples means two were appended after the two already saved.
            WaitFor(() => power.Values.Count >= 4, 10000);
            training.End();
            // Resuming appends to the same power series instead of adding a second one.
            Assert.Same(power, Assert.Single(activity.Timeseries, ts => ts.Attribute == dravivioAttribute.Power));
        }

        [Fact]
        public void WarmUpAndCoolDownCountOnlyAfterPedallingIsConfirmed()
        {
            ConnectMock(false);
            // the Mock remote control, which presses a button every 1.5 s
            var manager = user.DeviceManager;
            // MockDeviceAsReal is true only for the device scan and is reset to false right after
            // it.
            dravivioApplicationBackendConfig.MockDeviceAsReal = true;
            CloudTestServer.Await<object>(done =>
            {
                manager.DeviceDiscoverFinished += m => done(m);
                Assert.True(manager.ScanForNewDevices());
            });
            dravivioApplicationBackendConfig.MockDeviceAsReal = false;
            // The remote control is the one discovered device that supports no attributes.
            var remote = (dravivioIDeviceRemoteControl)manager.CreateDevice(manager.DiscoveredDevices.Single(i => i.SupportedAttributes.Count == 0));
            var training = new dravivioTrainingFreeride();
            var rider = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            training.WarmpUpResistance = 100;
            Assert.True(training.StartWarmpUp());
            Assert.True(training.WarmUpActive);
            // the first seconds of pedalling only confirm it and are not counted
            WaitFor(() => training.ElapsedWarmUpTime > 0, 10000);
            // The first positive reading of elapsed warm-up is below 1.5 s, so counting began only
            // once pedalling was confirmed.
            Assert.InRange(training.ElapsedWarmUpTime, 0.01, 1.5);
            // Start ends the warm-up. Cool-down is refused while the main training runs and
            // allowed only after End.
            Assert.True(training.Start());
            Assert.False(training.WarmUpActive);
            Assert.False(training.StartCoolDown());
            Assert.True(training.End());
            Assert.True(training.StartCoolDown());
            Assert.True(training.CoolDownActive);
            // each press reaches the rider once
            int pressed = 0, reached = 0;
            dravivioTrainingLocalUser.MemberRemoteControlAction onReach = (m, a) => Interlocked.Increment(ref reached);
            RemoteControlAction onPress = (r, a) => Interlocked.Increment(ref pressed);
            rider.RemoteControlAction += onReach;
            remote.onRemoteControlAction += onPress;
            WaitFor(() => pressed >= 2, 5000);
            // The 200 ms pause gives the last press time to reach the rider before the counts are
            // compared.
            Thread.Sleep(200);
            Assert.Equal(pressed, reached);
            // Start is refused during cool-down, and End finishes the cool-down.
            Assert.False(training.Start());
            Assert.True(training.End());
            Assert.False(training.CoolDownActive);
        }

        [Fact]
        public void WorkoutSegmentsSetThePowerAndShowInstructions()
        {
            ConnectMock(false);
            var workout = new dravivioWorkout { Name = "Steps", Type = dravivioWorkoutType.Power };
            // The segments are 2 s at 120 W and then 3 s at 220 W, 5 s in all. The instruction
            // appears at 1 s and stays for 2 s.
            workout.Segments.Add(new dravivioWorkoutSegment { Duration = 2, Value = 120 });
            workout.Segments.Add(new dravivioWorkoutSegment { Duration = 3, Value = 220, Text = "Hard" });
            workout.Instructions.Add(new dravivioWorkoutInstruction { TimeFromStart = 1, ShowTimeDuration = 2, Text = "Go" });
            var training = new dravivioTrainingWorkout(workout);
            var rider = new dravivioTrainingWorkoutLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            var shown = new List<string>();
            GenericValueAction<dravivioWorkoutInstruction> onInstruction = i => shown.Add(i.Text);
            training.ShowInstruction += onInstruction;
            Assert.True(backend.CreateTraining(training));
            training.Start();

            // the last segment's end ends the training
            WaitFor(() => training.IsFinished, 15000);
            // The instruction is shown exactly once.
            Assert.Equal(new[] { "Go" }, shown);
            float[] target = Series(rider.Activity, dravivioAttribute.TargetPower);
            // The target power follows the segments, from the first segment's 120 W to the last
            // segment's 220 W.
            Assert.Equal(120, target.First());
            Assert.Equal(220, target.Last());
            // A segment without text names its lap by its value in watts; a segment with text uses
            // the text.
            Assert.Equal(new[] { "120 W", "Hard" }, rider.Activity.Laps.Select(l => l.Name));
        }

        [Fact]
        public void FtpTestEndedBeforeTheMeasuringGivesNoNewFtp()
        {
            ConnectMock(true);
            var training = new dravivioTrainingFTPTest(200, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
            var rider = new dravivioTrainingFTPTestLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            training.Start();
            // warm-up at half the target, then the 20 minutes at 105 %; no pausing there
            WaitFor(() => training.CurrentSegment == training.Workout.Segments[1], 10000);
            // Pause is refused in the second segment, and SkipSegment does not move past it.
            Assert.False(training.Pause());
            training.SkipSegment();
            Assert.Same(training.Workout.Segments[1], training.CurrentSegment);
            training.End();

            // A test ended early still gets an FTP result, but it is unsuccessful and keeps the
            // user's current FTP.
            dravivioActivityFTPResult result = rider.Activity.FTPResult;
            Assert.NotNull(result);
            Assert.False(result.Success);
            Assert.Equal(user.FTP, result.NewValue);
            Assert.Equal(dravivioTrainingType.FTPTest, rider.Activity.TrainingType);
        }

        /// <summary>60 m: 30 m at 10 %, then flat.</summary>
        private static dravivioRoute ShortHill()
        {
            // The climb is 3 m over the first 30 m, which is 10 %. The last 30 m are flat and end
            // at latitude 46.0006.
            var route = new dravivioRoute(new dravivioRouteOverview { ID = 1, Name = "Short hill", Length = 60 });
            route.GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 0, Altitude = 100, Latitude = 46.0, Longitude = 11.0 });
            route.GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 30, Altitude = 103, Latitude = 46.0003, Longitude = 11.0 });
            route.GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 60, Altitude = 103, Latitude = 46.0006, Longitude = 11.0 });
            return route;
        }

        [Fact]
        public void NetRaceJoinsAtTheStartExchangesRidersAndConfirmsTheEnd()
        {
            ConnectMock(false);
            // A second account, id 2, gives the added rider a user name.
            cloud.Server.State.Table("accounts").Add(new JObject { ["userid"] = 2, ["username"] = "pal", ["countryid"] = "de" });
            dravivioOnlineRaceManager races = backend.OnlineRaceManager;
            int raceId = cloud.Server.AddRace(1, TimeSpan.FromSeconds(3));
            races.RegisterToRace(raceId).Wait();
            // The registered user's rider entry is cloned as a template, and its id, name and race
            // number are changed to make the second rider.
            var pal = (JObject)cloud.Server.State.Find("races", "id", raceId)["riders"][0].DeepClone();
            pal["gid"] = 2;
            pal["username"] = "pal";
            pal["racenumber"] = 2;
            ((JArray)cloud.Server.State.Find("races", "id", raceId)["riders"]).Add(pal);
            // The race fetched fresh from the server now includes the second rider.
            dravivioOnlineRace race = races.GetFreshRace(raceId).Result;

            var training = new dravivioTrainingNetRace(races, race, ShortHill(), races.GetServerTimeDiff().Result);
            var rider = new dravivioTrainingProfileNetLocalRacer(training, user, user.Bikes.SelectedBike, backend.Activities);
            Assert.True(backend.CreateTraining(training));
            training.AddMember(rider);
            // the other rider rides along; before the start the local one warms up
            Assert.Contains(training.Members, m => m is dravivioTrainingProfileNetRacer && ((dravivioTrainingProfileNetRacer)m).NetRider.UserName == "pal");
            // Start is refused before the race time. The training then starts on its own, which
            // WaitFor observes.
            Assert.False(training.Start());
            WaitFor(() => training.IsStarted, 10000);

            JObject mine = cloud.Server.State.Find("races", "id", raceId)["riders"].OfType<JObject>().First(r => (int)r["gid"] == user.Id);
            // The server's record for the local rider gets a distance once the rider's progress
            // reaches it.
            WaitFor(() => (double)mine["distance"] > 0, 15000);
            Assert.Equal("running", (string)mine["status"]);
            training.End();
            WaitFor(() => training.EndConfirmed, 10000);
            // left before the line: DNF with the distance ridden
            Assert.Equal("DNF", (string)mine["status"]);
            // The DNF entry keeps the distance the rider had covered, within 3 decimals.
            Assert.Equal(rider.Distance, (double)mine["distance"], 3);
            Assert.Equal(raceId, rider.Activity.NetRaceID);
        }

        [Fact]
        public void RouteIsRiddenUpItsSlopeToTheFinishLine()
        {
            ConnectMock(false);
            var route = ShortHill();
            // another rider's record on the route (5000 m in 1380 s) comes along as a virtual partner
            var filter = new dravivioApiOperationGetRouteRecords.Filter() { UserName = "rivers" };
            // The search by user name must return exactly one record. Wait fails after 15 s.
            dravivioRouteRecord record = Wait(new dravivioVirtualPartnerManager(1, user).SearchAsync(filter, 0, 10)).Single();

            var training = new dravivioTrainingProfile(route, false);
            var rider = new dravivioTrainingProfileLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            var partner = new dravivioTrainingProfileVirtualPartner(training, record);
            training.AddMember(partner);
            bool finished = false;
            dravivioTrainingMemberAction onFinish = m => finished = true;
            rider.onFinish += onFinish;
            training.Start();

            WaitFor(() => rider.Distance > 0, 10000);
            // On the first 30 m the rider's slope is the route's 10 %.
            Assert.Equal(10, rider.Slope, 1);
            WaitFor(() => partner.Distance >= 10, 10000);
            double t = training.ElapsedTime;
            // The record's pace is 5000 / 1380 ≈ 3.62 m/s. The bounds allow the partner up to 2 s
            // late at 3.6 m/s and 1 s ahead at 3.7 m/s.
            Assert.InRange(partner.Distance, 3.6 * (t - 2), 3.7 * (t + 1));
            WaitFor(() => finished, 30000);
            // At the line the rider's values match the last geometry point: 60 m, 103 m altitude,
            // 3 m climbed and latitude 46.0006.
            Assert.Equal(60, rider.Distance, 1);
            Assert.Equal(103, rider.Altitude, 1);
            Assert.Equal(3, rider.Climbed, 1);
            Assert.Equal(46.0006, rider.Latitude, 4);
            // the ride's time stops at the line
            Assert.InRange(rider.Activity.DurationPrecise.TotalSeconds, 3, training.ElapsedTime);
            training.End();
            // The activity takes the Route type and the route's ID of 1.
            Assert.Equal(dravivioTrainingType.Route, rider.Activity.TrainingType);
            Assert.Equal(1, rider.Activity.VirtualRouteId);
        }

        [Fact]
        public void RatingGivenDuringARouteRideReachesTheUploadedActivity()
        {
            ConnectMock(true);
            // At 3000 m the flat route is long enough not to be finished within the ride of about
            // 31 s.
            var route = new dravivioRoute(new dravivioRouteOverview { ID = 1, Name = "Flat", Length = 3000 });
            route.GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 0, Altitude = 100, Latitude = 46.0, Longitude = 11.0 });
            route.GeometryPoints.Add(new dravivioRouteGeometryPoint { Distance = 3000, Altitude = 100, Latitude = 46.027, Longitude = 11.0 });
            var training = new dravivioTrainingProfile(route, false);
            var rider = new dravivioTrainingProfileLocalUser(training, user, user.Bikes.SelectedBike, backend.Activities);
            training.AddMember(rider);
            Assert.True(backend.CreateTraining(training));
            training.Start();
            WaitFor(() => rider.Activity != null, 10000);
            // as the route's rating panel sends it
            rider.Activity.Rating = 4;
            // The ride runs past 31 s, about as long as the free ride that gets uploaded and
            // unlike the short ride that is not kept.
            WaitFor(() => training.ElapsedTime > 31, 45000);
            training.End();

            WaitFor(() => rider.Activity.State == dravivioActivityState.Finished, 20000);
            JObject onServer = Assert.Single(cloud.Server.State.Of("activities", user.Id));
            // A route ride is stored with source type 2, and the rating set during the ride
            // arrives on the server.
            Assert.Equal(2, (int)onServer["activitysourcetype"]);
            Assert.Equal(4, (int)onServer["rating"]);
        }
    }
}
