/*
 * Builds the PUT request that hands a service's callback values to the server. The connection
 * manager creates it after the web step: for code-based services it passes the authorization code
 * as the token with no verifier, and for Twitter it passes the token and verifier pair.
 */
using System.Net.Http;

namespace alroVel.User.Social
{
    public class dravivioApiOperationSocialActivation : Api.dravivioApiOperation
    {
        private dravivioUserSocialConnectionType socialType;
        private string token;
        private string verifier;

        public dravivioApiOperationSocialActivation(dravivioUser loggedUser, dravivioUserSocialConnectionType socialType, string token, string verifier) : base(loggedUser)
        {
            this.socialType = socialType;
            this.token = token;
            this.verifier = verifier;
        }

        public dravivioUserSocialConnectionType SocialType
        {
            get { return socialType; }
            set { socialType = value; }
        }

        /// <summary>
        /// The service name comes from the factory's mapping, so MapMyRide is sent as
        /// "MapMyFitness". The verifier parameter is left out when it is null or empty, as it is
        /// for code-based services.
        /// </summary>
        protected override void SetUpParameters()
        {
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("service", dravivioUserSocialConnectionFactory.GetConnectionServiceName(this.socialType)));
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("token", token));
            if (!string.IsNullOrEmpty(verifier))
                parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("verifier", verifier));
        }

        protected override HttpMethod HttpMethod => HttpMethod.Put;

        protected override string MethodUri => "/user/socials/exchangetokens";
    }
}
