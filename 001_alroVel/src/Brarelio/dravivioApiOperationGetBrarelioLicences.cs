/*
 * Fetches the product names licensed to the logged-in user. The base operation requests
 * "/brarelio/licence" and passes the response array to ParseResultArray, which maps each element
 * through ParseProduct to its "product" string.
 */
using System.Collections.Generic;
using System.Net.Json;
using System.Reflection;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Brarelio
{
    public class dravivioApiOperationGetBrarelioLicences : dravivioApiOperation<List<string>>
    {
        private static log4net.ILog log = alroVel.dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        public dravivioApiOperationGetBrarelioLicences(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        override protected string MethodUri => "/brarelio/licence";

        override protected List<string> ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, ParseProduct);
        }

        private string ParseProduct(JsonObjectCollection json)
        {
            return dravivioJsonConvertor.GetString(json, "product");
        }
    }
}
