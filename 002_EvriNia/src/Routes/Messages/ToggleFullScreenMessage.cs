using alroVel.Route;
using System;
using EvriNia.Routes.Training;

namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Object used to transport full screen toggle action upwards.
    /// </summary>
    public class ToggleFullScreenMessage
    {
        /// <summary>
        /// Set once at construction; receivers can tell which training view asked for full screen.
        /// </summary>
        public ProfileTrainingViewModel Sender { get; private set; }

        public ToggleFullScreenMessage(ProfileTrainingViewModel sender)
        {
            Sender = sender;
        }
    }
}
