/*
 * The specific API exception returned by the TP WOD list operation for error code 5010. It passes
 * the dravivioError unchanged to the base exception.
 */
using alroVel.Api;

namespace alroVel.Workout.Tp
{
    public class dravivioApiNotAuthorizedForRemoteApiException : dravivioApiException
    {
        public dravivioApiNotAuthorizedForRemoteApiException(dravivioError error) : base(error) { }


    }
}
