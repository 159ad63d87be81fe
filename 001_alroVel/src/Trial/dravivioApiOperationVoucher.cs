/*
 * Redeems a voucher by POST, sending the voucher and device id as query parameters. It returns an
 * int that dravivioTrialInfo.ApplyVoucher takes as the new remaining trial days; a null response
 * value becomes 0.
 */
using System.Net.Http;
using alroVel;
using alroVel.Api;
using alroVel.Cache;
using alroVel.Device;
using alroVel.User;

namespace alroVel.Trial
{
	public class dravivioApiOperationVoucher : dravivioApiOperation<int>
	{
		private string _voucher;

		private string _deviceId;

		public dravivioApiOperationVoucher(dravivioUser user, string deviceId, string voucher) : base(user)
		{
			this._deviceId = deviceId;
			this._voucher = voucher;
		}

		protected override string MethodUri => "/user/subscription/voucher";

		protected override HttpMethod HttpMethod => HttpMethod.Post;

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("voucher", _voucher));
			parameters.Add(new QueryParameter("token", _deviceId));
		}

		protected override int ParseResult(System.Net.Json.JsonObject json)
		{
			if (json.GetValue() == null)
			{
				// 0 means not verified
				return 0;
			}

			return dravivioJsonConvertor.ParseInt(json.GetValue());
		}

		public override bool IsErrorIgnored()
		{
			// Codes 4050 and 5007 are reported as ignored, in addition to whatever the base
			// operation already ignores.
			if (base.IsErrorIgnored()) return true;
			// These errors should be not solved again
			return ErrorCode == 4050 || ErrorCode == 5007;
		}
	}

}
