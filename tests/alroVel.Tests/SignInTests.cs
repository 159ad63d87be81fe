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
        private readonly CloudTestServer cloud = new CloudTestServer();

        public void Dispose()
        {
            cloud.Dispose();
        }

        /// <summary>Logs in as the client does; gives the user, or the failure's event args.</summary>
        internal static object LogIn(dravivioUsersManager users, string name, string password)
        {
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
            var users = new dravivioUserFileBasedManager();
            var user = Assert.IsType<dravivioUser>(LogIn(users, "demo", "demo1234"));
            Assert.Equal(230, user.FTP);
            Assert.Equal("Rider", user.LastName);
            Assert.False(string.IsNullOrEmpty(user.OAuthTokenKey));
            Assert.Equal(dravivioUserSubscriptionType.Free, user.Subscription.Type);
            Assert.Contains(user, users.Users);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsError()
        {
            var users = new dravivioUserFileBasedManager();
            var args = Assert.IsType<dravivioErrorEventArgs>(LogIn(users, "demo", "guess"));
            Assert.Equal(4012, args.Error.Code);
            Assert.Empty(users.Users);
        }

        [Fact]
        public void SignUpMakesAnAccountThatLogsIn()
        {
            var users = new dravivioUserFileBasedManager();
            object signUp(string name) => CloudTestServer.Await<object>(done =>
            {
                users.UserSignUpSuccess += u => done(u);
                users.UserSignUpFailed += (s, e) => done(e);
                users.BeginCreateAccount(name, "secret1", name + "@example.org");
            });
            var created = Assert.IsType<dravivioUser>(signUp("newrider"));
            Assert.Equal("newrider", created.UserName);
            Assert.Equal(4010, Assert.IsType<dravivioErrorEventArgs>(signUp("newrider")).Error.Code);

            var user = Assert.IsType<dravivioUser>(LogIn(new dravivioUserFileBasedManager(), "newrider", "secret1"));
            Assert.Equal(created.Id, user.Id);
        }

        [Fact]
        public void UsersSavedOnThisMachineArePickedAndKept()
        {
            var users = new dravivioUserFileBasedManager();
            var demo = Assert.IsType<dravivioUser>(LogIn(users, "demo", "demo1234"));
            CloudTestServer.Await<object>(done =>
            {
                users.UserSignUpSuccess += u => done(u);
                users.BeginCreateAccount("second", "secret2", "second@example.org");
            });
            users.Save();

            var onMachine = new dravivioUserFileBasedManager();
            Assert.Equal(2, onMachine.Users.Length);
            onMachine.KeepUsers(new[] { demo.Id });
            dravivioUser changedTo = null;
            onMachine.LoggedUserChanged += (oldUser, newUser) => changedTo = newUser;
            onMachine.LoggedUser = onMachine.GetUserById(demo.Id);
            Assert.Equal(demo.Id, changedTo.Id);

            Assert.Equal(new[] { demo.Id }, new dravivioUserFileBasedManager().Users.Select(u => u.Id).ToArray());
        }

        [Fact]
        public void ServerTimeGivesTheServerClockOffset()
        {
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
                dravivioUser user = LogInOnBackend(backend);
                backend.LoggedUser = user;
                user.OAuthTokenSecret = "not the secret";
                CloudTestServer.Await<bool>(done =>
                {
                    user.SynchronizationFinished += (o, ok) => done(ok);
                    user.ForceSynchronize();
                });
                Assert.Null(backend.LoggedUser);
            }
        }

        private static dravivioUser LogInOnBackend(dravivioApplicationBackend backend)
        {
            return Assert.IsType<dravivioUser>(LogIn(backend.Users, "demo", "demo1234"));
        }
    }
}
