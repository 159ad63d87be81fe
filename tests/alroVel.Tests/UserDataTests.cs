/*
 * Runs the logged user's data through synchronizations against the cloud test server. It covers
 * profile fields and the avatar, bikes and the trainer tied to a bike, friends and year
 * statistics, and connections to outside services. It also covers the subscription, the trial with
 * vouchers and film licences. Tests change the local objects or the server's tables directly, call
 * CloudTestServer.Sync or wait for an event with Await, then compare both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using alroVel.Device.Mock;
using alroVel.Route.Rlv;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.User.Friend;
using alroVel.User.Social;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>The logged user's data kept in step with the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class UserDataTests : LoggedInTest
    {
        /// <summary>
        /// Reads the account record live from the server's state, so each use sees the latest
        /// server values.
        /// </summary>
        private JObject Account => cloud.Server.State.Find("accounts", "userid", user.Id);

        [Fact]
        public void ProfileEditsGoUpAndServerEditsComeDownWithZones()
        {
            // Before any edit the user has six power zones, and the first has a threshold of 55.
            Assert.Equal(6, user.GetPowerZones().Zones.Count);
            Assert.Equal(55, user.GetPowerZones().Zones[0].ThresholdValue);

            user.FTP = 260;
            // A new picture, as Settings' ChangeAvatar hands it on: the upload reads it from the URL cache.
            user.AvatarURL = "file:///tmp/me.png";
            backend.URLCache.UpdateImageDataForUrl(new System.Drawing.Bitmap(3, 2), user.AvatarURL);
            // AvatarChanged marks the cached picture for sending, and Save makes the user due for
            // the sync below.
            user.AvatarChanged = true;
            user.Save();
            Assert.True(CloudTestServer.Sync(user));
            Assert.Equal(260, (int)Account["ftp"]);
            // The server stores the picture as Base64 data; decoding it gives back a bitmap 3
            // pixels wide.
            Assert.Equal(3, new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String((string)Account["avatardata"]))).Width);

            Account["weight"] = 68.5;
            // Raising lastupdate by 100 makes the server's copy newer, so the next sync brings the
            // weight down instead of pushing the local one up.
            Account["lastupdate"] = (long)Account["lastupdate"] + 100;
            Assert.True(CloudTestServer.Sync(user));
            Assert.Equal(68.5f, user.Weight);
        }

        [Fact]
        public void BikesAreAddedEditedDeletedAndSelected()
        {
            // The first sync made the default bike, on the server too.
            dravivioBike first = Assert.Single(user.Bikes);
            // CreatedLocaly is false once a bike exists on the server; the new bike below turns
            // false after its first sync.
            Assert.False(first.CreatedLocaly);

            var road = dravivioBikeFactory.CreateDefaultBike();
            road.Name = "Road";
            user.Bikes.Add(road);
            Assert.True(CloudTestServer.Sync(user.Bikes));
            Assert.False(road.CreatedLocaly);

            road.Weight = 7.5f;
            road.Save();
            user.Bikes.Remove(first);
            // Editing one bike and removing the other in one sync leaves only the road bike on the
            // server, with its new weight.
            Assert.True(CloudTestServer.Sync(user.Bikes));
            JObject onServer = Assert.Single(cloud.Server.State.Of("bikes", user.Id));
            Assert.Equal("Road", (string)onServer["name"]);
            Assert.Equal(7.5, (double)onServer["weight"]);
            Assert.Equal("", user.DeletedBikes);

            user.Bikes.SelectedBike = road;
            Assert.Same(road, user.Bikes.SelectedBike);

            // The Mock trainer given to the road bike stays with it when another bike is chosen
            // and it is chosen again, as the bike settings choose them, and after a restart.
            var m = user.DeviceManager;
            // The discovery handler is attached before the scan, and the Mock trainer created
            // afterwards belongs to the road bike, which is selected at that point.
            CloudTestServer.Await<object>(done =>
            {
                m.TrainerDiscoverFinished += d => done(d);
                Assert.True(m.ScanForNewTrainers(dravivioMockTrainerTypeFactory.CreateTrainerTypes().Single()));
            });
            m.CreateTrainer(m.DiscoveredTrainers.Single());
            var city = new dravivioBike { Name = "City" };
            user.Bikes.Add(city);
            foreach (var chosen in new[] { city, road })
            {
                user.Bikes.SelectedBike = chosen;
                // Each choice is saved locally only, with no sync.
                user.Bikes.SaveWithoutSynchronization();
            }
            Assert.Equal(dravivioMockTrainerTypeFactory.BRAND_MOCK, user.DeviceManager.Trainer?.TrainerType.Brand);
            // A second backend with automatic sync off reads the same local data, so the trainer
            // must come back from the saved files; LoggedUser is cleared before that backend is
            // disposed.
            using (var restarted = new dravivioApplicationBackend { AutoSynchronizationEnabled = false })
            {
                restarted.LoggedUser = restarted.Users.GetUserById(user.Id);
                Assert.Equal(dravivioMockTrainerTypeFactory.BRAND_MOCK, restarted.LoggedUser.DeviceManager.Trainer?.TrainerType.Brand);
                restarted.LoggedUser = null;
            }
        }

        [Fact]
        public void FriendsAndYearStatsComeFromTheServer()
        {
            cloud.Server.AddFriends(user.Id, 1000);
            cloud.Server.State.Table("accounts").Add(new JObject { ["userid"] = 1000, ["username"] = "pal", ["countryid"] = "cz", ["careerlevel"] = new JObject { ["name"] = "Pro" } });
            // The year statistics row uses the current UTC year; its distance of 80000 is read
            // back as 80 km, while work comes through unchanged.
            cloud.Server.State.Table("yearstats").Add(new JObject { ["userid"] = user.Id, ["year"] = DateTime.UtcNow.Year, ["work"] = 123456, ["distance"] = 80000, ["ascent"] = 900 });

            Assert.True(CloudTestServer.Sync(user.Friends));
            Assert.True(CloudTestServer.Sync(user.YearStats));

            dravivioUserFriendInfo pal = Assert.Single(user.Friends);
            Assert.Equal("pal", pal.UserName);
            Assert.Equal("Pro", pal.CareerLevelName);
            Assert.Equal(123456, user.YearStats.Work);
            Assert.Equal(80f, user.YearStats.DistanceKm);
        }

        [Fact]
        public void CloudConnectionsConnectAndDisconnect()
        {
            dravivioUserSocialConnectionManager social = backend.Users.LoggedUserSocialManager;
            Assert.False(user.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Strava).Connected);

            // Each call goes through Finish, which reports whether the success or the failure
            // event fired.
            Assert.True(Finish(social, () => social.BeginConnectUsingUserNameAndPassword(dravivioUserSocialConnectionType.RideWithGPS, "rider", "pw")));
            Assert.False(Finish(social, () => social.BeginConnectUsingUserNameAndPassword(dravivioUserSocialConnectionType.Selfloops, "rider", "")));
            Assert.True(Finish(social, () => social.BeginConnectUsingUserNameAndPassword(dravivioUserSocialConnectionType.Selfloops, "rider", "pw")));
            Assert.True(Finish(social, () => social.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Email)));

            // The web flow is followed by hand: the test waits for the web phase, requests the
            // page without following redirects, and hands the redirect target back as the embedded
            // browser would.
            CloudTestServer.Await<bool>(done =>
            {
                social.SocialConnectionPhaseChanged += m => { if (m.SocialConnectionPhase == dravivioUserSocialConnectionPhase.WebPhase) done(true); };
                social.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Strava);
            });
            var browser = (HttpWebRequest)WebRequest.Create(social.SocialConnectionWebURL);
            browser.AllowAutoRedirect = false;
            using (var page = (HttpWebResponse)browser.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Redirect, page.StatusCode);
                Assert.True(Finish(social, () => social.SocialWebBrowserUrlChanged(new Uri(page.Headers["Location"]))));
            }

            Assert.True(Finish(social, () => social.BeginDisconnect(dravivioUserSocialConnectionType.Strava), disconnect: true));

            // After four successful connects and one disconnect, the synced list has exactly three
            // connected types, compared sorted by service name.
            Assert.True(CloudTestServer.Sync(user.SocialConnections));
            Assert.Equal(new[] { "Email", "RideWithGPS", "Selfloops" }, user.SocialConnections.Where(c => c.Connected)
                .Select(c => dravivioUserSocialConnectionFactory.GetConnectionServiceName(c.ConnectionType)).OrderBy(n => n).ToArray());
        }

        /// <summary>
        /// Both handlers are attached before start runs, so a result raised during the call is not
        /// missed; disconnect picks the disconnection events instead of the connection ones.
        /// </summary>
        private static bool Finish(dravivioUserSocialConnectionManager social, Action start, bool disconnect = false)
        {
            return CloudTestServer.Await<bool>(done =>
            {
                if (disconnect)
                {
                    social.SocialDisconnectionSucceeed += m => done(true);
                    social.SocialDisconnectionFailed += m => done(false);
                }
                else
                {
                    social.SocialConnectionSucceeed += m => done(true);
                    social.SocialConnectionFailed += m => done(false);
                }
                start();
            });
        }

        [Fact]
        public void SubscriptionIsFreeTrialIsEmptyAndOnlyARegisteredVoucherWorks()
        {
            // A new user starts on the free subscription, and after a sync the trial is not valid.
            Assert.Equal(alroVel.User.Subscription.dravivioUserSubscriptionType.Free, backend.Subscription.Type);
            Assert.True(CloudTestServer.Sync(backend.Trial));
            Assert.False(backend.Trial.IsValid);

            // Wait wraps the failure in an AggregateException; its inner alroVelException carries
            // the error code asserted here.
            var refused = Assert.Throws<AggregateException>(() => backend.Trial.ApplyVoucher(user, "FREEDAYS").Wait());
            Assert.Equal(4050, Assert.IsAssignableFrom<alroVelException>(refused.InnerException).Error.Code);
            Assert.False(backend.Trial.IsValid);

            cloud.Server.RegisterVoucher("SPRING30", 30);
            backend.Trial.ApplyVoucher(user, "SPRING30").Wait();
            // A registered voucher gives close to its 30 days, between 29.9 and 30, since time
            // passes after applying it.
            Assert.InRange(backend.Trial.RemainingDays, 29.9, 30);
            Assert.True(CloudTestServer.Sync(backend.Trial));
            Assert.True(backend.Trial.IsValid);
            // Applying the same voucher a second time is refused with a different code.
            var reused = Assert.Throws<AggregateException>(() => backend.Trial.ApplyVoucher(user, "SPRING30").Wait());
            Assert.Equal(5007, Assert.IsAssignableFrom<alroVelException>(reused.InnerException).Error.Code);
        }

        [Fact]
        public void BrarelioFilmsNeedALicenceWhoseKeysAreRefused()
        {
            string file = Path.Combine(dravivioApplicationBackendConfig.DataDir.FullName, "brarelio-alps.tts");
            File.WriteAllBytes(file, new byte[16]);
            // The loader reports that the film needs a licence, and LoadAnyRlv returns null for
            // the same file.
            var film = (TtsRoute)RlvLoader.LoadTtsRoute(file).Data;
            Assert.True(film.ProductRequiresLicence);
            Assert.Null(RlvLoader.LoadAnyRlv(file));

            var licences = backend.BrarelioLicencesManager;
            Assert.True(CloudTestServer.Sync(licences));
            Assert.False(licences.HasLicence(film.Product));

            // A key the server doesn't accept comes back as a failed result with code
            // "keyInvalid", and no licence is added.
            var result = licences.AddLicence(film.Product, "AAAA-BBBB").Result;
            Assert.False(result.IsSuccess);
            Assert.Equal("keyInvalid", result.Code);
            Assert.False(licences.HasLicence(film.Product));
        }
    }
}
