/*
 * Manages a user's workouts. Workouts are grouped in a category list built over a shared workout
 * cache, which a subclass persists through the containers it sets up. The constructor fixes the
 * order: create the cache, build the category list over it, register that list as the only
 * sub-sync object, let the subclass set up containers, load the cache and then the categories, and
 * finally release a file manager's loaded object. Async methods wrap API operations for passes,
 * favourites, detail download, import, rename and TP WOD, and they write results into fixed
 * categories 2, 3 and 11. Search runs one request at a time, keeps its result in a field and
 * reports through a weak event.
 */
using alroVel.Api;
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.Workout.Tp;
using alroVel.Workout.Passage;

using log4net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel;

namespace alroVel.Workout
{
    public abstract class dravivioWorkoutManager : dravivioSynchronizationContainer
    {
        public const int WORKOUT_SEARCH_MAX_COUNT = 100;

        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        protected dravivioUser user;

        /// <summary>
        /// Both objects are created in the constructor before SetupContainers runs, so a subclass
        /// can hand them to its storage managers.
        /// </summary>
        protected dravivioCategoryWorkoutsList categoryWorkoutsList;
        protected dravivioWorkoutCache workoutCache;

        /// <summary>
        /// These stay null until SetupContainers assigns them. The constructor then calls
        /// LoadFromStorage on both, so a subclass that leaves either one unset fails with
        /// NullReferenceException.
        /// </summary>
        protected dravivioSimpleStorageManager<dravivioCategoryWorkoutsList> categoriesContainer;
        protected dravivioSimpleStorageManager<dravivioWorkoutCache> workoutContainer;

        private dravivioISynchronizable[] subSyncObjects;

        public dravivioWorkoutManager(dravivioUser user)
        {
            this.user = user;

            workoutCache = new dravivioWorkoutCache();

            categoryWorkoutsList = new dravivioCategoryWorkoutsList(user, workoutCache);

            subSyncObjects = new dravivioISynchronizable[] { categoryWorkoutsList };

            // This virtual call runs the subclass override before the subclass constructor body.
            // The override can rely only on fields set above and on its own field initializers.
            SetupContainers();

            // The workout cache is loaded before the category list. After both loads, a workout
            // container that is a dravivioWorkoutCacheFileStorageManager has ReleaseLoadedObject
            // called on it. Other container types skip that step through the null-conditional
            // call.
            workoutContainer.LoadFromStorage();
            categoriesContainer.LoadFromStorage();

            (workoutContainer as dravivioWorkoutCacheFileStorageManager)?.ReleaseLoadedObject();
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                return subSyncObjects;
            }
        }

        protected virtual void SetupContainers()
        {
        }

        public dravivioCategory[] Categories
        {
            get
            {
                // Builds a new array on each read, with one category per list entry sorted by
                // Order.
                return categoryWorkoutsList.Select(crl => crl.Category).OrderBy(c => c.Order).ToArray();
            }
        }

        /// <summary>
        /// Returns null, and logs a warning, when the id is unknown. MyWorkouts, PopularWorkouts
        /// and the category helpers all depend on that null.
        /// </summary>
        public dravivioSynchronizableCollection<dravivioWorkout> GetWorkoutsByCategoryId(int id)
        {
            dravivioSynchronizableCollection<dravivioWorkout> workouts = categoryWorkoutsList.GetByCategoryId(id)?.Workouts;
            if(workouts == null)
                log.Warn(string.Format("Category id {0} not found.", id));
            return workouts;
        }

        /// <summary>
        /// Returns an empty array rather than null when the operation fails or yields no result. A
        /// limit of zero or below requests all passes.
        /// </summary>
        public async Task<dravivioWorkoutPass[]> GetWorkoutPassageList(int workoutId, int limit)
        {
            dravivioApiOperationWorkoutPasses op = new dravivioApiOperationWorkoutPasses(user, workoutId, limit);
            await op.Start();
            var arr = op.Result;
            if(!op.Success || arr == null)
                return new dravivioWorkoutPass[0];

            return arr;
        }

        /// <summary>
        /// The user's own (created and imported) workouts: category 2.
        /// </summary>
        public dravivioSynchronizableCollection<dravivioWorkout> MyWorkouts { get { return GetWorkoutsByCategoryId(2); } }

        /// <summary>
        /// Category 1. Like MyWorkouts, it is null if that category is missing.
        /// </summary>
        public dravivioSynchronizableCollection<dravivioWorkout> PopularWorkouts { get { return GetWorkoutsByCategoryId(1); } }

        #region Favourite
        /// <summary>
        /// When the workout's IsFavourite flag already matches the requested state, only the local
        /// favourites category (id 3) is updated, no request is sent, and the method returns true.
        /// Otherwise the server call decides. On failure, or a false result, the method returns
        /// false and nothing local changes. On success, the flag is set and category 3 is updated.
        /// For example, Remove on a workout whose IsFavourite is true sends the request, then
        /// clears the flag and removes it from category 3.
        /// </summary>
        public async Task<bool> FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType type, dravivioWorkout workout)
        {
            // This cache check only logs a mismatch and never changes the outcome.
            var cWorkout = workoutCache[workout.Id];
            if(cWorkout != null) {
                if(cWorkout != workout) {
                    log.Error("FavouriteOperation: cached workout not same as param.");
                }
            }

            switch(type) {
                case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add:
                    if(workout.IsFavourite) {
                        FavouriteAdd(workout);
                        return true;
                    }
                    break;
                case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Remove:
                    if(!workout.IsFavourite) {
                        FavouriteRemove(workout);
                        return true;
                    }
                    break;
                default:
                // An unknown enum value throws here, before any request is sent.
                throw new System.ComponentModel.InvalidEnumArgumentException();
            }

            dravivioApiOperationFavouriteWorkout opFavourite = new dravivioApiOperationFavouriteWorkout(user, workout.Id, type);
            await opFavourite.Start();
            // A successful call that returns false is treated the same as a failure.
            if(!opFavourite.Success || !opFavourite.Result) {
                return false;
            }

            switch(type) {
                case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add:
                    workout.IsFavourite = true;
                    FavouriteAdd(workout);
                    break;
                case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Remove:
                    workout.IsFavourite = false;
                    FavouriteRemove(workout);
                    break;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException();
            }

            return true;
        }
        private void FavouriteAdd(dravivioWorkout workout)
        {
            AddToCategory(3, workout);
        }
        private void FavouriteRemove(dravivioWorkout workout)
        {
            RemoveFromCategory(3, workout);
        }
        /// <summary>
        /// A missing category is skipped silently. The Id check keeps duplicates out, and the save
        /// runs only when something was added.
        /// </summary>
        private void AddToCategory(int categoryId, dravivioWorkout workout)
        {
            dravivioSynchronizableCollection<dravivioWorkout> ws = GetWorkoutsByCategoryId(categoryId);
            if(ws == null)
                return;
            if(ws.GetById(workout.Id) == null) {
                ws.Add(workout);
                ws.SaveWithoutSynchronization();
            }
        }

        private void RemoveFromCategory(int categoryId, dravivioWorkout workout)
        {
            dravivioSynchronizableCollection<dravivioWorkout> ws = GetWorkoutsByCategoryId(categoryId);
            if(ws == null)
                return;
            // Removes the instance stored in the collection, matched by Id, which may not be the
            // same object as the argument.
            workout = ws.GetById(workout.Id);
            if(workout != null) {
                ws.Remove(workout);
                ws.SaveWithoutSynchronization();
            }
        }

        /// <summary>
        /// If the cache already holds this Id, the cached instance is updated in place and saved,
        /// the category is not touched, and that instance is returned. Otherwise the given workout
        /// is added to the category and returned. Callers must use the returned instance.
        /// </summary>
        private dravivioWorkout UpdateOrAddToCategory(int categoryId, dravivioWorkout workout)
        {
            dravivioWorkout cW = workoutCache[workout.Id];
            if(cW != null) {
                cW.UpdateFromObject(workout);
                cW.SaveWithoutSynchronization();
                return cW;
            }
            AddToCategory(categoryId, workout);
            return workout;
        }
        #endregion

        #region Search

        public delegate void dravivioWorkoutManagerAction(dravivioWorkoutManager manager);

        /// <summary>
        /// The event is kept in a weak event wrapper, and the add and remove accessors forward to
        /// it.
        /// </summary>
        private dravivioWeakEvent<dravivioWorkoutManagerAction> _WorkoutFindFinished = new dravivioWeakEvent<dravivioWorkoutManagerAction>();

        public event dravivioWorkoutManagerAction WorkoutFindFinished { add { _WorkoutFindFinished += value; } remove { _WorkoutFindFinished -= value; } }

        /// <summary>
        /// findResult is null before any search and while one runs, and it is an empty array after
        /// a failed one. opFind being non-null marks a search in progress.
        /// </summary>
        private dravivioWorkout[] findResult;
        private dravivioApiOperationWorkoutFind opFind = null;

        /// <summary>
        /// Returns false without starting anything while a search is running. The handler is
        /// attached before Start, and Start is not awaited, so results arrive only through
        /// WorkoutFindFinished.
        /// </summary>
        public bool BeginFind(dravivioWorkoutFindRequest request)
        {
            if(opFind != null)
                return false;
            opFind = new dravivioApiOperationWorkoutFind(user, request);
            opFind.onFinish += opFind_onFinish;
            findResult = null;
            opFind.Start();
            return true;
        }

        private void opFind_onFinish(dravivioApiOperation op)
        {
            // On failure, opFind is cleared before the event is raised, so a handler can start a
            // new search right away.
            if(!op.Success) {
                opFind = null;
                findResult = new dravivioWorkout[0];
                CallEvent(_WorkoutFindFinished, this);
                return;
            }

            // The result has to be read from opFind before the field is cleared.
            findResult = opFind.Result;

            opFind = null;

            CallEvent(_WorkoutFindFinished, this);
        }

        /// <summary>
        /// This is the same search as BeginFind and shares its state. FindingRoutesResult returns
        /// the same field as FindResult.
        /// </summary>
        public bool BeginFindRoutes(dravivioWorkoutFindRequest request)
        {
            return BeginFind(request);
        }

        public dravivioWorkout[] FindingRoutesResult { get { return findResult; } }

        public dravivioWorkout[] FindResult
        {
            get
            {
                return findResult;
            }
        }
        #endregion

        /// <summary>
        /// Returns op.Result without checking Success. The workout is not added to the cache or to
        /// any category.
        /// </summary>
        public async Task<dravivioWorkout> DownloadWorkoutById(int workoutId)
        {
            dravivioApiOperationWorkoutGetDetail opDetail = new dravivioApiOperationWorkoutGetDetail(user, workoutId);
            await opDetail.Start();
            return opDetail.Result;
        }


        /// <summary>
        /// Checks the cache first, then the last find result, and otherwise returns null.
        /// </summary>
        public dravivioWorkout GetWorkoutById(int id)
        {
            dravivioWorkout workout = workoutCache[id];
            if(workout != null)
                return workout;
            workout = findResult?.FirstOrDefault(w => w.Id == id);
            if(workout != null)
                return workout;
            return null;
        }

        #region Import

        /// <summary>
        /// ThrowExceptionIfError runs before Result is used. The imported workout is then merged
        /// into the cache, or added to MyWorkouts (category 2), and the result points to whichever
        /// instance is kept.
        /// </summary>
        public async Task<dravivioWorkoutImportResult> Import(dravivioWorkoutImportRequest request)
        {
            dravivioApiOperationImportWorkout op = new dravivioApiOperationImportWorkout(user, request);
            await op.Start();
            op.ThrowExceptionIfError();
            var result = op.Result;
            result.Workout = UpdateOrAddToCategory(2, result.Workout);
            return result;
        }
        #endregion

        /// <summary>
        /// The local name changes and is saved only after the server rename succeeds.
        /// </summary>
        public async Task ChangeWorkoutName(dravivioWorkout workout, string name)
        {
            dravivioApiOperationRenameWorkout op = new dravivioApiOperationRenameWorkout(user, workout.Id, name);
            await op.Start();
            op.ThrowExceptionIfError();
            workout.Name = name;
            workout.SaveWithoutSynchronization();
        }

        #region TP WOD

        /// <summary>
        /// Errors surface through ThrowExceptionIfError. Code 5010 gets the list operation's own
        /// handling.
        /// </summary>
        public async Task<List<dravivioTpWodWorkout>> GetTpWodList()
        {
            dravivioApiOperationTpWodWorkoutList op = new dravivioApiOperationTpWodWorkoutList(user);
            await op.Start();
            op.ThrowExceptionIfError();
            return op.Result;
        }

        /// <summary>
        /// Imported TP WODs go to category 11, or update the cached instance if one exists.
        /// </summary>
        public async Task<dravivioWorkout> ImportTpWod(long id)
        {
            dravivioApiOperationTpWodWorkoutImport op = new dravivioApiOperationTpWodWorkoutImport(user, id);
            await op.Start();
            op.ThrowExceptionIfError();
            dravivioWorkout workout = op.Result;
            workout = UpdateOrAddToCategory(11, workout);
            return workout;
        }

        #endregion

        /// <summary>
        /// The category list is saved without synchronization before the base save runs.
        /// </summary>
        public override void Save()
        {
            categoryWorkoutsList.SaveWithoutSynchronization();
            base.Save();
        }

        /// <summary>
        /// If the base refuses, this returns false and leaves the timestamps alone. Otherwise each
        /// category's last-synchronization timestamp is cleared.
        /// </summary>
        public override bool ForceSynchronize()
        {
            if(!base.ForceSynchronize())
                return false;
            foreach(dravivioCategoryWorkouts ws in categoryWorkoutsList)
                ws.Workouts.ClearLastSynchronizationTimestamp();

            return true;
        }

    }
}
