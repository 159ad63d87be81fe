/*
 * Builds the application's data managers and registers those that synchronize with one
 * synchronization manager. Per-user managers are rebuilt each time the logged-in user changes. The
 * constructor creates the shared managers, registers them and starts synchronization, then sets up
 * managers for any user who is already logged in. Login, logout and OAuth-failure handling lock on
 * the synchronization manager. Synchronization runs only while a user is logged in, auto-sync is
 * on and no training is running, and every change to one of these re-evaluates that rule.
 * SafeEnumerator holds a read lock from the moment it is built until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Threading;
using log4net;
using log4net.Appender;
using alroVel.User;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.Device;
using alroVel.Device.BlueGiga;
using alroVel.Device.Trainer;
using alroVel.Route.RouteVideo;
using alroVel.Trial;
using alroVel.Route;
using alroVel.Workout;
using alroVel.Activity;
using alroVel.Notification;
using alroVel.Challenge;
using alroVel.OnlineRace;
using alroVel.Dashboard;
using alroVel.Brarelio;
using alroVel.Training;
using alroVel.Cache;
using alroVel.User.Subscription;
using System.Linq;

namespace alroVel
{
	public class dravivioApplicationBackend : dravivioEventRaiser, IDisposable
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
		/// <summary>
		/// Each constructor overwrites this field, so it always refers to the most recently built
		/// backend. PublishMessage and LastInstance read it.
		/// </summary>
		private static dravivioApplicationBackend lastInstance = null;

		/// <summary>
		/// Handlers are kept in a dravivioWeakEvent. They are raised only through CallEvent in
		/// PublishMessage.
		/// </summary>
		private dravivioWeakEvent<GenericValueAction<object>> _newMessage;
		public event GenericValueAction<object> NewMessage
		{
			add
			{
				_newMessage += value;
			}
			remove
			{
				_newMessage -= value;
			}
		}

		/// <summary>
		/// The message goes only to subscribers of the last constructed backend. The call does
		/// nothing if no backend has been built yet.
		/// </summary>
		internal static void PublishMessage(object message)
		{
			if (lastInstance != null)
			{
				lastInstance.CallEvent(lastInstance._newMessage, message);
			}
		}

		private dravivioUsersManager users;
		private dravivioSynchronizationManager syncManager;
		private dravivioTrainerFileBasedManager trainerManager;
		private dravivioRouteVideoManager routeVideos;
		private dravivioTrialInfoFileStorageManager trialInfoManager;

		private dravivioRouteManager routes;
		private dravivioWorkoutManager workouts;
		private dravivioActivityManager activities;
		private dravivioNotificationManager notifications;
		private dravivioChallengeManager challenges;
		private dravivioOnlineRaceManager onlineRaceManager;
		private dravivioDashboardManager dashboardManager;
		private dravivioBrarelioLicencesManager brarelioLicencesManager;

		private dravivioTraining runningTraining;
		dravivioURLCache urlCache;
		private dravivioUserSubscription subscription;

		public static dravivioApplicationBackend LastInstance
		{
			get
			{
				return lastInstance;
			}
		}

		public dravivioUserSubscription Subscription
		{
			get
			{
				return subscription;
			}
		}

		public dravivioTrialInfo Trial
		{
			get
			{
				return trialInfoManager.Trial;
			}
		}

		public dravivioUser LoggedUser
		{
			get
			{
				return users.LoggedUser;
			}
			set
			{
				users.LoggedUser = value;
			}
		}

		public static DirectoryInfo CreateDataSubdir(string path)
		{
			return dravivioApplicationBackendConfig.DataDir.CreateSubdirectory(path);
		}

		/// <summary>
		/// Each given part adds one nested level. For example, id 42 and path "Routes" yield
		/// DataDir/Users/42/Routes, while no arguments yield DataDir/Users. Directories that
		/// already exist are reused.
		/// </summary>
		public static DirectoryInfo CreateUserDataSubdir(int? id = null, string path = null)
		{
			var userDir = CreateDataSubdir("Users");
			if (id.HasValue)
			{
				userDir = userDir.CreateSubdirectory(id.ToString());
			}
			if (!string.IsNullOrEmpty(path))
			{
				userDir = userDir.CreateSubdirectory(path);
			}
			return userDir;
		}

		/// <summary>
		/// This is one of the three conditions that ValidateSynchorinzationEnable combines.
		/// </summary>
		private bool autoSyncEnabled = true;
		/// <summary>
		/// The trial info is loaded before its Trial object is registered for synchronization.
		/// Enabled is set before StartSynchronization, so with no logged user synchronization
		/// starts disabled. The final UserLoggedIn call builds per-user managers for a user that
		/// users already reports as logged in.
		/// </summary>
		public dravivioApplicationBackend()
		{
			lastInstance = this;
			log.Info("ctor");

			DirectoryInfo cacheDir = CreateDataSubdir("cache");
			urlCache = new dravivioURLCache(cacheDir);

			trainerManager = new dravivioTrainerFileBasedManager();
			routeVideos = new dravivioRouteFileBasedVideoManager();
			trialInfoManager = new dravivioTrialInfoFileStorageManager();
			trialInfoManager.LoadFromStorage();
			users = new dravivioUserFileBasedManager();
			users.LoggedUserChanged += users_LoggedUserChanged;
			// This subscribes to a static event, which Dispose detaches again.
			dravivioApiOperation.OAuthFailedForUser += dravivioApiOperation_OAuthFailedForUser;
			syncManager = new dravivioSynchronizationManager();

			ValidateSynchorinzationEnable();

			syncManager.Add(users);
			syncManager.Add(trainerManager);
			syncManager.Add(routeVideos);
			syncManager.Add(trialInfoManager.Trial);
			syncManager.StartSynchronization();

			UserLoggedIn(users.LoggedUser);
		}

		/// <summary>
		/// Disposal detaches the static OAuth handler and disposes the synchronization manager. It
		/// also disposes the BlueGiga controller singleton if one was created.
		/// </summary>
		public void Dispose()
		{
			dravivioApiOperation.OAuthFailedForUser -= dravivioApiOperation_OAuthFailedForUser;
			syncManager.Dispose();

			if (dravivioBlueGigaHWController.HasInstance)
			{
				dravivioBlueGigaHWController.Instance.Dispose();
			}
		}

		/// <summary>
		/// The casts force a reference comparison. The user is cleared only when the failing user
		/// is the same instance as the logged user.
		/// </summary>
		private void dravivioApiOperation_OAuthFailedForUser(dravivioUser usr)
		{
			lock (syncManager)
			{
				if ((object)users.LoggedUser == (object)usr)
				{
					users.LoggedUser = null;
				}
			}
		}

		/// <summary>
		/// Logout always runs first. If newUser is null, nothing is rebuilt and the per-user
		/// properties return null.
		/// </summary>
		void users_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
		{
			UserLoggedOut();
			UserLoggedIn(newUser);
		}

		/// <summary>
		/// Only the five managers added in UserLoggedIn are removed from synchronization. The
		/// online race, dashboard and licence managers were never registered, so they are only
		/// nulled. The subscription field keeps its previous value.
		/// </summary>
		void UserLoggedOut()
		{
			lock (syncManager)
			{
				syncManager.Remove(routes);
				syncManager.Remove(workouts);
				syncManager.Remove(activities);
				syncManager.Remove(notifications);
				syncManager.Remove(challenges);
				routes = null;
				workouts = null;
				activities = null;
				notifications = null;
				challenges = null;
				onlineRaceManager = null;
				dashboardManager = null;
				brarelioLicencesManager = null;
				ValidateSynchorinzationEnable();
			}
		}

		private void ValidateSynchorinzationEnable()
		{
			// For example, with a user logged in and auto-sync on, a running training still makes
			// this false.
			syncManager.Enabled = (LoggedUser != null) && autoSyncEnabled && (runningTraining == null);
		}

		public bool AutoSynchronizationEnabled
		{
			get
			{
				return autoSyncEnabled;
			}
			set
			{
				autoSyncEnabled = value;
				ValidateSynchorinzationEnable();
			}
		}

		/// <summary>
		/// A null user returns before locking and leaves the per-user fields unchanged. The
		/// dashboard is created after notifications because it takes their NotificationList. An
		/// existing Subscription on the user is reused rather than replaced.
		/// </summary>
		void UserLoggedIn(dravivioUser user)
		{
			if (user == null)
			{
				return;
			}
			lock (syncManager)
			{
				routes = new dravivioRouteFileBasedManager(user);
				workouts = new dravivioWorkoutFileBaseManager(user);
				activities = new dravivioActivityFileBasedManager(user);
				notifications = new dravivioNotificationFileBasedManager(user);
				challenges = new dravivioChallengeFileBasedManager(user);

				syncManager.Add(routes);
				syncManager.Add(workouts);
				syncManager.Add(activities);
				syncManager.Add(notifications);
				syncManager.Add(challenges);

				onlineRaceManager = new dravivioOnlineRaceManager(user);
				dashboardManager = new dravivioDashboardFileBasedManager(user, notifications.NotificationList);
				brarelioLicencesManager = new dravivioBrarelioLicencesFileBasedManager(user);

				if (user.Subscription == null)
				{
					subscription = new dravivioUserSubscription(user);
					user.Subscription = subscription;
				}
				else
				{
					subscription = user.Subscription;
				}

				ValidateSynchorinzationEnable();
			}
		}

		public dravivioUsersManager Users
		{
			get
			{
				return users;
			}
		}

		public dravivioRouteManager Routes
		{
			get
			{
				return routes;
			}
		}

		public dravivioURLCache URLCache
		{
			get
			{
				return urlCache;
			}
		}

		public dravivioTrainerManager TrainerManager
		{
			get
			{
				return trainerManager;
			}
		}

        public dravivioRouteVideoManager RouteVideos
        {
			get
			{
				return routeVideos;
			}
		}

        public dravivioWorkoutManager Workouts
		{
			get
			{
				return workouts;
			}
		}

        public dravivioActivityManager Activities
		{
			get
			{
				return activities;
			}
		}

		public dravivioNotificationManager Notifications
		{
			get
			{
				return notifications;
			}
		}

		public dravivioChallengeManager Challenges
		{
			get
			{
				return challenges;
			}
		}

		public dravivioOnlineRaceManager OnlineRaceManager
		{
			get
			{
				return onlineRaceManager;
			}
		}

		public dravivioDashboardManager DashboardManager
		{
			get
			{
				return dashboardManager;
			}
		}

		public dravivioBrarelioLicencesManager BrarelioLicencesManager
		{
			get
			{
				return brarelioLicencesManager;
			}
		}

        public dravivioTraining RunningTraining
		{
			get
			{
				return runningTraining;
			}
		}

		public void ForceSynchronizeAll()
		{
			// The dashboard, licences and activity infos are not registered with syncManager, so
			// they are appended here. The null check skips any entry that is not set.
			foreach (dravivioISynchronizable synchronizable in syncManager.Concat(new dravivioISynchronizable[] { dashboardManager, brarelioLicencesManager, activities.ActivityInfos }))
			{
				if (synchronizable != null)
				{
					synchronizable.ForceSynchronize();
				}
			}
			// These run after every forced synchronization has been requested.
			onlineRaceManager.ClearCache();
			routeVideos.ReloadEditorRoutes();
		}

		/// <summary>
		/// This returns false for a null training or while another one is running, so only one
		/// training is held at a time. Creator is set to the current LoggedUser, which may be null.
		/// Synchronization is switched off until the TrainingFinished event fires.
		/// </summary>
		public bool CreateTraining(dravivioTraining training)
		{
			if (training == null)
			{
				return false;
			}
			if (runningTraining != null)
			{
				return false;
			}
			runningTraining = training;
			runningTraining.Creator = LoggedUser;
			runningTraining.TrainingFinished += runningTraining_TrainingFinished;
			ValidateSynchorinzationEnable();
			return true;
		}

		/// <summary>
		/// Clearing the training lets synchronization resume if a user is logged in and auto-sync
		/// is on.
		/// </summary>
		void runningTraining_TrainingFinished(dravivioTraining training)
		{
			runningTraining = null;
			ValidateSynchorinzationEnable();
		}
	}

	/// <summary>
	/// An IEnumerator&lt;T&gt; for reading read-locked list enumerators.
	/// </summary>
	/// <typeparam name="T">The type of the list elements.</typeparam>
	public class SafeEnumerator<T> : IEnumerator<T>
	{
		private readonly IEnumerator<T> m_Inner;
		private readonly ReaderWriterLockSlim _lock;

		/// <summary>
		/// The read lock is taken before the enumerator is created and held until Dispose. Writers
		/// that use the same lock are therefore blocked while enumeration is in progress. Callers
		/// must dispose the enumerator; foreach does this automatically.
		/// </summary>
		public SafeEnumerator(IList<T> innerList, ReaderWriterLockSlim _lock)
		{
			this._lock = _lock;
			_lock.EnterReadLock();
			this.m_Inner = innerList.GetEnumerator();
		}

		/// <summary>
		/// ReaderWriterLockSlim read locks belong to a thread, so Dispose has to run on the thread
		/// that constructed the enumerator.
		/// </summary>
		public void Dispose()
		{
			_lock.ExitReadLock();
		}

		public bool MoveNext()
		{
			return m_Inner.MoveNext();
		}

		/// <summary>
		/// This resets only the inner enumerator; the read lock stays held.
		/// </summary>
		public void Reset()
		{
			m_Inner.Reset();
		}

		public T Current
		{
			get { return m_Inner.Current; }
		}

		object System.Collections.IEnumerator.Current
		{
			get { return Current; }
		}
	}
}
