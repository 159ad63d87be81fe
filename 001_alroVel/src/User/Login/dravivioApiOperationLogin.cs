/*
 * Authenticates with a username and password by POST, adding the device id and name only when they
 * are non-empty. The user is built from the token and profile objects in the answer. An answer
 * without exactly one object-valued token and one object-valued profile gives a null result rather
 * than an exception.
 */
using System;
using System.Linq;
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Login
{
    public class dravivioApiOperationLogin : dravivioApiOperation<dravivioUser>
    {
        private String _username;
        private String _password;
        private String _deviceId;
        private String _deviceName;

        public dravivioApiOperationLogin(String userName, String password, String deviceId, String deviceName)
            : base(null)
        {
            // Null or empty credentials are rejected when the operation is constructed, before any
            // request is built.
            Preconditions.CheckArgument(!String.IsNullOrEmpty(userName), "userName");
            Preconditions.CheckArgument(!String.IsNullOrEmpty(password), "password");
            _username = userName;
            _password = password;
            _deviceId = deviceId;
            _deviceName = deviceName;
        }

        protected override string MethodUri { get { return @"/user/authenticate"; } }
        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Post; } }
        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("username", _username));
            parameters.Add(new QueryParameter("password", _password));
            if (!String.IsNullOrEmpty(_deviceId)) parameters.Add(new QueryParameter("deviceid", _deviceId));
            if (!String.IsNullOrEmpty(_deviceName)) parameters.Add(new QueryParameter("devicename", _deviceName));
        }
        protected override dravivioUser ParseResult(JsonObjectCollection json)
        {
            var tempToken = from obj in json
                        where obj.Name == "accesstoken"
                        select obj;

            var tempProfile = from obj in json
                          where obj.Name == "userprofile"
                          select obj;
            if (tempToken.Count() != 1 || tempProfile.Count() != 1) return null;

            var objToken = tempToken.First();
            var objProfile = tempProfile.First();

            if (!(objToken is JsonObjectCollection) || !(objProfile is JsonObjectCollection)) return null;

            return dravivioUserFactory.CreateUserFromApiResult((JsonObjectCollection)objToken, (JsonObjectCollection)objProfile);
        }

        public override bool IsErrorIgnored()
        {
            if (base.IsErrorIgnored()) return true;
            // IsErrorIgnored returns true for error codes 4010 through 4012 inclusive, as well as
            // for whatever the base ignores. Example: 4011 is ignored, while 4009 and 4013 fall
            // through to false.
            if(ErrorCode >= 4010 && ErrorCode <= 4012) return true;
            return false;
        }
    }
}
