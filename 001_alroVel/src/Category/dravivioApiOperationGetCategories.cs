/*
 * Abstract base for API operations that return a category list. ParseResultArray turns each JSON
 * object in the array into a dravivioCategory with its id, name, description and picture. Each
 * category's Order is its position in the array.
 */
using alroVel.Api;
using System.Collections.Generic;
using System.Text;
using System.Net.Json;

namespace alroVel.Category
{
    public abstract class dravivioApiOperationGetCategories : dravivioApiOperation<List<dravivioCategory>>
    {
        public dravivioApiOperationGetCategories(User.dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override List<dravivioCategory> ParseResultArray(JsonArrayCollection jsonArray)
        {
            // order is passed by reference from the lambda, so each ParseCategory call takes the
            // next number: 0, 1, 2 in the order ParseList visits the items.
            int order = 0;
            return dravivioJsonConvertor.ParseList(jsonArray, j => ParseCategory(j, ref order));
        }

        private dravivioCategory ParseCategory(JsonObjectCollection json, ref int order)
        {
            return new dravivioCategory {
                Id = dravivioJsonConvertor.GetInt(json, "id"),
                Name = dravivioJsonConvertor.GetString(json, "name"),
                Description = dravivioJsonConvertor.GetString(json, "description"),
                Picture = dravivioJsonConvertor.GetString(json, "picture"),
                Order = order++
            };
        }
    }
}
