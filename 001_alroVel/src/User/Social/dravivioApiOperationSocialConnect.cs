/*
 * Starts a web-based connection by POSTing the service name and returning the string the server
 * answers with. The connection manager keeps that string as the address the browser must open.
 */
using System.Net.Http;
using System.Net.Json;

namespace alroVel.User.Social
{
    /// <summary>
    /// Operace pro socialni site - priprava pro napojeni na socialni siet.
    /// </summary>    
    public class dravivioApiOperationSocialConnect : Api.dravivioApiOperation<string>
    {
        private dravivioUserSocialConnectionType socialType;

        public dravivioApiOperationSocialConnect(dravivioUser loggedUser, dravivioUserSocialConnectionType socialType) : base(loggedUser)
        {
            this.socialType = socialType;
        }

        public dravivioUserSocialConnectionType SocialType
        {
            get { return socialType; }
            set { socialType = value; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("service", dravivioUserSocialConnectionFactory.GetConnectionServiceName(this.socialType)));
        }

        /// <summary>
        /// The JSON value itself becomes the result through a cast to string. A null value gives
        /// null, and a non-string value makes the cast throw.
        /// </summary>
        protected override string ParseResult(JsonObject json)
        {
            return (string)json.GetValue();
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string MethodUri => "/user/socials/connect";
    }
}
