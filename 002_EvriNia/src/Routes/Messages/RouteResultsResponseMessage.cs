/*
 * Response message that carries the route results, the local user's own result, and the local user
 * they were requested for. Only the constructor sets these, and none is checked for null. Results
 * is stored as given, so a lazy sequence is evaluated again each time a receiver enumerates it.
 */
using alroVel.Training.Profile;
using System;
using System.Collections.Generic;
using EvriNia.Routes.Training;

namespace EvriNia.Routes.Messages {
    /// <summary>
    ///  Object used to transport responses with requested route results bubbling downwards
    /// </summary>
    public class RouteResultsResponseMessage
    {
        public IEnumerable<RouteResult> Results { get; private set; }
        public dravivioTrainingProfileLocalUser LocalUser { get; private set; }
        public RouteResult UserResult { get; private set; }

        public RouteResultsResponseMessage(IEnumerable<RouteResult> results, RouteResult userResult, dravivioTrainingProfileLocalUser localUser)
        {
            Results = results;
            UserResult = userResult;
            LocalUser = localUser;
        }
    }
}
