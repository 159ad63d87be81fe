/*
 * Holds climb readings for a data panel: climb done, climb remaining and current slope. Each
 * setter raises a change notification on every assignment, even when the value is unchanged.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentClimbViewModel : PropertyChangedBase
    {
        private double _currentClimb;
        private double _remainingClimb;
        private double _currentSlope;

        public double CurrentClimb
        {
            get { return _currentClimb; }
            set { _currentClimb = value; NotifyOfPropertyChange("CurrentClimb"); }
        }

        public double RemainingClimb
        {
            get { return _remainingClimb; }
            set { _remainingClimb = value; NotifyOfPropertyChange("RemainingClimb"); }
        }

        public double CurrentSlope
        {
            get { return _currentSlope; }
            set { _currentSlope = value; NotifyOfPropertyChange("CurrentSlope"); }
        }

        /// <summary>
        /// Resolves the backend from the IoC container on each read and returns its logged-in user;
        /// this class never raises a notification for User.
        /// </summary>
        public dravivioUser User
        {
            get
            {
                var app = IoC.Get<dravivioApplicationBackend>();
                return app.LoggedUser;
            }
        }
    }
}
