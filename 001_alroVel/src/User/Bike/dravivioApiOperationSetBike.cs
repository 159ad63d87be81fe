/*
 * Sends the full JSON of an existing bike with PUT on the shared bike path to overwrite the server
 * copy. The server's answer is read as a single long, which the synchronizer stores as the bike's
 * new update timestamp.
 */
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Bike
{
    public class dravivioApiOperationSetBike : dravivioApiOperation<long>
    {
        dravivioBike bike = null;

        public dravivioApiOperationSetBike(dravivioUser loggedUser, dravivioBike bike)
            : base(loggedUser)
        {
            this.bike = bike;
        }

        public dravivioBike BikeToUpdate
        {
            get { return bike; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("data", dravivioBikeFactory.CreateApiJsonFromBike(bike)));
        }

        /// <summary>
        /// The whole answer value is converted to a long; no fields are looked up.
        /// </summary>
        protected override long ParseResult(JsonObject json)
        {
            return dravivioJsonConvertor.ParseLong(json.GetValue());
        }

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Put; } }
        protected override string MethodUri { get { return @"/virtualbike/vbike"; } }
    }
}
