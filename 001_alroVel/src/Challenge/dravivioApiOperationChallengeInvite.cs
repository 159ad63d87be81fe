/*
 * Sends a POST to the challenge invitation endpoint on behalf of the logged-in user, carrying the
 * target user id as toid and the challenge id as challengeid; both come from the constructor, and
 * the operation parses no typed result.
 */
using alroVel.Api;
using alroVel.User;
using System.Net.Http;
using System.Net.Json;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeInvite : dravivioApiOperation
    {
        int _id;
        int _userId;

        public dravivioApiOperationChallengeInvite(dravivioUser loggedUser, int id, int userId)
            : base(loggedUser)
        {
            _id = id;
            _userId = userId;
        }

        protected override string MethodUri
        {
            get { return "/challenges/invitation"; }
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
            this.parameters.Add(new QueryParameter("toid", _userId.ToString()));
            this.parameters.Add(new QueryParameter("challengeid", _id.ToString()));
        }
    }
}
