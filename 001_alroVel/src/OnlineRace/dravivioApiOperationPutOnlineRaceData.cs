/*
 * Sends one rider's live ride values for an online race and gets back the race's riders.
 * SetUpParameters formats the race id, the rider's user id as "gid" and each metric as query
 * parameters of a PUT to "/ride/racedata". ParseResult builds riders from the response's "riders"
 * array through dravivioOnlineRaceFactory.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.OnlineRace
{
    public class dravivioApiOperationPutOnlineRaceData : dravivioApiOperation<List<dravivioOnlineRider>>
	{
        /// <summary>
        /// Server error code that IsErrorIgnored treats as ignorable.
        /// </summary>
        public const int ERROR_CODE_RACE_FINISHED = 4061;

        private int _id;
		private dravivioOnlineRider _rider;

        public dravivioApiOperationPutOnlineRaceData(dravivioUser loggedUser, int id, dravivioOnlineRider rider) : base(loggedUser)
        {
            _id = id;
			_rider = rider;
        }

		override protected HttpMethod HttpMethod => HttpMethod.Put;
		override protected string MethodUri => "/ride/racedata";
		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(_id)));
			parameters.Add(new QueryParameter("gid", dravivioJsonConvertor.Format(_rider.UserId)));
            parameters.Add(new QueryParameter("power", dravivioJsonConvertor.Format(_rider.Power)));
            parameters.Add(new QueryParameter("heartrate", dravivioJsonConvertor.Format(_rider.HeartRate)));
            parameters.Add(new QueryParameter("cadence", dravivioJsonConvertor.Format(_rider.Cadence)));
            parameters.Add(new QueryParameter("speed", dravivioJsonConvertor.Format(_rider.Speed)));
            parameters.Add(new QueryParameter("distance", dravivioJsonConvertor.Format(_rider.Distance)));
            // Status is the only value not written through dravivioJsonConvertor.Format; it uses
            // the status converter's JSON string instead.
            parameters.Add(new QueryParameter("status", dravivioOnlineRiderStatusConverter.ToJsonString(_rider.Status)));
            parameters.Add(new QueryParameter("ridetime", dravivioJsonConvertor.Format(_rider.RideTime)));
        }

		override protected List<dravivioOnlineRider> ParseResult(JsonObjectCollection json)
		{
			return dravivioJsonConvertor.ParseList((json["riders"] as JsonArrayCollection), j => dravivioOnlineRaceFactory.ParseRider(j));
		}

        /// <summary>
        /// An error is ignored when the base already ignores it or when ErrorCode is 4061; any
        /// other code is reported as not ignored.
        /// </summary>
        override public bool IsErrorIgnored()
        {
            if (base.IsErrorIgnored())
                return true;

            if (ErrorCode == ERROR_CODE_RACE_FINISHED)
                return true;

            return false;
        }

	}
}
