/*
 * Backs the pause dialog of a training; its actions only publish messages on the event aggregator
 * inherited from the base dialog. Ending goes to the cool-down when the CoolDown ride setting is
 * on, and otherwise reports a finished cool-down at once.
 */
using Caliburn.Micro;
using System;
using EvriNia.Properties;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class TrainingPauseViewModel : BaseDialogViewModel
    {
        #region Constructors

        public TrainingPauseViewModel() : base()
        {
        }

        #endregion Constructors

        #region Methodes

        public void ContinueTraining()
        {
            messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
        }

        public void EndTraining()
        {
            if (RideSettings.Default.CoolDown)
            {
                messenger.PublishOnUIThread(TrainingMessage.ShowCoolDown);
            }
            else
            {
                messenger.PublishOnUIThread(new CoolDownFinishedMessage(false));
            }
        }

        public void Subscribe()
        {
            messenger.Subscribe(this);
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);
        }

        #endregion Methodes
    }
}
