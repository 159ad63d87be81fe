/*
 * Requests a device's trial period by POST to the trial-period endpoint. It sends the device id as
 * the "token" query parameter and returns the response value as an int.
 */
using System.Net.Http;
using alroVel;
using alroVel.Api;

namespace alroVel.Trial
{
	public class dravivioApiOperationGetTrialPeriod : dravivioApiOperation<int>
	{
		private string _deviceId;

		/// <summary>
		/// No user is passed to the base operation; only the device id goes into the request.
		/// </summary>
		public dravivioApiOperationGetTrialPeriod(string deviceId) : base(null)
		{
			this._deviceId = deviceId;
		}

		protected override string MethodUri => "/user/subscription/trialperiod";

		protected override HttpMethod HttpMethod => HttpMethod.Post;

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("token", _deviceId));
		}

		protected override int ParseResult(System.Net.Json.JsonObject json)
			=> dravivioJsonConvertor.ParseInt(json.GetValue());
	}

}
