using System;

namespace alroVel.Api
{
    /// <summary>
    /// A reply that parses but lacks what the operation needs.
    /// </summary>
    public class InvalidApiResponseException : Exception
    {
        public InvalidApiResponseException(string message) : base(message) { }
    }
}
