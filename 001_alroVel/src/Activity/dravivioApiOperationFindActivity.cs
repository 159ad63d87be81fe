using System.Net.Json;
using alroVel.Api;
using alroVel.User;
using System.Collections.Generic;

namespace alroVel.Activity
{
	/// <summary>
	/// An implementation of <see cref="dravivioApiOperation"/> that gets list of activities (partial) by calling REST API.
	/// </summary>
	public class dravivioApiOperationFindActivity : dravivioApiOperation<dravivioActivityInfo[]>
	{
		/// <param name="loggedUser">user for authentication of calls to service</param>
		public dravivioApiOperationFindActivity(dravivioUser loggedUser) : base(loggedUser)
		{
		}

		protected override void SetUpParameters()
		{
			// Nothing
		}

		protected override string MethodUri
		{
			get
			{
				// No leading slash unlike the other operations; how the base joins the path
				// decides whether this matters.
				return "user/workout/list";
			}
		}

		/// <summary>
		/// Each element is a summary as parsed by CreateActivityInfoFromApiResult; one malformed
		/// element fails the whole list.
		/// </summary>
		protected override dravivioActivityInfo[] ParseResultArray(JsonArrayCollection jsonArray)
		{
			List<dravivioActivityInfo> list = new List<dravivioActivityInfo>();

			foreach (JsonObjectCollection json in jsonArray)
			{
				list.Add(dravivioActivityFactory.CreateActivityInfoFromApiResult(json));
			}

			return list.ToArray();
		}
	}
}
