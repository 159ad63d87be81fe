/*
 * Downloads the trainer catalogue from the "utility/trainers" path for a logged-in user and turns
 * the returned JSON array into a list of trainer types. ParseResultArray hands each array element
 * to ParseTrainer. ParseTrainer reads the scalar fields with defaults and passes the nested power
 * curve and parameters to their own helpers. Each trainer is built in one pass, and no state is
 * shared between elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using alroVel.Api;
using alroVel.User;
using System.Net.Json;

namespace alroVel.Device.Trainer
{
    /// <summary>
    /// Fetches the trainer catalogue from the web service and maps every JSON object to a
    /// dravivioTrainerType.
    /// </summary>
    public class dravivioApiOperationGetTrainers : dravivioApiOperation<List<dravivioTrainerType>>
    {
        protected override string MethodUri => "utility/trainers";

        public dravivioApiOperationGetTrainers(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override List<dravivioTrainerType> ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, ParseTrainer);
        }

        private dravivioTrainerType ParseTrainer(JsonObjectCollection json)
        {
            // Missing scalar fields get the defaults given here: Id 0, Featured false and null for
            // every string. The two nested helpers receive null whenever the value is not of the
            // JSON kind the "as" cast expects.
            return new dravivioTrainerType()
            {
                Id = dravivioJsonConvertor.GetInt(json, "id", 0),
                Name = dravivioJsonConvertor.GetString(json, "name", null),
                PowerCurve = ParseTrainerPowerCurve(json["powercurve"] as JsonArrayCollection),
                Parameters = ParseTrainerParameters(json["parameters"] as JsonObjectCollection),
                ResistanceLevel = dravivioJsonConvertor.GetString(json, "resistancelevel", null),
                TrainerClassStr = dravivioJsonConvertor.GetString(json, "trainerclass", null),
                Brand = dravivioJsonConvertor.GetString(json, "brand", null),
                Featured = dravivioJsonConvertor.GetBool(json, "featured", false)
            };
        }

        private double[] ParseTrainerPowerCurve(JsonArrayCollection jsonArray)
        {
            var ret = dravivioJsonConvertor.ParseList<JsonObject,double>(jsonArray, o => dravivioJsonConvertor.ParseDouble(o.GetValue()));
            // An empty curve becomes null rather than an empty array. This matches ParametersXml,
            // which treats a null or empty curve as absent.
            if (ret.Count > 0)
                return ret.ToArray();
            else
                return null;
        }

        private Dictionary<string,string> ParseTrainerParameters(JsonObjectCollection json)
        {
            // A null or empty JSON object gives null, not an empty dictionary. Otherwise each
            // property name becomes a key and its value is cast to string.
            if (json == null || json.Count <= 0)
                return null;

            var ret = new Dictionary<string, string>(json.Count);
            foreach(JsonObject jsonProperty in json)
            {
                ret.Add(jsonProperty.Name, (string)jsonProperty.GetValue());
            }
            return ret;
        }
    }
}
