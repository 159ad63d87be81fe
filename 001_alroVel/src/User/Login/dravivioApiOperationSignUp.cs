/*
 * Creates an account by POSTing the username, password and email to the profile path, together
 * with fixed values for birth date, sex, sport id and country. The last name is set to the
 * username and the first name to "-". The answer is parsed like a login: one token object and one
 * profile object give a user, and anything else gives null.
 */
using System;
using System.Linq;
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Login
{
    public class dravivioApiOperationSignUp : dravivioApiOperation<dravivioUser>
    {
        String _username;
        String _password;
        String _email;

        public dravivioApiOperationSignUp(String userName, string password, string email)
            : base(null)
        {
            // Any empty field throws ApplicationException here, so no operation exists with
            // missing credentials.
            if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password) || String.IsNullOrEmpty(email))
            {
                throw new ApplicationException("Username or password or email cannot be empty");
            }
            _username = userName;
            _password = password;
            _email = email;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("username", _username));
            parameters.Add(new QueryParameter("password", _password));
            parameters.Add(new QueryParameter("email", _email));
            parameters.Add(new QueryParameter("birthdate", "1980-01-01"));
            parameters.Add(new QueryParameter("sex", "male"));
            parameters.Add(new QueryParameter("sportid", 8.ToString()));
            parameters.Add(new QueryParameter("countryid", "us"));
            parameters.Add(new QueryParameter("lastname", _username));
            parameters.Add(new QueryParameter("firstname", "-"));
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

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Post; } }
        protected override string MethodUri { get { return @"/user/profile"; } }


        public override bool IsErrorIgnored()
        {
            if (base.IsErrorIgnored()) return true;
            // Ignores the same 4010 to 4012 range as the login operation, plus code 4069.
            if((ErrorCode >= 4010 && ErrorCode <= 4012) || ErrorCode == 4069) return true;
            return false;
        }
    }
}
