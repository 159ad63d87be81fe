/*
 * Typed layer over the API operation base class. When a JSON response arrives, OperationResult
 * parses it into Result through ParseResult, which dispatches on whether the payload is an object
 * or an array. Each branch goes to an overload that subclasses override. Parse failures of the two
 * caught kinds are logged and passed to Fail instead of propagating.
 */
using System.Web;
using System;
using System.Net.Json;
using alroVel.User;

namespace alroVel.Api
{
    public abstract class dravivioApiOperation<T> : dravivioApiOperation
    {
        public T Result
        {
            get;
            protected set;
        }

        public dravivioApiOperation(dravivioUser loggedUser) : base(loggedUser)
        {
        }


        /// <summary>
        /// SystemException also covers the NotImplementedException thrown by the default overloads.
        /// When parsing fails, Result keeps whatever value it had before.
        /// </summary>
        protected override void OperationResult(JsonObject json)
        {
            try
            {
                Result = ParseResult(json);
            }
            catch (SystemException sex)
            {
                log.Error("Error parsing JSON result", sex);
                Fail(sex);
            }
            catch (InvalidApiResponseException iar)
            {
                log.Error("Invalid JSON result", iar);
                Fail(iar);
            }
        }

        protected virtual T ParseResult(JsonObject json)
        {
            if (json is JsonObjectCollection)
                return ParseResult((JsonObjectCollection)json);
            else if (json is JsonArrayCollection)
                return ParseResultArray((JsonArrayCollection)json);

            // Reached only for JsonObject subtypes other than the two collection types.
            throw new NotImplementedException("ParseResult(JsonObject)");
        }

        protected virtual T ParseResult(JsonObjectCollection json)
        {
            throw new NotImplementedException("ParseResult(JsonObjectCollection)");
        }
        protected virtual T ParseResultArray(JsonArrayCollection jsonArray)
        {
            throw new NotImplementedException("ParseResultArray(JsonArrayCollection)");
        }

        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
