/*
 * Adds a workout to the user's favourites or removes it with a single endpoint: POST adds and
 * DELETE removes. The workout's id is sent as intervalid, and the reply value becomes a bool.
 */
using System.Net.Http;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// POST (Add) or DELETE (Remove) /interval/favourite with intervalid; the reply is true when done.
    /// </summary>
    public class dravivioApiOperationFavouriteWorkout : dravivioApiOperation<bool>
    {
        /// <summary>
        /// Chooses POST for Add and DELETE for Remove.
        /// </summary>
        public enum dravivioApiOperationFavouriteWorkoutType
        {
            Add,
            Remove
        }

        private readonly int workoutId;
        private readonly dravivioApiOperationFavouriteWorkoutType type;

        public dravivioApiOperationFavouriteWorkout(dravivioUser loggedUser, int workoutId, dravivioApiOperationFavouriteWorkoutType type) : base(loggedUser)
        {
            this.workoutId = workoutId;
            this.type = type;
        }

        protected override string MethodUri { get { return "/interval/favourite"; } }
        /// <summary>
        /// Every value other than Add sends DELETE.
        /// </summary>
        protected override HttpMethod HttpMethod { get { return type == dravivioApiOperationFavouriteWorkoutType.Add ? HttpMethod.Post : HttpMethod.Delete; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("intervalid", dravivioJsonConvertor.Format(workoutId)));
        }

        protected override bool ParseResult(JsonObject json)
        {
            // A missing reply value counts as success. Otherwise the value goes through ParseBool.
            return json.GetValue() == null || dravivioJsonConvertor.ParseBool(json.GetValue());
        }
    }
}
