/*
 * Removes the link between the logged-in user and one service with a DELETE that carries only the
 * service name. The manager marks that service disconnected once the call succeeds.
 */
using System.Net.Http;

namespace alroVel.User.Social
{
    /// <summary>
    /// Operace pro socialni site - odpojeni od socialni site
    /// </summary>    
    public class dravivioApiOperationSocialDisconnect : Api.dravivioApiOperation
    {
        private dravivioUserSocialConnectionType socialType;

        public dravivioApiOperationSocialDisconnect(dravivioUser loggedUser, dravivioUserSocialConnectionType socialType) : base(loggedUser)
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
            // If the type has no entry in the factory's mapping, the service value passed here is
            // null.
            parameters.Add(new Api.dravivioApiOAuthBase.QueryParameter("service", dravivioUserSocialConnectionFactory.GetConnectionServiceName(this.socialType)));
        }

        protected override HttpMethod HttpMethod => HttpMethod.Delete;

        protected override string MethodUri => "/user/socials/disconnect";
    }
}
