/*
 * Asks the /async/state method for the state of one process id and turns the JSON reply into a
 * dravivioAsyncStateData. The constructor checks and stores the id, SetUpParameters sends it as
 * the processid query parameter, and ParseResult reads the reply. ParseResult first checks that
 * the reply's id matches the stored one, then copies the state, detail text, raw result object and
 * completed flag.
 */
using alroVel.Category;
using System;
using System.CodeDom;
using System.Net.Json;
using System.Runtime.Serialization.Json;
using System.Text;

namespace alroVel.Api
{
    public class dravivioAsyncStateData
    {
        public string Id { get; set; }
        public dravivioApiAsyncState State { get; set; }
        public string StateDetail { get; set; }
        public JsonObject Result { get; set; }
        public bool Completed { get; set; }
    }


    public class dravivioApiOperationGetAsyncState : dravivioApiOperation<dravivioAsyncStateData>
    {
        private string Id { get; set; }
        public dravivioApiOperationGetAsyncState(User.dravivioUser loggedUser, string id)
            : base(loggedUser)
        {
            // Whitespace-only ids are rejected with the same ArgumentNullException as null, so no
            // request is ever built without a process id.
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException("id");
            Id = id;
        }

        protected override string MethodUri { get { return "/async/state"; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("processid", dravivioJsonConvertor.Format(Id)));
        }

        protected override dravivioAsyncStateData ParseResult(JsonObjectCollection json)
        {
            dravivioAsyncStateData res = new dravivioAsyncStateData();

            res.Id = dravivioJsonConvertor.GetString(json, "id");
            // A reply with no id counts as no result, so it is logged and null is returned instead
            // of a half-filled object.
            if (string.IsNullOrEmpty(res.Id))
            {
                dravivioLogger.GetLogger(this).ErrorFormat("API operation /async/state returned no result for {0}", Id);
                return null;
            }
            // A different id means the reply belongs to another process, so it throws rather than
            // returning it.
            if (res.Id != Id)
                throw new InvalidOperationException("wrong id returned");

            // The match is case-insensitive. A missing or unknown state string is only logged,
            // which leaves State at the enum default while the other fields are still filled.
            try
            {
                res.State = (dravivioApiAsyncState)Enum.Parse(typeof(dravivioApiAsyncState), dravivioJsonConvertor.GetString(json, "state"), true);
            }
            catch (SystemException ex)
            {
                dravivioLogger.GetLogger(this).Error("Parsing dravivioApiAsyncState", ex);
            }
            res.StateDetail = dravivioJsonConvertor.GetString(json, "stateDetail");
            // The result object is kept as raw JSON for the caller to interpret.
            res.Result = json["result"];
            res.Completed = dravivioJsonConvertor.GetBool(json, "completed");
            return res;
        }
    }
}
