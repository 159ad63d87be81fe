/*
 * Asks "/user/interval/tpwodimport" to import the WOD with the given id, sent as "wodid". It
 * builds the workout from the "interval" object nested in the JSON response.
 */
using alroVel.Api;
using alroVel.User;
using System.Net.Json;

namespace alroVel.Workout.Tp
{
    public class dravivioApiOperationTpWodWorkoutImport : dravivioApiOperation<dravivioWorkout>
    {
        private long id;

        public dravivioApiOperationTpWodWorkoutImport(dravivioUser loggedUser, long id)
            : base(loggedUser)
        {
            this.id = id;
        }

        protected override string MethodUri
        {
            get { return "/user/interval/tpwodimport"; }
        }

        protected override void SetUpParameters()
        {
            this.parameters.Add(new QueryParameter("wodid", this.id.ToString()));
        }

        protected override dravivioWorkout ParseResult(JsonObjectCollection json)
        {
            // The workout sits under "interval" rather than at the top level of the response. That
            // value must be a JSON object for the cast to succeed.
            return dravivioWorkoutFactory.CreateWorkoutFromApiResult((JsonObjectCollection)json["interval"]);
        }

    }
}
