/*
 * Speed readout built on the shared current, average and maximum values. It also exposes the
 * logged-in user, fetched from the IoC container on each read.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentSpeedViewModel : CurrentDoubleDataBase
    {
        public dravivioUser User
        {
            get
            {
                var app = IoC.Get<dravivioApplicationBackend>();
                return app.LoggedUser;
            }
        }

        public CurrentSpeedViewModel()
        {
        }
    }
}
