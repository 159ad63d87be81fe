/*
 * Fetches yearly totals for the logged user from "/user/yearstats" and copies the work, distance
 * and ascent fields into a stats object tied to LoggedUser.
 */
using alroVel.Api;

using System.Net.Json;

namespace alroVel.User
{
    public class dravivioApiOperationGetUserYearStats : dravivioApiOperation<dravivioUserYearStats>
    {
        public dravivioApiOperationGetUserYearStats(dravivioUser loggedUser)
            : base(loggedUser)
        {

        }

        protected override string MethodUri
        {
            get { return "/user/yearstats"; }
        }

        /// <summary>
        /// This operation sends no query parameters of its own.
        /// </summary>
        protected override void SetUpParameters()
        {
        }

        protected override dravivioUserYearStats ParseResult(JsonObjectCollection json)
        {
            dravivioUserYearStats stats = new dravivioUserYearStats(LoggedUser);
            // Work is read as a long, while distance and ascent are read as floats.
            stats.Work = dravivioJsonConvertor.GetLong(json, "work");
            stats.Distance = dravivioJsonConvertor.GetFloat(json, "distance");
            stats.Ascent = dravivioJsonConvertor.GetFloat(json, "ascent");
            return stats;
        }
    }
}
