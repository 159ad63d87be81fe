using System;
using System.IO;
using System.Threading.Tasks;
using alroVel.User;
using Xunit;

// Mono 6.8 can crash (SIGSEGV in its class loader) when several test classes are first loaded at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alroVel.Tests
{
    /// <summary>
    /// The CloudServer stand-in started for one test on a free 127.0.0.1 port, with the backend's
    /// ApiUrl pointed at it and its DataDir at a fresh temp folder. Test classes using it belong to
    /// the "cloud" collection, since the backend's settings are static.
    /// </summary>
    public sealed class CloudTestServer : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "alroVelTest_" + Guid.NewGuid().ToString("N"));

        public CloudServer.CloudServer Server { get; }

        public CloudTestServer()
        {
            // The backend's syncs and the tests' waits hold pool threads; start with enough of them.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
            Server = new CloudServer.CloudServer(CloudServer.CloudServer.FreePort(), Path.Combine(root, "server"));
            if (Environment.GetEnvironmentVariable("CLOUDTEST_LOG") != null && !logging)
            {
                logging = true;
                var fa = new log4net.Appender.FileAppender { File = Environment.GetEnvironmentVariable("CLOUDTEST_LOG"), Layout = new log4net.Layout.PatternLayout("%date{HH:mm:ss.fff} [%thread] %level %logger - %message%newline") };
                fa.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(fa);
            }
            Server.Log = new LogWriter();
            Server.Start();
            dravivioApplicationBackendConfig.ApiUrl = Server.ApiUrl;
            dravivioApplicationBackendConfig.DataDir = new DirectoryInfo(Path.Combine(root, "client"));
        }

        static bool logging;
        class LogWriter : TextWriter
        {
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
            public override void WriteLine(string value) { log4net.LogManager.GetLogger("CloudServer").Info(value); }
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Runs start, which hands a callback to the events it subscribes; returns the first value
        /// passed to it, failing after the timeout.
        /// </summary>
        public static T Await<T>(Action<Action<T>> start, int timeoutMs = 45000)
        {
            var done = new TaskCompletionSource<T>();
            start(v => done.TrySetResult(v));
            Assert.True(done.Task.Wait(timeoutMs), "no answer within " + timeoutMs + " ms");
            return done.Task.Result;
        }

        public static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(15000), "no answer");
            return task.Result;
        }

        /// <summary>Polls the condition until it holds, failing after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 8000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "condition not met within " + timeoutMs + " ms");
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>Forces a synchronization and waits for its end; true when it succeeded.</summary>
        public static bool Sync(alroVel.Synchronization.dravivioISynchronizable item)
        {
            return Await<bool>(done =>
            {
                item.SynchronizationFinished += (o, ok) => done(ok);
                if (!item.ForceSynchronize())
                    done(true);
            });
        }
    }

    [CollectionDefinition("cloud", DisableParallelization = true)]
    /// <summary>
    /// A test signed in through the backend as the client does, as the seeded user, against its own
    /// CloudServer; automatic sync is off so each test runs the syncs it needs.
    /// </summary>
    public abstract class LoggedInTest : IDisposable
    {
        protected readonly CloudTestServer cloud = new CloudTestServer();
        protected readonly dravivioApplicationBackend backend;
        protected readonly dravivioUser user;

        protected LoggedInTest()
        {
            backend = new dravivioApplicationBackend() { AutoSynchronizationEnabled = false };
            user = Assert.IsType<dravivioUser>(SignInTests.LogIn(backend.Users, "demo", "demo1234"));
            backend.LoggedUser = user;
        }

        public virtual void Dispose()
        {
            backend.Dispose();
            cloud.Dispose();
        }
    }

    public class CloudCollection { }
}
