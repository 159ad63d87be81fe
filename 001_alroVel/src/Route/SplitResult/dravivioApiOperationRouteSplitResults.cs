/*
 * API operation that requests the split results of one route from "/route/splitresults" and turns
 * the returned JSON array into dravivioRouteSplitResult objects, each holding per-user entries.
 * The overrides give dravivioApiOperation its URI, its query parameters and the parser for the
 * array. The parameters depend on the route id given to the constructor and on the logged user's
 * trainer setup.
 */
using System.Linq;
using System.Net.Json;
using alroVel.Api;
using alroVel.Device;
using alroVel.User;

namespace alroVel.Route.SplitResult
{
    public class dravivioApiOperationRouteSplitResults : dravivioApiOperation<dravivioRouteSplitResult[]>
    {
        private int _id;

        public dravivioApiOperationRouteSplitResults(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }

        protected override string MethodUri
        {
            get { return "/route/splitresults"; }
        }

        protected override void SetUpParameters()
        {
            // The route id passed to the constructor is sent as the routeid query value.
            parameters.Add(new QueryParameter("routeid", _id.ToString()));

            // currentformulaonly is "0" when the user has no device manager, no trainer or no
            // resistance controller device, or when the trainer is in SpeedToPower mode. In every
            // other case it is "1".
            if (this.oAuthUser.DeviceManager == null ||
                this.oAuthUser.DeviceManager.Trainer == null ||
                this.oAuthUser.DeviceManager.Trainer.ResistanceContorollerDevice == null)
                this.parameters.Add(new QueryParameter("currentformulaonly", "0"));
            else
                this.parameters.Add(new QueryParameter("currentformulaonly", this.oAuthUser.DeviceManager.Trainer.ControlType == dravivioDeviceTrainerMode.SpeedToPower ? "0" : "1"));
        }

        protected override dravivioRouteSplitResult[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, ParseRouteSplit).ToArray();

        }

        private dravivioRouteSplitResult ParseRouteSplit(JsonObjectCollection json)
        {
            if (json == null)
                return null;

            // Missing keys fall back to defaults: splitname becomes null and distance becomes 0.
            // The results array is parsed with ParseUserSplit.
            dravivioRouteSplitResult result = new dravivioRouteSplitResult()
            {
                SplitName = dravivioJsonConvertor.GetString(json, "splitname", null),
                Distance = dravivioJsonConvertor.GetInt(json, "distance", 0),
                UserResults = dravivioJsonConvertor.ParseList(json["results"] as JsonArrayCollection, ParseUserSplit).ToArray()
            };

            return result;
        }

        private dravivioUserSplitResult ParseUserSplit(JsonObjectCollection json)
        {
            if (json == null)
                return null;

            dravivioUserSplitResult result = new dravivioUserSplitResult()
            {
                UserId = dravivioJsonConvertor.GetInt(json, "userid", 0),
                UserName = dravivioJsonConvertor.GetString(json, "username", null),
                TimeMs = dravivioJsonConvertor.GetInt(json, "time", 0),
                Position = dravivioJsonConvertor.GetInt(json, "position", 0),
                UserAvatarURL = dravivioJsonConvertor.GetString(json, "avatar", null)
            };

            return result;
        }
    }
}
