using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Activity
{
	/// <summary>
	/// An implementation of <see cref="dravivioApiOperation"/> that deletes an Activity file from the cloud.
	/// </summary>
	public class dravivioApiOperationDeleteActivity : dravivioApiOperation<dravivioActivity>
	{
		private int workoutId;
		
		/// <param name="id">ID of Activity in cloud.</param>
		public dravivioApiOperationDeleteActivity(dravivioUser loggedUser, int id) : base(loggedUser)
		{
			workoutId = id;
		}

		protected override string MethodUri
        {
			get
			{
                return "/workout/detail";
			}
		}

		protected override System.Net.Http.HttpMethod HttpMethod
	    {
		    get
		    {
                return System.Net.Http.HttpMethod.Delete;
            }
	    }

		protected override void SetUpParameters()
		{
            // The workout is identified by query parameter, not in the path.
            parameters.Add(new QueryParameter("workoutid", dravivioJsonConvertor.Format(workoutId)));
        }

		protected override dravivioActivity ParseResult(JsonObject json)
		{
			return null;
		}

		public override bool IsErrorIgnored()
		{
			if (base.IsErrorIgnored() == true) return true;

			// If activity was not found on server, there is no point in repeating this operation.
			// It's a fine situation, we can ignore the 404 response here.
			if (ErrorCode == 404) return true;

			return false;
		}
	}
}
