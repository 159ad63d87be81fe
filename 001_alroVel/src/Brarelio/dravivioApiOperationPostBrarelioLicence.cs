/*
 * Registers a licence key for a product with the server. The constructor checks and stores both
 * values, and SetUpParameters sends them as "product" and "key" query parameters of a POST to
 * "/brarelio/licence". ParseResult then copies the response object's "code" and "message" into a
 * result whose Code tells whether the key was accepted.
 */
using System.Net.Http;
using System.Net.Json;
using System.Reflection;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Brarelio
{
    public class dravivioApiOperationPostBrarelioLicence : dravivioApiOperation<dravivioApiOperationPostBrarelioLicenceResult>
    {
        private static log4net.ILog log = alroVel.dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private string product;
        private string key;

        public dravivioApiOperationPostBrarelioLicence(dravivioUser loggedUser, string product, string key) : base(loggedUser)
        {
            // A null or empty product or key is rejected here, before any request parameter is
            // built.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(product), nameof(product));
            Preconditions.CheckArgument(!string.IsNullOrEmpty(key), nameof(key));
            this.product = product;
            this.key = key;
        }

        override protected HttpMethod HttpMethod => HttpMethod.Post;
        override protected string MethodUri => "/brarelio/licence";
        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("product", product));
            parameters.Add(new QueryParameter("key", key));
        }

        override protected dravivioApiOperationPostBrarelioLicenceResult ParseResult(JsonObjectCollection json)
        {
            return new dravivioApiOperationPostBrarelioLicenceResult()
            {
                Code = dravivioJsonConvertor.GetString(json, "code"),
                Message = dravivioJsonConvertor.GetString(json, "message"),
            };
        }
    }
}
