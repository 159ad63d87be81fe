/*
 * Exception type for a not-found API result; it passes the dravivioError to the base.
 */
namespace alroVel.Api
{
    public class dravivioApiNotFoundException : dravivioApiException
    {
        public dravivioApiNotFoundException(dravivioError error) : base(error) { }
    }
}
