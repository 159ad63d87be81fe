/*
 * Distance and work readings for a data panel. The setters notify only when the value actually
 * differs, so repeated identical updates cause no rebinding.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentDistanceWorkViewModel : PropertyChangedBase
    {
        private double _distance;
        private double _work;

        public double Distance
        {
            get { return _distance; }
            set
            {
                if (_distance != value)
                {
                    _distance = value;
                    NotifyOfPropertyChange("Distance");
                }
            }
        }

        public double Work
        {
            get { return _work; }
            set
            {
                if (_work != value)
                {
                    _work = value;
                    NotifyOfPropertyChange("Work");
                }
            }
        }

        /// <summary>
        /// Looked up through the IoC container on every read rather than cached; this class never
        /// raises a change notification for it.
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
