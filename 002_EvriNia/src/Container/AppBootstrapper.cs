using System;
using System.IO;
using System.Windows;
using alroVel;
using alroVel.Activity;
using alroVel.Brarelio;
using alroVel.Cache;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Device.Trainer;
using alroVel.Logging.GA;
using alroVel.Notification;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Trial;
using alroVel.User;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.OnlineRaces;
using EvriNia.Properties;
using EvriNia.Training;
using EvriNia.Workouts;

namespace EvriNia.Container
{
    /// <summary>
    /// Starts the program in order: one running copy, splash, logging and backend settings from
    /// the ini, bindings and maps, the browser engine, the container with the backend, the
    /// startup tasks, the main window, the update check, then a workout file given on the
    /// command line. Stop undoes it when the program ends.
    /// </summary>
    public class AppBootstrapper
    {
        private const string MUTEX_NAME = "EvriNia_SingleInstance";

        private AppMutex _mutex;
        private CefSharpConfig _cefSharp;
        private dravivioApplicationBackend _backend;
        private IEventAggregator _messenger;

        public void Start(Application app, string[] args)
        {
            _mutex = new AppMutex(MUTEX_NAME);
            if (!_mutex.ChechAndCreate())
            {
                app.Shutdown(AppMutex.ERROR_SINGLE_INSTANCE_APP);
                return;
            }

            Window splash = EvriNiaIni.NoSplash ? null : new SplashScreen.SplashScreen();
            splash?.Show();

            ConfigureBackend();
            CaliburnConfig.Configure();
            AutoMapperConfig.Configure();
            _cefSharp = new CefSharpConfig(dravivioApplicationBackendConfig.DataDir.CreateSubdirectory("BrowserCache").FullName);
            _cefSharp.Configure();

            var container = CreateContainer();
            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = container.GetAllInstances;
            container.RunStartupTasks(typeof(AppBootstrapper).Assembly);

            var shell = new MainWindow();
            VTBind.BindModel(shell, IoC.Get<MainWindowViewModel>());
            // after the shell has shown the logged user's screen
            var workoutFile = CommandLineParser.GetWorkoutImportFile(args);
            if (workoutFile != null)
                shell.Loaded += (s, e) => { if (_backend.LoggedUser != null) IoC.Get<WorkoutImportStarter>().ShowWorkoutImport(workoutFile); };
            app.MainWindow = shell;
            shell.Show();
            splash?.Close();

            if (!EvriNiaIni.UpdaterDisableStartupCheck)
                new Updater.Updater(Updater.UpdateMode.StartupCheck).CheckForUpdate();
        }

        /// <summary>
        /// Log files go to the data folder; the backend and the usage tracker read their settings
        /// from the ini.
        /// </summary>
        private static void ConfigureBackend()
        {
            if (!string.IsNullOrEmpty(EvriNiaIni.DataDir))
                dravivioApplicationBackendConfig.DataDir = new DirectoryInfo(EvriNiaIni.DataDir);
            dravivioLogger.LogDir = dravivioApplicationBackendConfig.DataDir.CreateSubdirectory("Logs").FullName;
            dravivioApplicationBackendConfig.ApiUrl = EvriNiaIni.ApiUrl;
            dravivioApplicationBackendConfig.FirmwareServiceUrl = EvriNiaIni.FirmwareServiceUrl;
            dravivioApplicationBackendConfig.AppVersion = AssemblyInfoHelper.GetInformationalVersion();
            dravivioApplicationBackendConfig.MockDeviceAsReal = EvriNiaIni.MockDeviceAsReal;
            dravivioApplicationBackendConfig.TrainingAutoStopTime = EvriNiaIni.TrainingAutoStopTime;
            dravivioLogger.GetLogger(typeof(AppBootstrapper)).Info("Start, version " + dravivioApplicationBackendConfig.AppVersion);

            // usage tracking only with an account id in the ini (none in the release ini)
            if (!string.IsNullOrEmpty(EvriNiaIni.GAId))
            {
                var tracker = new GATrackerService(new TrackerEnvironment());
                tracker.Start(EvriNiaIni.GAId, "EvriNia", dravivioApplicationBackendConfig.AppVersion);
                TrackerService.Instance = tracker;
            }
        }

        /// <summary>
        /// The backend and the managers living as long as it are shared; the managers of the
        /// logged user are rebuilt at each login, so they are read from the backend on each
        /// request (null while nobody is logged in).
        /// </summary>
        private AppContainer CreateContainer()
        {
            _backend = new dravivioApplicationBackend();
            _messenger = new EventAggregator();

            var container = new AppContainer();
            container.Instance(_backend);
            container.Instance(_messenger);
            container.Instance(_backend.Users);
            container.Instance(_backend.Trial);
            container.Instance(_backend.TrainerManager);
            container.Instance(_backend.RouteVideos);
            container.Instance(_backend.URLCache);
            container.Handler(() => TrackerService.Instance);

            container.Handler(() => _backend.Routes);
            container.Handler(() => _backend.Workouts);
            container.Handler(() => _backend.Activities);
            container.Handler(() => _backend.Notifications);
            container.Handler(() => _backend.Challenges);
            container.Handler(() => _backend.OnlineRaceManager);
            container.Handler(() => _backend.DashboardManager);
            container.Handler(() => _backend.BrarelioLicencesManager);

            // one per user session: a new one when the user's race manager is a new one
            ServerTimeService serverTime = null;
            dravivioOnlineRaceManager serverTimeRaces = null;
            container.Handler(() =>
            {
                var races = _backend.OnlineRaceManager;
                if (races != serverTimeRaces)
                {
                    serverTimeRaces = races;
                    serverTime = races == null ? null : new ServerTimeService(races);
                }
                return serverTime;
            });

            container.Singleton<FirstLoginActionsService>();
            container.Singleton<DialogService>();
            container.Singleton<PretrainingCheckerService>();
            container.Singleton<Settings.Bike.BleService>();
            return container;
        }

        /// <summary>
        /// Tells the view models that the program ends, then stops the browser engine and the
        /// backend and keeps the settings.
        /// </summary>
        public void Stop()
        {
            if (_backend != null)
            {
                _messenger.PublishOnCurrentThread(new OnExitMessage());
                _cefSharp.ShutDown();
                _backend.Dispose();
                TrackerService.Instance.Dispose();
                Properties.Settings.Default.Save();
            }
            _mutex?.Dispose();
        }
    }
}
