/*
 * Sends a POST with no parameters to set up the e-mail connection. The manager treats its
 * completion like the final activation step.
 */
using System.Net.Http;

namespace alroVel.User.Social
{
    /// <summary>
    /// Operace pro zadost o email napojeni
    /// </summary>    
    public class dravivioApiOperationSocialConnectEmail : Api.dravivioApiOperation
    {
        public dravivioApiOperationSocialConnectEmail(dravivioUser loggedUser) : base(loggedUser)
        {            
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string MethodUri => "/user/socials/connectemail";
    }
}
