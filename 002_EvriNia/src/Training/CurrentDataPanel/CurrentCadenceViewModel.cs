/*
 * Cadence readout that reuses the base class's current, average and maximum values unchanged.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using alroVel.User;
    using Caliburn.Micro;

    public class CurrentCadenceViewModel : CurrentDoubleDataBase
    {
        public CurrentCadenceViewModel()
        {
        }
    }
}
