/*
 * Signs the user up for an online race: a POST to /ride/raceparticipation that carries only the
 * race id, with no typed result.
 */
using System.Net.Http;
using alroVel.Api;
using alroVel.User;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// POST /ride/raceparticipation with id: registers the user to the race.
    /// </summary>
    public class dravivioApiOperationPostOnlineRaceParticipation : dravivioApiOperation
    {
        private readonly int raceId;

        public dravivioApiOperationPostOnlineRaceParticipation(dravivioUser loggedUser, int raceId) : base(loggedUser)
        {
            this.raceId = raceId;
        }

        protected override string MethodUri { get { return "/ride/raceparticipation"; } }
        protected override HttpMethod HttpMethod { get { return HttpMethod.Post; } }

        protected override void SetUpParameters()
        {
            // The id parameter matches the DELETE call, so the server tells registering from
            // unregistering by the HTTP method alone.
            parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(raceId)));
        }
    }
}
