/*
 * Fetches one workout by id from /interval/detail, with GET as the base default, and builds it
 * with the shared workout factory.
 */
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// GET /interval/detail with intervalid: one workout object.
    /// </summary>
    public class dravivioApiOperationWorkoutGetDetail : dravivioApiOperation<dravivioWorkout>
    {
        private readonly int workoutId;

        public dravivioApiOperationWorkoutGetDetail(dravivioUser loggedUser, int workoutId) : base(loggedUser)
        {
            this.workoutId = workoutId;
        }

        protected override string MethodUri { get { return "/interval/detail"; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("intervalid", dravivioJsonConvertor.Format(workoutId)));
        }

        protected override dravivioWorkout ParseResult(JsonObjectCollection json)
        {
            // The reply's object is the workout itself; it is not wrapped.
            return dravivioWorkoutFactory.CreateWorkoutFromApiResult(json);
        }
    }
}
