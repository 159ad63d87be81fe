/*
 * Fetches the user's TP WOD entries from "/user/interval/tpwodlist", with no query parameters.
 * Each element of the returned JSON array is parsed into a dravivioTpWodWorkout. Error code 5010
 * is handled in two places: IsErrorIgnored treats it as ignorable, and GetSpecificException maps
 * it to dravivioApiNotAuthorizedForRemoteApiException.
 */
using alroVel.Api;
using alroVel.User;
using System.Collections.Generic;
using System.Net.Json;

namespace alroVel.Workout.Tp
{
    public class dravivioApiOperationTpWodWorkoutList : dravivioApiOperation<List<dravivioTpWodWorkout>>
    {
        public dravivioApiOperationTpWodWorkoutList(dravivioUser loggedUser)
            : base(loggedUser)
        {

        }

        protected override string MethodUri
        {
            get { return "/user/interval/tpwodlist"; }
        }

        protected override void SetUpParameters()
        {
        }

        protected override List<dravivioTpWodWorkout> ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, ParseWorkout);
        }

        /// <summary>
        /// The workout is built from the nested "interval" object. The id, completed flag and FTP
        /// are read from the outer element, with FTP taken from "ftp_tp".
        /// </summary>
        private dravivioTpWodWorkout ParseWorkout(JsonObjectCollection json)
        {
            dravivioTpWodWorkout result = new dravivioTpWodWorkout();

            JsonObjectCollection json_workout = (JsonObjectCollection)json["interval"];
            result.Workout = dravivioWorkoutFactory.CreateWorkoutFromApiResult(json_workout);

            result.Id = dravivioJsonConvertor.GetLong(json, "id");
            result.IsCompleted = dravivioJsonConvertor.GetBool(json, "completed");
            result.FTP = dravivioJsonConvertor.GetInt(json, "ftp_tp");

            return result;
        }

        /// <summary>
        /// Any error the base already ignores stays ignored. Code 5010 is added to that set, and
        /// every other code is not ignored.
        /// </summary>
        public override bool IsErrorIgnored()
        {
            if(base.IsErrorIgnored())
                return true;
            if(ErrorCode == 5010)
                return true;
            return false;
        }

        /// <summary>
        /// Code 5010 gets its own exception type carrying the same Error. All other codes fall back
        /// to the base mapping.
        /// </summary>
        protected override dravivioApiException GetSpecificException()
        {
            if(ErrorCode == 5010)
                return new dravivioApiNotAuthorizedForRemoteApiException(Error);
            return base.GetSpecificException();
        }

    }
}
