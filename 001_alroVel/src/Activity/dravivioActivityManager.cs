/*
 * Manages a user's activities: it loads stored activity infos and local activity files, reconciles
 * the two, and tracks the activities still in progress. The constructor calls SetupContainers
 * before storageInfo and _storage are used, so the subclass must assign both there. Activities
 * whose state is neither Finished nor Error are managed. They are subscribed to save and
 * state-change events and exposed as sub-sync objects, and a state change moves them into or out
 * of that set. GetOrLoadActivity looks in memory, then in local storage, then downloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.User;
using alroVel.Synchronization;
using alroVel.Training;
using System.ComponentModel;
using System.Reflection;
using alroVel.Activity.Sponsorship;

namespace alroVel.Activity
{
	public abstract class dravivioActivityManager : dravivioSynchronizationContainer
    {
        #region Member variables
        public delegate void dravivioActivityManagerAction(dravivioActivityManager manager);
		
		/// <summary>
		/// In the constructor this collection only buffers files loaded by CheckLocalActivities,
		/// which clears it afterwards. Later additions and removals raise ActivityAdded and
		/// ActivityRemoved.
		/// </summary>
		private dravivioCollectionNotificator<dravivioActivity> _activities = new dravivioCollectionNotificator<dravivioActivity>();
        /// <summary>
        /// Holds the in-progress activities that synchronization walks through SubSyncObjects.
        /// </summary>
        private dravivioCollectionNotificator<dravivioActivity> _managedActivities = new dravivioCollectionNotificator<dravivioActivity>();
        protected dravivioActivityFileStorageManager _storage;
        protected dravivioStorageManager<dravivioActivityInfo> storageInfo;
        private dravivioSynchronizableCollection<dravivioActivityInfo> activityInfos;
        private dravivioUser _owner;
        private dravivioApiOperationGetActivity opGet;
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
        #endregion

        #region Events
        private dravivioWeakEvent<EventHandler> _ActivityAdded;
        public event EventHandler ActivityAdded
        {
            add { _ActivityAdded += value; }
            remove { _ActivityAdded -= value; }
        }

        private dravivioWeakEvent<EventHandler> _ActivityRemoved;
        public event EventHandler ActivityRemoved
        {
            add { _ActivityRemoved += value; }
            remove { _ActivityRemoved -= value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Current synchronized activities
        /// </summary>
        public dravivioSynchronizableCollection<dravivioActivityInfo> ActivityInfos
        {
            get { return activityInfos; }
        }

        public bool HasActivities
        {
            get { return activityInfos.Count > 0; }
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get { return ManagedActivities; } }

        private dravivioActivity[] ManagedActivities
        {
            get { return _managedActivities.ToArray(); }
        }

        public dravivioUser User
        {
            get
            {
                return _owner;
            }
        }
        #endregion

        #region Constructor
        public dravivioActivityManager(dravivioUser owner)
        {
            _owner = owner;
            _managedActivities.IsNotifying = false;
            var infoSynchronizer = new dravivioActivityInfoSynchronizer();
            // Infos removed during synchronization also have their local activity files deleted.
            infoSynchronizer.ActivitiesRemoved += InfoSynchronizer_ActivitiesRemoved;
            activityInfos = new dravivioActivityInfoList(User, infoSynchronizer);
            activityInfos.SynchronizationFinished += ActivityInfos_SynchronizationFinished;

            SetupContainers();

            // Infos are loaded first, so CheckLocalActivities can add infos for activity files
            // that none refers to.
            storageInfo.LoadPersistantStorage(activityInfos);            
            CheckLocalActivities();
            // The loop iterates a copy because it removes items from activityInfos.
            foreach (var info in activityInfos.ToList())
            {
                var act = GetLocalActivity(info);

                if (act == null)
                {
                    // An info with no local activity is dropped if it was created locally.
                    // Otherwise it is kept with DetailFileName cleared, so GetOrLoadActivity
                    // downloads it on demand.
                    if (info.CreatedLocally)
                        activityInfos.Remove(info);
                    info.DetailFileName = null;
                }
                else
                {
                    act.SetAndUpdateInfo(info);
                    // Activities with an unspecified training type or too short a duration are
                    // removed from the list and from storage.
                    if (info.TrainingType == dravivioTrainingType.Unspecify || info.IsDurationBellowMin())
                    {
                        activityInfos.Remove(info);
                        DeleteActivityLocal(act);
                    }
                    else
                    {
                        // An Unknow state becomes Import, which is the state the synchronizer acts
                        // on to start an upload.
                        if (act.State == dravivioActivityState.Unknow)
                            act.State = dravivioActivityState.Import;
                        if (IsActivityStateManaged(act.State))
                            AddToManaged(act, true);
                    }
                }
            }

            // Subscribing only after loading means the startup work raises no ActivityAdded or
            // ActivityRemoved events.
            _activities.ItemAdded += ActivityInfos_ItemAdded;
            _activities.ItemRemoved += ActivityInfos_ItemRemoved;
        }

        protected abstract void SetupContainers();

        private void InfoSynchronizer_ActivitiesRemoved(object sender, List<dravivioActivityInfo> infos)
        {
            foreach (dravivioActivityInfo info in infos)
                _storage.RemoveActivityFile(info);
        }

        private void ActivityInfos_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // After a successful sync, the info list is saved without triggering another
            // synchronization.
            if (!success)
                return;
            ActivityInfos.SaveWithoutSynchronization();
        }
        #endregion

        #region Getters
        public bool HasActivity(dravivioActivity activity)
        {
            return _activities.Contains(activity);
        }
        #endregion

        #region Activities communication
        #region Local
        /// <summary>
        /// Local data is removed first. Only server-side activities then need a server call, and
        /// that call throws if the server reports an error.
        /// </summary>
        public async Task DeleteActivity(dravivioActivity activity)
        {
            DeleteActivityLocal(activity);
            if (!activity.CreatedLocaly)
                await DeleteActivityOnServer(activity.Id);
        }

        public void DeleteActivityLocal(dravivioActivity activity)
        {
            _activities.Remove(activity);
            ActivityInfos.Remove(activity.Info);
            ActivityInfos.Save();
            _storage.RemoveActivityFile(activity);
            RemoveFromManaged(activity);
        }

        /// <summary>
        /// ThrowExceptionIfError turns a failed delete into an exception for the awaiting caller.
        /// </summary>
        private async Task DeleteActivityOnServer(int id)
        {
            var op = new dravivioApiOperationDeleteActivity(User, id);
            await op.Start();
            op.ThrowExceptionIfError();
        }

        private void ActivityInfos_ItemRemoved(object sender, EventArgs e)
        {
            CallEvent(_ActivityRemoved, sender);
        }

        private void ActivityInfos_ItemAdded(object sender, EventArgs e)
        {
            CallEvent(_ActivityAdded, sender);
        }

        public async Task<dravivioActivity> GetOrLoadActivity(dravivioActivityInfo info)
        {
            dravivioActivity activity = null;
            if (info.DetailFileName != null) //file exists => activity is in memmory or cashed
                activity = GetLocalActivity(info);

            if (activity != null)
            {
                // The cached activity is pointed at the caller's info instance.
                activity.Info = info;
                return activity;
            }

            // If the download yields nothing, null is returned and storage is left untouched.
            activity = await DownloadActivity(info.Id);
            if (activity == null)
                return null;
            activity.SetAndUpdateInfo(info);
            activity.Owner = User;
            // Saving registers the info, if it is new, and writes the detail file, so the next
            // lookup finds it locally.
            SaveActivity(activity);
            return activity;
        }

        private dravivioActivity GetLocalActivity(dravivioActivityInfo info)
        {
            // An in-memory managed activity takes precedence over the stored file. It is matched
            // by comparing Info with ==.
            var act = ManagedActivities.FirstOrDefault(x => x.Info == info);
            if (act != null)
                return act;
            // Only an info with a DetailFileName has a stored file to load.
            if (info.DetailFileName == null)
                return null;
            return _storage.LoadActivity(info);
        }

        private void SaveActivity(dravivioActivity activity)
        {
            // The info is refreshed from the activity before it is registered, the file is
            // written, and the list is saved without starting a sync.
            activity.Info.UpdateFromActivity(activity);
            if(!ActivityInfos.Contains(activity.Info))
                ActivityInfos.Add(activity.Info);

            _storage.SaveActivity(activity);
            ActivityInfos.SaveWithoutSynchronization();
        }

        public dravivioActivity CreateNewActivity()
        {
            var activity = new dravivioActivity(_owner);
            // Adding to _activities raises ActivityAdded. The duplicate check is skipped because
            // the instance is new.
            _activities.Add(activity);
            AddToManaged(activity, true);
            return activity;
        }

        public void ImportActivity(dravivioActivity _activity)
        {
            // Import is the state in which the synchronizer starts an upload.
            _activity.State = dravivioActivityState.Import;
            _activity.ForceSynchronize();
        }
        #endregion

        private static bool IsActivityStateManaged(dravivioActivityState state)
        {
            // Every state except Finished and Error counts as in progress.
            return state != dravivioActivityState.Finished && state != dravivioActivityState.Error;
        }

        #region Api comminication
        private async Task<dravivioActivity> DownloadActivity(int activityId)
        {
            var op = new dravivioApiOperationGetActivity(User, activityId);
            opGet = op;
            await op.Start();
            return op.Result;
        }
        #endregion
        #endregion

        #region Managed activities
        void SubscribeActivity(dravivioActivity activity)
        {
            // Unsubscribing first keeps repeated calls from attaching the handlers twice.
            activity.onSave -= ManagedActivity_onSave;
            activity.PropertyChanged -= ManagedActivity_PropertyChanged;

            activity.onSave += ManagedActivity_onSave;
            activity.PropertyChanged += ManagedActivity_PropertyChanged;
        }

        void AddToManaged(dravivioActivity activity, bool skipCheck = false)
        {
            lock (_managedActivities)
            {
                //check if activity already exists in _managedActivities
                if (!skipCheck && _managedActivities.Exists(a => a.Info == activity.Info))
                    return;
                if (activity.Owner == null)
                    activity.Owner = _owner;
                SubscribeActivity(activity);
                _managedActivities.Add(activity);
            }
        }

        void RemoveFromManaged(dravivioActivity activity)
        {
            lock (_managedActivities)
            {
                _managedActivities.Remove(activity);
            }
        }

        void AddOrRemoveManaged(dravivioActivity activity)
        {
            if (IsActivityStateManaged(activity.State))
                AddToManaged(activity, false);
            else
                RemoveFromManaged(activity);
        }

        void ManagedActivity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes can move an activity into or out of the managed set.
            if (e.PropertyName != "State")
                return;

            var activity = (dravivioActivity)sender;
            AddOrRemoveManaged(activity);
        }

        void ManagedActivity_onSave(dravivioIStorable storageObject)
        {
            var activity = (dravivioActivity)storageObject;

            // In-progress activities are saved fully. Finished ones keep only their summary info,
            // and Error activities are not saved here.
            if (IsActivityStateManaged(activity.State))
            {
                SaveActivity(activity);
            }
            else if (activity.State == dravivioActivityState.Finished)
            {
                //free memorry if activity is finished
                activity.Info.UpdateFromActivity(activity);
                // The detail file is deleted and its name cleared, so a later GetOrLoadActivity
                // downloads it again.
                _storage.RemoveActivityFile(activity);
                activity.Info.DetailFileName = null;
                if (activityInfos.Contains(activity.Info))
                    ActivityInfos.Save();
            }
        }
        #endregion

        #region Training
        public async Task<dravivioSponsorship> GetSponsorship(dravivioTrainingType type, int activityId)
        {
            var op = new dravivioApiOperationGetSponsorship(User, type, activityId);
            await op.Start();
            return op.Result;
        }
        #endregion

        #region Other
        private void CheckLocalActivities()
        {
            _storage.LoadPersistantStorage(_activities);
            if (_activities.Count < 0)
                return;

            // storageInfo must be a dravivioActivityInfoFileStorageManager here, otherwise the
            // cast throws.
            bool skipLocalCheck = ((dravivioActivityInfoFileStorageManager) storageInfo).ActivitiesFileCreated;

            foreach (var activity in _activities)
            {
                // This only logs the activity; it keeps being processed below.
                if (activity.CreatedLocaly && !IsActivityStateManaged(activity.State))
                    log.Warn($"Not managed, local activity, file: {activity.FileName}, start: {activity.StartTime}");
                // When ActivitiesFileCreated is set, stored activities that were not created
                // locally are deleted instead of being indexed.
                if (skipLocalCheck && !activity.CreatedLocaly)
                {
                    _storage.RemoveActivityFile(activity);
                    continue;
                }
                // An activity file that no info refers to gets an info built from the activity
                // itself.
                if (!activityInfos.Any(i => i.DetailFileName == activity.FileName))
                {
                    activity.Info.UpdateFromActivity(activity);
                    activityInfos.Add(activity.Info);
                }
            }
            // Clearing the buffer leaves _activities empty before its events are subscribed.
            _activities.Clear();
        }
        #endregion
    }
}
