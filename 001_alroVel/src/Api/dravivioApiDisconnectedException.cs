/*
 * Exception type for a disconnected API call; it passes the dravivioError to the base.
 */
namespace alroVel.Api
{
    public class dravivioApiDisconnectedException : dravivioApiException
    {
        public dravivioApiDisconnectedException(dravivioError error) : base(error) { }
    }
}
