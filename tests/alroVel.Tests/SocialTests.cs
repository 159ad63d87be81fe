/*
 * Checks the social features of a logged-in backend against the cloud test server: challenges with
 * registration, detail and invitations, the dashboard with promos, career tasks and notifications,
 * read marks, and online race registration, live data and race end. Data is seeded or changed
 * directly in the server's state tables, then the backend's managers are synced or called and
 * their results compared, often also against a file-based manager rebuilt from disk. Code reads
 * the error code from calls that throw, since Wait and Result wrap the failure in an
 * AggregateException.
 */
using System;
using System.Linq;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Notification;
using alroVel.OnlineRace;
using alroVel.Training;
using alroVel.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>Challenges, dashboard, notifications and online races against the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class SocialTests : LoggedInTest
    {
        private static int Code(Action action)
        {
            // ThrowsAny accepts derived types, so both a direct alroVelException and an
            // AggregateException from Wait or Result pass; for the latter the inner exception is
            // checked.
            var e = Assert.ThrowsAny<Exception>(action);
            var api = Assert.IsAssignableFrom<alroVelException>(e is AggregateException ? e.InnerException : e);
            return api.Error.Code;
        }

        [Fact]
        public void ChallengesAreListedDetailedJoinedAndFriendsInvited()
        {
            // A second account, user 2, is made the logged-in user's friend, so the challenge
            // detail lists exactly one friend to invite.
            cloud.Server.State.Table("accounts").Add(new JObject { ["userid"] = 2, ["username"] = "pal", ["sex"] = "female", ["countryid"] = "de", ["careerlevel"] = new JObject { ["name"] = "Rookie" } });
            cloud.Server.AddFriends(user.Id, 2);
            dravivioChallengeManager challenges = backend.Challenges;
            Assert.True(CloudTestServer.Sync(challenges.ChallengeInfos));
            Assert.Equal(3, challenges.ChallengeInfos.Count);
            dravivioChallengeInfo hill = challenges.GetChallengeInfoById(2);
            Assert.True(hill.Ongoing);
            Assert.False(challenges.GetChallengeInfoById(3).Ongoing);
            Assert.False(hill.IsSigned);

            // Registration sets IsSigned on the same info object that the manager handed out.
            Assert.True(challenges.RegisterToChallenge(hill).Result);
            Assert.True(hill.IsSigned);
            // kept on disk
            Assert.True(new dravivioChallengeFileBasedManager(user).GetChallengeInfoById(2).IsSigned);

            dravivioChallenge detail = null;
            GenericValueAction<dravivioChallenge> finished = c => detail = c;
            challenges.ChallengeDownloadFinished += finished;
            // The check below relies on the event having set detail by the time Wait returns.
            challenges.BeginDownloadChallengeDetail(2).Wait();
            Assert.NotNull(detail);
            Assert.Same(detail, challenges.GetChallengeByID(2));
            Assert.Equal(dravivioChallengeSegmentType.DistanzStrecke, detail.Segments[0].Info.Type);
            Assert.Equal(1, detail.MyPosition);
            Assert.Equal(user.Id, Assert.Single(detail.Results).UserID);
            Assert.Equal(dravivioChallengeRecommendationType.Route, Assert.Single(detail.Recommendations).Type);

            dravivioChallengeFriendInfo pal = Assert.Single(detail.Friends);
            Assert.False(pal.IsInvited);
            // A successful invite flips IsInvited on the friend info; the unknown user id 99 is
            // refused with false rather than an exception.
            Assert.True(challenges.SendChallengeInvitation(2, pal).Result);
            Assert.True(pal.IsInvited);
            Assert.False(challenges.SendChallengeInvitation(2, new dravivioChallengeFriendInfo { UserID = 99 }).Result);
        }

        [Fact]
        public void DashboardBringsPromosChallengesTasksAndNotifications()
        {
            dravivioDashboard dashboard = backend.DashboardManager.Dashboard;
            Assert.True(CloudTestServer.Sync(dashboard));
            // the promo not meant for the app is left out; an empty panorama image falls back to imgurl
            Assert.Equal(new[] { dravivioDashboardPromoType.InAppRoute, dravivioDashboardPromoType.InAppWorkout }, dashboard.Promos.Select(p => p.Type).ToArray());
            Assert.Equal("http://127.0.0.1/promo/1.png", dashboard.Promos[0].ImgUrl);
            Assert.Equal("http://127.0.0.1/promo/2pan.png", dashboard.Promos[1].ImgUrl);
            Assert.Equal(new[] { 1, 2 }, dashboard.ChallengeInfos.Select(c => c.ID).OrderBy(x => x));
            Assert.Equal(6, dashboard.CareerTasks.Count);
            // The dashboard holds one notification id, and the notification list also receives the
            // Welcome notification with id 1.
            Assert.Equal(new[] { new dravivioNotificationUniqueId(1, 2) }, dashboard.NotificationIds);
            Assert.Contains(backend.Notifications.NotificationList.ToArray(), n => n.Id == 1 && n.Title == "Welcome");

            // The manager rebuilt from disk gives back the same promo and task counts.
            var again = new dravivioDashboardFileBasedManager(user, backend.Notifications.NotificationList);
            Assert.Equal(2, again.Dashboard.Promos.Count);
            Assert.Equal(6, again.Dashboard.CareerTasks.Count);
        }

        [Fact]
        public void CareerTasksCountTheRidesOfTheirType()
        {
            foreach (var type in new[] { dravivioTrainingType.FTPTest, dravivioTrainingType.Route, dravivioTrainingType.Workout, dravivioTrainingType.OnlineRace, dravivioTrainingType.FreeRide })
                ActivityTests.Upload(ActivityTests.Record(backend.Activities, type));
            dravivioDashboard dashboard = backend.DashboardManager.Dashboard;
            Assert.True(CloudTestServer.Sync(dashboard));
            // FTP test, routes (3), workout, challenge, online race, metres climbed (1000)
            Assert.Equal(new[] { 1, 1, 1, 0, 1, 0 }, dashboard.CareerTasks.Select(t => t.UserValue));
            // With the targets named above, the single FTP test, workout and online race finish
            // their tasks, while one route out of three does not.
            Assert.Equal(new[] { true, false, true, false, true, false }, dashboard.CareerTasks.Select(t => t.IsFinished));
        }

        [Fact]
        public void PendingNotificationsAreSyncedAndMarkedRead()
        {
            dravivioNotificationList list = backend.Notifications.NotificationList;
            Assert.True(CloudTestServer.Sync(list));
            // the expired one is not pending
            Assert.Equal(new[] { 1, 2 }, list.Select(n => n.Id).OrderBy(x => x));
            dravivioNotification news = list.First(n => n.Id == 2);
            Assert.False(news.IsReadAny);

            // The read mark is first set only locally; IsReadAny takes the local mark as well as
            // the server's.
            news.IsReadLocal = true;
            news.Save();
            Assert.True(news.IsReadAny);
            // the list was just fetched, so this round sends the read mark
            Assert.True(CloudTestServer.Sync(list));
            Assert.True(news.IsRead);
            // After the round the server's mark is set and the local one is cleared, and the
            // server holds exactly one read row for the user.
            Assert.False(news.IsReadLocal);
            Assert.Single(cloud.Server.State.Of("notificationreads", user.Id));
            Assert.True(new dravivioNotificationFileBasedManager(user).NotificationList.First(n => n.Id == 2).IsRead);
        }

        [Fact]
        public void OnlineRaceRegistrationDataExchangeAndEnd()
        {
            dravivioOnlineRaceManager races = backend.OnlineRaceManager;
            // The race starts in 10 minutes, so it is still open for entering.
            int raceId = cloud.Server.AddRace(1, TimeSpan.FromMinutes(10));
            Assert.True(CloudTestServer.Sync(races));
            // the seeded ones are listed, one of them with a password
            Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(id => races.FindRaceById(id).Password != null));
            dravivioOnlineRace race = races.FindRaceById(raceId);
            Assert.Equal(dravivioOnlineRaceStatus.Entering, race.Status);
            Assert.False(race.IsRiderRegistered(user.Id));

            races.RegisterToRace(raceId).Wait();
            race = races.GetFreshRace(raceId).Result;
            Assert.Equal(dravivioOnlineRiderStatus.Registered, race.GetRiderById(user.Id).Status);

            // started: no more registrations, live data goes both ways
            int late = cloud.Server.AddRace(1, TimeSpan.FromMinutes(-1));
            // A race that started a minute ago refuses registration with 4062, which surfaces
            // through Wait.
            Assert.Equal(4062, Code(() => races.RegisterToRace(late).Wait()));
            JObject onServer = cloud.Server.State.Find("races", "id", raceId);
            // Moving the start a minute into the past on the server makes the next fetch report
            // the race as Running.
            onServer["starttime"] = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            race = races.GetFreshRace(raceId).Result;
            Assert.Equal(dravivioOnlineRaceStatus.Running, race.Status);
            dravivioOnlineRider me = race.GetRiderById(user.Id);
            me.Status = dravivioOnlineRiderStatus.Running;
            me.Distance = 500;
            me.Power = 250;
            me.RideTime = 60;
            // RefreshRidersData sends the rider's values, so the server's rider entry gets a
            // distance of 500 and the status running.
            races.RefreshRidersData(race).Wait();
            Assert.Equal(500, (double)onServer["riders"][0]["distance"]);
            Assert.Equal("running", (string)onServer["riders"][0]["status"]);

            // With a start three hours back, refreshing fails with 4061.
            onServer["starttime"] = DateTime.Now.AddHours(-3).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Equal(4061, Code(() => races.RefreshRidersData(race).Wait()));

            // No clock offset is set here, so the difference stays near zero.
            Assert.InRange(races.GetServerTimeDiff().Result.TotalSeconds, -5, 5);
        }

        [Fact]
        public void UnregisteringFromARaceFreesThePlace()
        {
            dravivioOnlineRaceManager races = backend.OnlineRaceManager;
            // With maxUsers 1, the single place is taken by the registration below.
            int raceId = cloud.Server.AddRace(1, TimeSpan.FromMinutes(10), maxUsers: 1);
            races.RegisterToRace(raceId).Wait();
            races.UnregisterFromRace(raceId).Wait();
            Assert.Empty(cloud.Server.State.Find("races", "id", raceId)["riders"]);
            // Unregistering a second time finds no registration and fails with 404.
            Assert.Equal(404, Code(() => races.UnregisterFromRace(raceId).Wait()));
        }
    }
}
