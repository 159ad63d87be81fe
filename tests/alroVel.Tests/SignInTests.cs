/*
 * Covers the sign-in paths of the users manager against one cloud test server per test: password
 * login, sign-up, users saved on the machine, social sign-in through a provider redirect, logout,
 * the server clock offset and a rejected token. Each test builds its backend in a using block so
 * it is disposed before the next one; saved users carry over only between backends made within one
 * test. The helpers turn a manager's success and failure events into one awaited value, a user or
 * the error args, which the tests check with Assert.IsType.
 */
using System;
using System.IO;
using System.Linq;
using alroVel.User;
using alroVel.User.Subscription;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>Sign-in jobs of the backend against the CloudServer stand-in.</summary>
    [Collection("cloud")]
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// Built for each test instance and disposed in Dispose, so every test gets its own server.
        /// </summary>
        private readonly CloudTestServer cloud = new CloudTestServer();

        public void Dispose()
        {
            cloud.Dispose();
        }

        /// <summary>Logs in as the client does; gives the user, or the failure's event args.</summary>
        internal static object LogIn(dravivioUsersManager users, string name, string password)
        {
            // Both events feed the same callback, so the awaited value is either a dravivioUser or
            // a dravivioErrorEventArgs.
            return CloudTestServer.Await<object>(done =>
            {
                users.UserAuthenticationSuccess += u => done(u);
                users.UserAuthenticationFailed += (s, e) => done(e);
                users.BeginUserAuthentication(name, password);
            });
        }

        [Fact]
        public void LogInFetchesProfileAndSubscription()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                // Login fills the profile from the server, sets an OAuth token and adds the user
                // to the manager's list.
                var user = Assert.IsType<dravivioUser>(LogIn(backend.Users, "demo", "demo1234"));
                Assert.Equal(230, user.FTP);
                Assert.Equal("Rider", user.LastName);
                Assert.False(string.IsNullOrEmpty(user.OAuthTokenKey));
                Assert.Equal(dravivioUserSubscriptionType.Free, user.Subscription.Type);
                Assert.Contains(user, backend.Users.Users);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsError()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                // 4010 to 4012 are the account errors that the client shows as its login failure
                var args = Assert.IsType<dravivioErrorEventArgs>(LogIn(backend.Users, "demo", "guess"));
                // A known name with a wrong password gives 4012, an unknown name gives 4010, and
                // neither one adds a user.
                Assert.Equal(4012, args.Error.Code);
                args = Assert.IsType<dravivioErrorEventArgs>(LogIn(backend.Users, "nobody", "guess"));
                Assert.Equal(4010, args.Error.Code);
                Assert.Empty(backend.Users.Users);
            }
        }

        private static object SignUp(dravivioUsersManager users, string name)
        {
            return CloudTestServer.Await<object>(done =>
            {
                users.UserSignUpSuccess += u => done(u);
                users.UserSignUpFailed += (s, e) => done(e);
                users.BeginCreateAccount(name, "abc", name + "@example.org"); // the shortest password the client's sign-up form takes
            });
        }

        [Fact]
        public void SignUpMakesAnAccountThatLogsIn()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                var created = Assert.IsType<dravivioUser>(SignUp(backend.Users, "newrider"));
                Assert.Equal("newrider", created.UserName);
                // A second sign-up under the same name fails with 4010.
                Assert.Equal(4010, Assert.IsType<dravivioErrorEventArgs>(SignUp(backend.Users, "newrider")).Error.Code);
                // KeepUsers with an empty array drops the new user from the manager, so the login
                // below is answered by the server, and the ids must still match.
                backend.Users.KeepUsers(new int[0]);

                var user = Assert.IsType<dravivioUser>(LogIn(backend.Users, "newrider", "abc"));
                Assert.Equal(created.Id, user.Id);
            }
        }

        [Fact]
        public void UsersSavedOnThisMachineArePickedAndKept()
        {
            int demoId;
            using (var backend = new dravivioApplicationBackend())
            {
                demoId = Assert.IsType<dravivioUser>(LogIn(backend.Users, "demo", "demo1234")).Id;
                Assert.IsType<dravivioUser>(SignUp(backend.Users, "second"));
                // Save writes both users so that the next backend finds them.
                backend.Users.Save();
            }
            using (var backend = new dravivioApplicationBackend())
            {
                Assert.Equal(2, backend.Users.Users.Length);
                // Only the demo user is kept; the third backend then loads just that one.
                backend.Users.KeepUsers(new[] { demoId });
                dravivioUser changedTo = null;
                backend.Users.LoggedUserChanged += (oldUser, newUser) => changedTo = newUser;
                // Setting LoggedUser raises LoggedUserChanged with the new user and gives the
                // backend that user's managers, such as Routes.
                backend.LoggedUser = backend.Users.GetUserById(demoId);
                Assert.Equal(demoId, changedTo.Id);
                Assert.NotNull(backend.Routes);
            }
            using (var backend = new dravivioApplicationBackend())
                Assert.Equal(new[] { demoId }, backend.Users.Users.Select(u => u.Id).ToArray());
        }

        /// <summary>Waits until the social sign-in reaches status, after start.</summary>
        private static void SocialStatus(dravivioUsersManager users, SocialAuthenticationStatusType status, Action start)
        {
            CloudTestServer.Await<bool>(done =>
            {
                // The handler runs on every status change and completes only when the wanted
                // status is reached, passing over any status in between.
                users.UserSocialAuthenticationStatusChanged += (s, e) => { if (users.SocialAuthenticationStatus == status) done(true); };
                // Started only after subscribing, so a status change raised during start is not
                // missed.
                start();
            });
        }

        /// <summary>The provider's page of the stand-in, as a browser follows it: gives the redirect target.</summary>
        private static Uri ProviderRedirect(string url)
        {
            var browser = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            // Redirects are not followed, so the Location header of the provider's page is read
            // directly; it is the address a browser would go to next.
            browser.AllowAutoRedirect = false;
            using (var page = (System.Net.HttpWebResponse)browser.GetResponse())
                return new Uri(page.Headers["Location"]);
        }

        [Fact]
        public void SocialSignInMakesAnAccountOnceThenLogsIn()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                var users = backend.Users;
                SocialStatus(users, SocialAuthenticationStatusType.WebAuthentication, () => users.BeginSocialAuthentication(alroVel.User.Login.dravivioApiLoginSocialType.Twitter));
                Uri redirect = ProviderRedirect(users.SocialAuthenticationWebURL);
                // Handing over the redirect finishes the provider step; for a new account the flow
                // stops at SignUpUpdate with a proposed user name.
                SocialStatus(users, SocialAuthenticationStatusType.SignUpUpdate, () => users.SocialWebBrowserUrlChanged(redirect));
                Assert.Equal("rider", users.SocialSignUpUserName);

                var user = Assert.IsType<dravivioUser>(CloudTestServer.Await<object>(done =>
                {
                    users.UserSocialAuthenticationSuccess += u => done(u);
                    users.UserSocialAuthenticationFailed += (s, e) => done(e);
                    // Confirming a chosen name and email creates the account, which is checked in
                    // the server's accounts table.
                    users.SocialSignUpConfirmation("tweeter", "tweeter@example.org");
                }));
                Assert.Equal("tweeter", user.UserName);
                Assert.Equal("tweeter@example.org", (string)cloud.Server.State.Find("accounts", "userid", user.Id)["email"]);

                // The server has since dropped the first sign-in's token: the stored user takes the new one.
                cloud.Server.State.Table("tokens").RemoveAll();
                SocialStatus(users, SocialAuthenticationStatusType.WebAuthentication, () => users.BeginSocialAuthentication(alroVel.User.Login.dravivioApiLoginSocialType.Twitter));
                redirect = ProviderRedirect(users.SocialAuthenticationWebURL);
                // This time the same social account leads straight to success without any sign-up
                // step and gives the same user id.
                var again = Assert.IsType<dravivioUser>(CloudTestServer.Await<object>(done =>
                {
                    users.UserSocialAuthenticationSuccess += u => done(u);
                    users.UserSocialAuthenticationFailed += (s, e) => done(e);
                    users.SocialWebBrowserUrlChanged(redirect);
                }));
                Assert.Equal(user.Id, again.Id);
            }
        }

        [Fact]
        public void SocialSignInTakesTheRedirectAmongTheBrowsersAddressesOnce()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                var users = backend.Users;
                var facebook = alroVel.User.Login.dravivioApiLoginSocialType.Facebook;
                SocialStatus(users, SocialAuthenticationStatusType.WebAuthentication, () => users.BeginSocialAuthentication(facebook));
                // the login screen hands over every address its browser goes to, the service's page first
                users.SocialWebBrowserUrlChanged(new Uri(users.SocialAuthenticationWebURL));
                // The service's own page is not the redirect, so the status stays at
                // WebAuthentication.
                Assert.Equal(SocialAuthenticationStatusType.WebAuthentication, users.SocialAuthenticationStatus);
                Uri redirect = ProviderRedirect(users.SocialAuthenticationWebURL);
                SocialStatus(users, SocialAuthenticationStatusType.SignUpUpdate, () => users.SocialWebBrowserUrlChanged(redirect));

                // started over, as the login screen does; the grant already taken is refused
                users.CancelSocialAuthentication();
                SocialStatus(users, SocialAuthenticationStatusType.WebAuthentication, () => users.BeginSocialAuthentication(facebook));
                var refused = Assert.IsType<dravivioErrorEventArgs>(CloudTestServer.Await<object>(done =>
                {
                    users.UserSocialAuthenticationFailed += (s, e) => done(e);
                    users.SocialWebBrowserUrlChanged(redirect);
                }));
                // The reused redirect fails with 4013, and the status goes back to None.
                Assert.Equal(4013, refused.Error.Code);
                Assert.Equal(SocialAuthenticationStatusType.None, users.SocialAuthenticationStatus);
            }
        }

        [Fact]
        public void ServerTimeGivesTheServerClockOffset()
        {
            // The server clock runs 90 s ahead; the range of 88 to 92 s allows for request time.
            cloud.Server.ClockOffset = TimeSpan.FromSeconds(90);
            using (var backend = new dravivioApplicationBackend())
            {
                backend.LoggedUser = LogInOnBackend(backend);
                TimeSpan diff = backend.OnlineRaceManager.GetServerTimeDiff().Result;
                Assert.InRange(diff.TotalSeconds, 88, 92);
            }
        }

        [Fact]
        public void LogOutClearsTheUsersManagers()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                backend.LoggedUser = LogInOnBackend(backend);
                Assert.NotNull(backend.Routes);
                // Clearing LoggedUser logs the user out and sets that user's managers to null.
                backend.LoggedUser = null;
                Assert.Null(backend.Users.LoggedUser);
                Assert.Null(backend.Routes);
                Assert.Null(backend.Workouts);
            }
        }

        [Fact]
        public void RejectedTokenLogsTheUserOut()
        {
            using (var backend = new dravivioApplicationBackend())
            {
                // Automatic sync is off, so only the explicit round below reaches the server with
                // the wrong secret.
                backend.AutoSynchronizationEnabled = false;
                dravivioUser user = LogInOnBackend(backend);
                backend.LoggedUser = user;
                user.OAuthTokenSecret = "not the secret";
                // The round fails on the rejected token, and that failure logs the user out of the
                // backend.
                Assert.False(CloudTestServer.Sync(user));
                Assert.Null(backend.LoggedUser);
            }
        }

        private static dravivioUser LogInOnBackend(dravivioApplicationBackend backend)
        {
            return Assert.IsType<dravivioUser>(LogIn(backend.Users, "demo", "demo1234"));
        }
    }
}
