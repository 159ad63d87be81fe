using alroVel.Training.Profile;
using System;

namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport requests for current route results.
    /// Requests bubble upwards
    /// </summary>
    public class RouteResultsRequestMessage
    {
        public dravivioTrainingProfileLocalUser LocalUser { get; private set; }

        public RouteResultsRequestMessage(dravivioTrainingProfileLocalUser localUser)
        {
            this.LocalUser = localUser;
        }
    }
}
