/*
 * Links a service using the user's credentials for that service instead of a browser round trip.
 * The connection manager uses it for the login-based flow and finishes it through the same handler
 * as activation.
 */
using System.Net.Http;

namespace alroVel.User.Social
{

    public class dravivioApiOperationSocialConnectViaLogin : Api.dravivioApiOperation
    {
        dravivioUserSocialConnectionType socialType;
        string userName;
        string password;

        public dravivioApiOperationSocialConnectViaLogin(dravivioUser loggedUser, dravivioUserSocialConnectionType socialType, string userName, string password) : base(loggedUser)
        {
            this.socialType = socialType;
            this.userName = userName;
            this.password = password;
        }

        public dravivioUserSocialConnectionType SocialType
        {
            get { return socialType; }
            set { socialType = value; }
        }

        /// <summary>
        /// Sends three query parameters: the mapped service name, plus the user name and password
        /// exactly as given, with no check for empty values.
        /// </summary>
        protected override void SetUpParameters()
        {
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("service", dravivioUserSocialConnectionFactory.GetConnectionServiceName(this.socialType)));

            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("username", userName));
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("password", password));
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string MethodUri => "/user/socials/connectvialogin";
    }
}
