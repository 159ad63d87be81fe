namespace alroVel.Api
{
    public class dravivioApiException : alroVelException
    {
        public dravivioApiException(dravivioError error) : base(error) { }

        /// <summary>
        /// Wraps a plain message in a new dravivioError for the base.
        /// </summary>
        public dravivioApiException(string message) : base(new dravivioError(message)) { }
    }
}
