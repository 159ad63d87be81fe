/*
 * Fetches the bike list of the logged-in user, sending that user's id, and turns the returned JSON
 * array into a bike list.
 */
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Bike
{
    public class dravivioApiOperationGetBikeList : dravivioApiOperation<dravivioBikeList>
    {
        public dravivioApiOperationGetBikeList(dravivioUser loggedUser) : base(loggedUser) { }
        protected override string MethodUri { get { return @"/virtualbike/list"; } }
        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", oAuthUser.Id.ToString()));
        }

        protected override dravivioBikeList ParseResultArray(JsonArrayCollection jsonArray)
        {
            var result = new dravivioBikeList(null);
            // Each array element goes through the bike factory. Elements for which it returns null
            // are dropped rather than added, so the result can be shorter than the array.
            foreach (JsonObject obj in (JsonArrayCollection)jsonArray)
            {
                var bike = dravivioBikeFactory.CreateBikeFromApiResult((JsonObjectCollection)obj);
                if (bike != null) result.Add(bike);
            }

            return result;
        }
    }
}
