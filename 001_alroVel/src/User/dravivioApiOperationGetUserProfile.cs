/*
 * Requests the logged user's profile from "/user/profile" and turns the returned JSON object into
 * a user through the user factory. The user id is always sent as a query parameter. The device id
 * and device name are sent only when they are set.
 */
using alroVel.Api;

using System.Net.Json;

namespace alroVel.User
{
    public class dravivioApiOperationGetUserProfile : dravivioApiOperation<dravivioUser>
    {
        private string _deviceId;
        private string _deviceName;

        public dravivioApiOperationGetUserProfile(dravivioUser loggedUser, string deviceId, string deviceName) : base(loggedUser)
        {
            this._deviceId = deviceId;
            this._deviceName = deviceName;

        }

        protected override string MethodUri
        {
            get { return "/user/profile"; }
        }

        protected override void SetUpParameters()
        {
            // The user id comes from oAuthUser, which is supplied by the base operation through
            // the constructor's loggedUser.
            this.parameters.Add(new QueryParameter("userid", this.oAuthUser.Id.ToString()));
            // A null or empty device value leaves its parameter out of the query instead of
            // sending an empty value.
            if(!string.IsNullOrEmpty(this._deviceId))
                this.parameters.Add(new QueryParameter("deviceid", this._deviceId));
            if(!string.IsNullOrEmpty(this._deviceName))
                this.parameters.Add(new QueryParameter("devicename", this._deviceName));
        }

        protected override dravivioUser ParseResult(JsonObjectCollection json)
        {
            return dravivioUserFactory.CreateUserFromApiResult(null, json);
        }
    }
}
