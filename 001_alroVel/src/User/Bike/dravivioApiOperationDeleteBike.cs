/*
 * Asks the server to delete one bike by id with a DELETE request on the same path used to create
 * and update bikes. The id is kept in BikeID so the finish handler can report which deletion
 * succeeded.
 */
using alroVel.Api;

namespace alroVel.User.Bike
{
    public class dravivioApiOperationDeleteBike : dravivioApiOperation
    {
        int bikeID = -1;

        public dravivioApiOperationDeleteBike(dravivioUser loggedUser, int bikeID)
            : base(loggedUser)
        {
            this.bikeID = bikeID;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("bikeid", bikeID.ToString()));
        }

        public int BikeID
        {
            get
            {
                return bikeID;
            }
        }

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Delete; } }
        protected override string MethodUri { get { return @"/virtualbike/vbike"; } }
    }
}
