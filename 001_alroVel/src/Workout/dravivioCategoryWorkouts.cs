/*
 * Builds and stores the user's workout categories in the same way as routes. A category item pairs
 * a category with its workout list, the list type creates those items and names the fetch
 * operation, and the storage manager keeps category contents as workout ids in
 * CategoryWorkouts.xml. On load, those ids are resolved again through the shared workout cache.
 */
using System.Linq;
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// One workout category with its own list. That list is what the category synchronizes.
    /// </summary>
    public class dravivioCategoryWorkouts : dravivioCategoryItems
    {
        public dravivioCategoryWorkouts(dravivioUser user, dravivioCategory category, dravivioWorkoutCache cache)
        {
            Category = category;
            // The list gets the category id for its server search and the shared cache for its
            // instances.
            Workouts = new dravivioWorkoutList(user, category.Id, cache);
        }

        public dravivioWorkoutList Workouts { get; private set; }

        public override dravivioISynchronizable Items { get { return Workouts; } }
    }

    /// <summary>
    /// The workout categories of a user, each with its workout list built on the shared cache.
    /// </summary>
    public class dravivioCategoryWorkoutsList : dravivioCategoryItemsList<dravivioCategoryWorkouts>
    {
        /// <summary>
        /// Kept so that every item CreateItem makes shares this one cache.
        /// </summary>
        private dravivioWorkoutCache cache;

        public dravivioCategoryWorkoutsList(dravivioUser user, dravivioWorkoutCache cache) : base(user, cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// Called for each category, and passes the list owner and the shared cache to the new
        /// item.
        /// </summary>
        public override dravivioCategoryWorkouts CreateItem(dravivioCategory category)
        {
            return new dravivioCategoryWorkouts(ListOwner, category, cache);
        }

        /// <summary>
        /// Gives the base list the operation that fetches the workout categories.
        /// </summary>
        public override dravivioApiOperationGetCategories CreateGetOperation()
        {
            return new dravivioApiOperationGetWorkoutCategories(ListOwner);
        }
    }

    /// <summary>
    /// Fetches the workout categories. Only the URI differs from the generic category fetch.
    /// </summary>
    public class dravivioApiOperationGetWorkoutCategories : dravivioApiOperationGetCategories
    {
        public dravivioApiOperationGetWorkoutCategories(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override string MethodUri { get { return "/interval/categories"; } }
    }

    /// <summary>
    /// Keeps the workout categories and the ids of their workouts in CategoryWorkouts.xml.
    /// </summary>
    public class dravivioCategoryWorkoutsListFileStorageManager : dravivioCategoryItemsListFileStorageManager<dravivioCategoryWorkouts, dravivioCategoryWorkoutsList>
    {
        public dravivioCategoryWorkoutsListFileStorageManager(dravivioUser user, dravivioCategoryWorkoutsList list) : base(user, list, "CategoryWorkouts.xml")
        {
        }

        protected override int[] GetIds(dravivioCategoryWorkouts item)
        {
            // Snapshots the workouts with ToArray, then takes each one's Id for storage.
            return item.Workouts.ToArray().Select(w => w.Id).ToArray();
        }

        protected override void AddFromCache(dravivioCategoryWorkouts item, int id)
        {
            // Restores a category entry from its stored id through the cache.
            item.Workouts.AddFromCache(id);
        }
    }
}
