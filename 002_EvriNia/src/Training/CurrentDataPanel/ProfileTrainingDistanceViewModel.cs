/*
 * Distance covered and distance still to go on a profile ride, plus the logged-in user. These
 * setters notify on every assignment, even when the value is unchanged.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class ProfileTrainingDistanceViewModel : PropertyChangedBase
    {
        private double _distance;
        private double _distanceToFinish;

        public double Distance
        {
            get { return _distance; }
            set { _distance = value; NotifyOfPropertyChange("Distance"); }
        }

        public double DistanceToFinish
        {
            get { return _distanceToFinish; }
            set { _distanceToFinish = value; NotifyOfPropertyChange("DistanceToFinish"); }
        }

        /// <summary>
        /// Resolved through the IoC container each time it is read, so it always reflects the
        /// backend's current user.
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
