/*
 * Lists the recorded passes of one workout for the logged user from "/interval/passes".
 * SetUpParameters sends the user id, the workout id under the name "intervalid", and a sort of
 * newest first. ParseResultArray then maps each JSON object in the response array to a
 * dravivioWorkoutPass. A positive limit is applied twice: it is sent to the server and it also
 * caps the parsed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Json;

using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout.Passage
{
    public class dravivioApiOperationWorkoutPasses : dravivioApiOperation<dravivioWorkoutPass[]>
    {
        private int _workoutId;
        private int _limit;

        /// <summary>
        /// A limit of zero or below means no limit. No "limit" parameter is sent, and parsing keeps
        /// every element.
        /// </summary>
        public dravivioApiOperationWorkoutPasses(dravivioUser loggedUser, int workoutID, int limit)
            : base(loggedUser)
        {
            _workoutId = workoutID;
            _limit = limit;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", LoggedUser.Id.ToString()));
            parameters.Add(new QueryParameter("intervalid", _workoutId.ToString()));
            // Sorting is by date, descending. With a positive limit, the passes kept are therefore
            // the most recent ones the server returns.
            parameters.Add(new QueryParameter("orderby", "date"));
            parameters.Add(new QueryParameter("orderdir", "desc"));
            if(_limit > 0)
                parameters.Add(new QueryParameter("limit", _limit.ToString()));
        }


        /// <summary>
        /// The foreach casts each array element to JsonObjectCollection. An element that is not a
        /// JSON object throws InvalidCastException, which ends the whole parse.
        /// </summary>
        protected override dravivioWorkoutPass[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            List<dravivioWorkoutPass> result = new List<dravivioWorkoutPass>();
            foreach(JsonObjectCollection json in jsonArray)
            {
                dravivioWorkoutPass pass = new dravivioWorkoutPass();
                pass.ActivityID = dravivioJsonConvertor.GetInt(json, "workoutid");
                pass.UserID = dravivioJsonConvertor.GetInt(json, "userid");
                pass.UserName = dravivioJsonConvertor.GetString(json, "nickname");
                // Work is read as an int here. TSS, IF and the power values are read as floats.
                pass.Work = dravivioJsonConvertor.GetInt(json, "work");
                pass.UserAvatarURL = dravivioJsonConvertor.GetString(json, "useravatar");

                pass.TSS = dravivioJsonConvertor.GetFloat(json, "tss");
                pass.PowerAverage = dravivioJsonConvertor.GetFloat(json, "poweravg");
                pass.PowerMax = dravivioJsonConvertor.GetFloat(json, "powermax");
                pass.PowerMin = dravivioJsonConvertor.GetFloat(json, "powermin");
                pass.IF = dravivioJsonConvertor.GetFloat(json, "if");

                // The server gives the duration in whole seconds; for example, 3600 becomes a
                // TimeSpan of one hour.
                pass.Duration = TimeSpan.FromSeconds(dravivioJsonConvertor.GetInt(json, "duration"));
                pass.DeviceName = dravivioJsonConvertor.GetString(json, "device");

                pass.Date = dravivioJsonConvertor.GetDateTime(json, "date");
                pass.CountryCode = dravivioJsonConvertor.GetString(json, "usercountryid");

                result.Add(pass);
                // This caps the result even if the server ignores the limit. For example, with a
                // limit of 5 and 8 items returned, the loop stops after the fifth item.
                if(_limit > 0 && result.Count >= _limit)
                    break;
            }
            return result.ToArray();
        }

        protected override string MethodUri
        {
            get { return "/interval/passes"; }
        }
    }
}
