/*
 * Power readout that adds a zone and an FTP value to the shared current, average and maximum
 * readings. Callers set both, and both notify only on change.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using EvriNia.Controls;
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentPowerViewModel : CurrentDoubleDataBase
    {
        private ZoneInfo _zone;
        private double _ftp;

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

        /// <summary>
        /// Stored exactly as given; nothing in this class derives it from Current or relates it to
        /// Current.
        /// </summary>
        public double FTP
        {
            get { return _ftp; }
            set
            {
                if (_ftp != value)
                {
                    _ftp = value;
                    NotifyOfPropertyChange("FTP");
                }
            }
        }
    }
}
