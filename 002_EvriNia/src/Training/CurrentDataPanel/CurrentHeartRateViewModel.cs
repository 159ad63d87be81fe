/*
 * Heart-rate readout that adds the rider's current zone to the shared current, average and maximum
 * values, and notifies only when a different zone is assigned.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using EvriNia.Controls;
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentHeartRateViewModel : CurrentDoubleDataBase
    {
        private ZoneInfo _zone;

        public ZoneInfo Zone
        {
            get { return _zone; }
            set
            {
                if (_zone != value)
                {
                    _zone = value;
                    NotifyOfPropertyChange("Zone");
                }
            }
        }
    }
}
