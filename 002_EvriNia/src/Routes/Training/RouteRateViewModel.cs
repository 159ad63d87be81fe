/*
 * Holds the rating chosen for a route and writes it to the member's activity when SendRating is
 * called. The rating UI is visible from construction until the member's training reports it
 * finished; that handler is removed in DoUnsubscribe.
 */
using alroVel.Training.Member;
using alroVel.Training.Profile;
using System.Linq.Expressions;

namespace EvriNia.Routes.Training
{
    public class RouteRateViewModel : SubscribedViewModelBase
    {
        private readonly dravivioTrainingProfileLocalUser _member;
        private int _rating = 0;
        private bool _rateVisible;

        public int Rating
        {
            get { return _rating; }
            // Stored with no change notification or range check; SendRating copies whatever value
            // is held, which is 0 if it was never set.
            set { _rating = value; }
        }
        public bool RateVisible { get { return _rateVisible; } }

        public RouteRateViewModel(dravivioTrainingProfileLocalUser member)
        {
            _member = member;
            _member.Training.TrainingFinished += Training_TrainingFinished;
            _rateVisible = true;
            NotifyOfPropertyChange(() => RateVisible);
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            _member.Training.TrainingFinished -= Training_TrainingFinished;
        }

        private void Training_TrainingFinished(alroVel.Training.dravivioTraining training)
        {
            _rateVisible = false;
            NotifyOfPropertyChange(() => RateVisible);
        }

        public void SendRating()
        {
            _member.Activity.Rating = _rating;
        }
    }
}
