/*
 * Pairs a route id with a callback that takes a string.
 */
using System;
using EvriNia.Routes;

namespace EvriNia.Activities.Messages
{
    public class SetRateRouteMessage
    {
        public int RouteId { get; private set; }
        public Action<string> RatingCompletedAction { get; private set; }

        /// <summary>
        /// The callback is stored unchecked, so it may be null.
        /// </summary>
        public SetRateRouteMessage(int routeId, Action<string> ratingCompletedAction)
        {
            this.RouteId = routeId;
            this.RatingCompletedAction = ratingCompletedAction;
        }
    }
}
