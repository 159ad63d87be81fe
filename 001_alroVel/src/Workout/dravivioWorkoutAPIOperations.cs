/*
 * Defines the server operations the workout lists use: create, update and delete a workout on
 * /interval/detail, add or remove a favourite on /interval/link, and fetch the favourites from
 * /user/interval/list. Each subclass supplies its query parameters, HTTP method and path, and,
 * where it returns a value, how the JSON reply is parsed, while the base operation class performs
 * the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Json;
using System.Net.Http;

using alroVel.User;
using alroVel.Api;

namespace alroVel.Workout
{
    /// <summary>
    /// Creates a locally created workout on the server
    /// </summary>
    /// 
    public class dravivioApiOperationWorkoutCreate : dravivioApiOperation<dravivioIdLastupdate>
    {
        private dravivioWorkout workout;

        public dravivioApiOperationWorkoutCreate(dravivioUser loggedUser, dravivioWorkout workout)
            : base(loggedUser) 
        {
            // Only workouts that exist locally and not yet on the server may be created; the
            // update operation enforces the opposite rule.
            if (!workout.CreatedLocaly)
                throw new InvalidOperationException("workout MUST to be created localy!!!");

            this.workout = workout;
        }

        protected override void SetUpParameters()
        {
            // add workout as a json
            parameters.Add(new QueryParameter("interval", dravivioWorkoutFactory.CreateApiJSonFromWorkout(workout)));
        }

        /// <summary>
        /// Read in the create finish handler to write the server ID and timestamp back onto this
        /// same instance.
        /// </summary>
        public dravivioWorkout WorkoutToCreate
        {
            get { return workout; }
        }

        /// <summary>
        /// The reply carries the new server ID and last-update timestamp, which the favourites
        /// synchronizer copies onto the workout.
        /// </summary>
        protected override dravivioIdLastupdate ParseResult(JsonObjectCollection json)
        {
            return dravivioJsonConvertor.ParseIdLastupdate(json);
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override string MethodUri
        {
            get { return "/interval/detail"; }
        }
    }
    /// <summary>
    /// Deletes workout with logged user
    /// </summary>
    public class dravivioApiOperationWorkoutDelete : dravivioApiOperation
    {
        /// <summary>
        /// Starts at -1 but is always overwritten by the constructor.
        /// </summary>
        private int workoutID = -1;

        public dravivioApiOperationWorkoutDelete(dravivioUser loggedUser, int workoutID)
            : base(loggedUser)
        {
            this.workoutID = workoutID;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("intervalid", workoutID.ToString()));
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Delete; }
        }

        protected override string MethodUri
        {
            get { return "/interval/detail"; }
        }
    }
    /// <summary>
    /// Adds or deletes workout from my workouts
    /// </summary>
    public class dravivioApiOperationWorkoutMyListItem : dravivioApiOperation
    {
        /// <summary>
        /// Picks the HTTP verb of the favourites link call: ADD posts, DELETE deletes.
        /// </summary>
        public enum dravivioApiOperationWorkoutMyListItemType 
        {
            DELETE,
            ADD
        }
        


        dravivioApiOperationWorkoutMyListItemType type;
        int workoutID;
        public dravivioApiOperationWorkoutMyListItem(dravivioUser loggedUser, 
            dravivioApiOperationWorkoutMyListItemType type, int workoutID) 
            : base(loggedUser)
        {
            this.type = type;
            this.workoutID = workoutID;
        }

        /// <summary>
        /// Read back by the favourites synchronizer to know which workout an add or delete
        /// confirmation is for.
        /// </summary>
        public int WorkoutID { get { return workoutID; } }
        public dravivioApiOperationWorkoutMyListItemType OperationType { get { return type; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("intervalid", workoutID.ToString()));
        }

        protected override HttpMethod HttpMethod
        {
            get
            {
                // Any type other than ADD, which here can only be DELETE, maps to the DELETE verb.
                if (type == dravivioApiOperationWorkoutMyListItemType.ADD)
                    return HttpMethod.Post;
                else
                    return HttpMethod.Delete;
            }
        }

        protected override string MethodUri
        {
            get { return "/interval/link"; }
        }
    }
    /// <summary>
    /// Returns list of workouts that user added into hes favourited
    /// </summary>
    public class dravivioApiOperationWorkoutMyList : dravivioApiOperation<dravivioWorkout[]>
    {
        public dravivioApiOperationWorkoutMyList(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        protected override void SetUpParameters()
        {
            // The list is requested by the logged user's own ID.
            parameters.Add(new QueryParameter("userid", LoggedUser.Id.ToString()));
        }

        protected override dravivioWorkout[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            List<dravivioWorkout> result=new List<dravivioWorkout>();
            // Each array entry is cast to a JSON object and turned into a workout. Entries the
            // factory returns null for are skipped, so the result can be shorter than the reply.
            foreach (JsonObject obj in jsonArray)
            {
                dravivioWorkout workItem=dravivioWorkoutFactory.CreateWorkoutFromApiResult((JsonObjectCollection)obj);
                if (workItem != null)
                    result.Add(workItem);
            }
            return result.ToArray<dravivioWorkout>();
        }

        protected override string MethodUri
        {
            get { return "/user/interval/list"; }
        }
    }
    /// <summary>
    /// Updates already created workout
    /// </summary>
    public class dravivioApiOperationWorkoutUpdate : dravivioApiOperation<Int64>
    {
        private dravivioWorkout workout;
        public dravivioApiOperationWorkoutUpdate(dravivioUser loggedUser, dravivioWorkout workout)
            :base(loggedUser)
        {
            // Only a workout already known to the server, with a server ID, can be updated.
            if (workout.CreatedLocaly)
                throw new InvalidOperationException("workout MUST be already created on net!!!");

            this.workout = workout;
        }

        protected override void SetUpParameters()
        {
            //add it manually
            parameters.Add(new QueryParameter("intervalid",workout.Id.ToString()));
            // add workout as a json
            parameters.Add(new QueryParameter("interval", dravivioWorkoutFactory.CreateApiJSonFromWorkout(workout)));
        }

        public dravivioWorkout WorkoutToUpdate 
        {
            get { return workout; }
        }

        /// <summary>
        /// The reply is a single value parsed as a long; the synchronizer stores it as the
        /// workout's new UpdateTimestamp.
        /// </summary>
        protected override Int64 ParseResult(JsonObject json)
        {
            return dravivioJsonConvertor.ParseLong(json.GetValue());
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Put; }
        }

        protected override string MethodUri
        {
            get { return "/interval/detail"; }
        }
    }
}
