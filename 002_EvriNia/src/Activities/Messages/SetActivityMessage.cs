/*
 * Carries one activity, which is set once in the constructor.
 */
using System;
using alroVel.Activity;

namespace EvriNia.Activities.Messages
{
    public class SetActivityMessage
    {
        private readonly dravivioActivity _activity;

        public dravivioActivity Activity { get { return _activity; } }

        public SetActivityMessage(dravivioActivity activity)
        {
            // This guard ensures receivers never see a null Activity.
            if (activity == null) throw new ArgumentNullException("activity");
            _activity = activity;
        }
    }
}
