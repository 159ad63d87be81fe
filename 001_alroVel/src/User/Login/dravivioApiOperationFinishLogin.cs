/*
 * Completes a social-service login by posting the service name and the token, plus a verifier for
 * two of the three service types, and then builds the logged-in user from the answer. No user is
 * passed to the base, because the caller is not logged in yet. The result pairs that user with a
 * flag that tells whether the server reported a new account.
 */
using System;
using System.Linq;
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Login
{
    public class dravivioApiOperationFinishLogin : dravivioApiOperation<Tuple<dravivioUser, Boolean>>
    {
        private dravivioApiLoginSocialType _sType;
        private String _token;
        private String _verifier;

        public dravivioApiOperationFinishLogin(dravivioApiLoginSocialType sType, String token)
            : base(null)
        {
            _sType = sType;
            _token = token;
        }

        /// <summary>
        /// The verifier is sent only in the Twitter and MapMyRide cases. With the two-argument
        /// constructor it stays null.
        /// </summary>
        public dravivioApiOperationFinishLogin(dravivioApiLoginSocialType sType, String token, String verifier)
            : this(sType, token)
        {
            _verifier = verifier;
        }


        public dravivioApiLoginSocialType OpSocialType
        {
            get { return _sType; }
            set { _sType = value; }
        }

        protected override void SetUpParameters()
        {
            switch (_sType)
            {
                case dravivioApiLoginSocialType.Facebook:
                    parameters.Add(new QueryParameter("service", "Facebook"));
                    parameters.Add(new QueryParameter("token", _token));
                    break;
                case dravivioApiLoginSocialType.Twitter:
                    parameters.Add(new QueryParameter("service", "Twitter"));
                    parameters.Add(new QueryParameter("token", _token));
                    parameters.Add(new QueryParameter("verifier", _verifier));
                    break;
                case dravivioApiLoginSocialType.MapMyRide:
                    parameters.Add(new QueryParameter("service", "MapMyFitness"));
                    parameters.Add(new QueryParameter("token", _token));
                    parameters.Add(new QueryParameter("verifier", _verifier));
                    break;
                default:
                    // Any other value, including an integer cast to the enum, throws while the
                    // parameters are built, so no request goes out without a service.
                    throw new System.ComponentModel.InvalidEnumArgumentException("_sType");
            }
        }

        /// <summary>
        /// Requires exactly one "accesstoken" member and one "userprofile" member, each a JSON
        /// object; a missing, duplicate or non-object entry throws InvalidApiResponseException.
        /// "newaccount" is optional and means false when absent. When present, the first one's
        /// value is cast to Boolean, which throws if it is not a boolean.
        /// </summary>
        protected override Tuple<dravivioUser, bool> ParseResult(JsonObjectCollection json)
        {
            var tempToken = from obj in json
                        where obj.Name == "accesstoken"
                        select obj;

            var profile = from obj in json
                          where obj.Name == "userprofile"
                          select obj;

            var newAccount = from obj in json
                             where obj.Name == "newaccount"
                             select obj;


            if (tempToken.Count() != 1 || profile.Count() != 1)
                throw new InvalidApiResponseException("no userprofile");

            var objToken = tempToken.First();
            var objProfile = profile.First();

            if (!(objToken is JsonObjectCollection) || !(objProfile is JsonObjectCollection))
                throw new InvalidApiResponseException("no userprofile");

            dravivioUser user = dravivioUserFactory.CreateUserFromApiResult((JsonObjectCollection)objToken, (JsonObjectCollection)objProfile);
            Boolean isNewAccount = false;
            if (newAccount.Count() > 0)
            {
                isNewAccount = (Boolean)newAccount.First().GetValue();
            }
            
            return Tuple.Create(user, isNewAccount);
        }

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Post; } }
        protected override string MethodUri { get { return @"/user/socials/finishlogin"; } }
    
    }
}
