/*
 * Renames a workout on the server: a PUT with the workout id and the new name, and no typed
 * result.
 */
using System.Net.Http;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// PUT /interval/name with intervalid and name.
    /// </summary>
    public class dravivioApiOperationRenameWorkout : dravivioApiOperation
    {
        private readonly int workoutId;
        private readonly string name;

        public dravivioApiOperationRenameWorkout(dravivioUser loggedUser, int workoutId, string name) : base(loggedUser)
        {
            this.workoutId = workoutId;
            this.name = name;
        }

        protected override string MethodUri { get { return "/interval/name"; } }
        protected override HttpMethod HttpMethod { get { return HttpMethod.Put; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("intervalid", dravivioJsonConvertor.Format(workoutId)));
            // The name is sent exactly as given. Null or empty names are not checked here.
            parameters.Add(new QueryParameter("name", name));
        }
    }
}
