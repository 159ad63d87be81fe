/*
 * Starts a social-service login by posting the chosen service name, and returns the single string
 * value the server answers with. OpSocialType must be set before the request is built, because the
 * switch throws for any value it does not handle.
 */
using System;
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User.Login
{
    public class dravivioApiOperationInitLogin : dravivioApiOperation<String>
    {
        private dravivioApiLoginSocialType _sType;

        public dravivioApiOperationInitLogin()
            : base(null)
        {

        }

        public dravivioApiLoginSocialType OpSocialType
        {
            get { return _sType; }
            set { _sType = value; }
        }

        protected override string MethodUri { get { return @"/user/socials/initlogin"; } }
        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Post; } }

        protected override void SetUpParameters()
        {
            switch (_sType)
            {
                case dravivioApiLoginSocialType.Facebook:
                    parameters.Add(new QueryParameter("service", "Facebook"));
                    break;
                case dravivioApiLoginSocialType.Twitter:
                    parameters.Add(new QueryParameter("service", "Twitter"));
                    break;
                case dravivioApiLoginSocialType.MapMyRide:
                    parameters.Add(new QueryParameter("service", "MapMyFitness"));
                    break;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("_sType");
            }
        }

        /// <summary>
        /// The value is cast to String, so a non-string JSON value throws here rather than yielding
        /// null.
        /// </summary>
        protected override string ParseResult(JsonObject json)
        {
            return (String)json.GetValue();

        }
    }
}
