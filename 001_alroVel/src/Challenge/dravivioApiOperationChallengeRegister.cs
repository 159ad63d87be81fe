/*
 * Sends a POST to the challenge register endpoint on behalf of the logged-in user, with the
 * constructor's id as the challengeid query parameter; the operation parses no typed result.
 */
using alroVel.Api;
using alroVel.User;
using System.Net.Http;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeRegister : dravivioApiOperation
    {
        int _id;

        public dravivioApiOperationChallengeRegister(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }

        protected override string MethodUri
        {
            get { return "/challenges/register"; }
        }

        protected override HttpMethod HttpMethod
        {
            get 
            {
                return HttpMethod.Post;
            }
        }

        protected override void SetUpParameters()
        {
            this.parameters.Add(new QueryParameter("challengeid", _id.ToString()));
        }
    }
}
