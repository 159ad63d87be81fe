/*
 * Fetches the challenge list with no extra parameters and turns the returned JSON array into an
 * array of challenge infos through the challenge factory, using the array-parsing override so the
 * response is handled as a JSON array.
 */
using System.Linq;
using alroVel.Api;
using alroVel.User;
using System.Net.Json;
using System.Net.Http;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeList : dravivioApiOperation<dravivioChallengeInfo[]>
    {
        public dravivioApiOperationChallengeList(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get { return "/challenges/list"; }
        }

        protected override void SetUpParameters()
        {
        }

        protected override dravivioChallengeInfo[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioChallengeFactory.ParseChallengeInfos(jsonArray).ToArray();
        }
    }
}
