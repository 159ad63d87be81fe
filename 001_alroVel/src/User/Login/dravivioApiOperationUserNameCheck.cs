/*
 * Asks the server whether a username is available, sending it as the only parameter, and parses
 * the single returned value as a boolean. HttpMethod is not overridden here, so the base class's
 * method is used.
 */
using System;
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Login
{
    public class dravivioApiOperationUserNameCheck : dravivioApiOperation<Boolean>
    {
        private String _userName;

        public String Username
        {
            get { return _userName; }
        }

        public dravivioApiOperationUserNameCheck(String userName)
            : base(null)
        {
            _userName = userName;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("username", _userName));
        }

        protected override Boolean ParseResult(JsonObject json)
        {
            return dravivioJsonConvertor.ParseBool(json.GetValue());
        }

        protected override string MethodUri { get { return @"/user/nickavailable"; } }
    }
}
