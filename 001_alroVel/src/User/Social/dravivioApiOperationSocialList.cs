/*
 * Downloads the user's linked services as a JSON array and turns each element into a connection
 * object through the factory.
 */
using System.Net.Json;

namespace alroVel.User.Social
{
    /// <summary>
    /// Operace pro ziskani seznamu vazebnich socialnich siti.
    /// </summary>
    public class dravivioApiOperationSocialList : Api.dravivioApiOperation<dravivioUserSocialConnectionList>
    {
        public dravivioApiOperationSocialList(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        /// <summary>
        /// The list is built with a null owner and only carries the result. Its Add drops a second
        /// entry of the same type, so the first one wins. An element that is not a JSON object, or
        /// has no name, reaches Add as null.
        /// </summary>
        protected override dravivioUserSocialConnectionList ParseResultArray(JsonArrayCollection jsonArray)
        {
            var list = new dravivioUserSocialConnectionList(null);

            foreach (var item in jsonArray)
            {
                var social = dravivioUserSocialConnectionFactory.CreateConnectionFromApiResult(item as JsonObjectCollection);
                list.Add(social);
            }

            return list;
        }

        protected override string MethodUri => "/user/socials/list";
    }
}
