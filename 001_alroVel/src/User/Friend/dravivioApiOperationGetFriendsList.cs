using System.Collections.Generic;
using System.Net.Json;
using System.Net.Http;
using alroVel.User;
using alroVel.Api;

namespace alroVel.User.Friend
{
	/// <summary>
	/// Api - Get friends list (friends list)
	/// </summary>
	public class dravivioApiOperationGetFriendsList : dravivioApiOperation<IEnumerable<dravivioUserFriendInfo>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="dravivioApiOperationGetFriendsList"/> class.
		/// </summary>
		/// <param name="loggedUser">The logged user</param>
		public dravivioApiOperationGetFriendsList(dravivioUser loggedUser)
			: base(loggedUser)
		{

		}

		/// <summary>
		/// Sets the up parameters.
		/// </summary>
		protected override void SetUpParameters()
		{
		}

		/// <summary>
		/// Gets the method URI.<see cref="dravivioApiOAuthBase.MethodUri" />
		/// </summary>
		/// <value>
		/// The method URI.
		/// </value>
		protected override string MethodUri
		{
			get
			{
				// Takes no parameters; the server answers for the logged user.
				return "/user/friendsinfo";
			}
		}

        /// <summary>
        /// Parses the result to parse an array with a list of the user's friends
        /// </summary>
        /// <param name="jsonArray">Json array</param>
        /// <returns>Result with a list of friends</returns>
        protected override IEnumerable<dravivioUserFriendInfo> ParseResultArray(JsonArrayCollection jsonArray)
        {
            // Builds a new list on every parse, so an earlier Result is not changed.
            result = new List<dravivioUserFriendInfo>();
            foreach (JsonObjectCollection json in jsonArray)
            {
                dravivioUserFriendInfo u = new dravivioUserFriendInfo();
                // Missing fields become 0 or null instead of failing the whole list.
                u.Id = dravivioJsonConvertor.GetInt(json, "userid", 0);
                u.UserName = dravivioJsonConvertor.GetString(json, "username", null);
                u.CountryCode = dravivioJsonConvertor.GetString(json, "countrycode", null);
                u.AvatarURL = dravivioJsonConvertor.GetString(json, "avatar", null);
                // careerlevel is read with an indexer instead of the default-taking helpers above.
                u.CareerLevelName = dravivioUserFactory.GetCareerName(json["careerlevel"]);
                result.Add(u);
            }
            return result;

        }

		private List<dravivioUserFriendInfo> result;
	}
}
