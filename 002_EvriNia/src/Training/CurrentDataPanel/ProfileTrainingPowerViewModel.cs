/*
 * Power readout for profile rides that inherits zone and FTP and adds a Work value, which notifies
 * on every set.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class ProfileTrainingPowerViewModel : CurrentPowerViewModel
    {
        private double _work;

        public double Work
        {
            get { return _work; }
            set { _work = value; NotifyOfPropertyChange("Work"); }
        }
    }
}
