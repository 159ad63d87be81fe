/*
 * Uploads one locally held bike to the server as a POST and returns the new server id and
 * last-update value. The bike is serialized into a single "data" parameter. The synchronizer reads
 * BikeToUpload afterwards to copy the returned id and timestamp back onto that same object.
 */
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Bike
{
    public class dravivioApiOperationCreateBike : dravivioApiOperation<dravivioIdLastupdate>
    {
        dravivioBike bike = null;

        public dravivioApiOperationCreateBike(dravivioUser loggedUser, dravivioBike bike)
            : base(loggedUser)
        {
            this.bike = bike;
        }

        public dravivioBike BikeToUpload
        {
            get { return bike; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("data", dravivioBikeFactory.CreateApiJsonFromBike(bike)));
        }

        protected override dravivioIdLastupdate ParseResult(JsonObjectCollection json)
        {
            return dravivioJsonConvertor.ParseBikeIdLastupdate(json);
        }

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Post; } }
        protected override string MethodUri { get { return @"/virtualbike/vbike"; } }
    }
}
