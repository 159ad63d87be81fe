/*
 * Takes the user out of an online race: a DELETE to /ride/raceparticipation that carries only the
 * race id, with no typed result.
 */
using System.Net.Http;
using alroVel.Api;
using alroVel.User;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// DELETE /ride/raceparticipation with id: unregisters the user from the race.
    /// </summary>
    public class dravivioApiOperationDeleteOnlineRaceParticipation : dravivioApiOperation
    {
        private readonly int raceId;

        public dravivioApiOperationDeleteOnlineRaceParticipation(dravivioUser loggedUser, int raceId) : base(loggedUser)
        {
            this.raceId = raceId;
        }

        protected override string MethodUri { get { return "/ride/raceparticipation"; } }
        protected override HttpMethod HttpMethod { get { return HttpMethod.Delete; } }

        protected override void SetUpParameters()
        {
            // The race id is formatted by dravivioJsonConvertor, the same way the POST
            // registration formats it.
            parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(raceId)));
        }
    }
}
