/*
 * Message carrying one activity whose online results are to be set.
 */
using alroVel.Activity;

namespace EvriNia.Activities.Messages
{
    public class SetOnlineResultsMessage
    {
        public dravivioActivity Activity { get; private set; }
        public SetOnlineResultsMessage(dravivioActivity activity)
        {
            Activity = activity;
        }
    }
}
