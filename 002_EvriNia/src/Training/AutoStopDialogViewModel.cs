using System;
using Caliburn.Micro;

namespace EvriNia.Training
{
    /// <summary>
    /// Asked when a ride stopped by itself (no pedalling): keep the ride or delete it.
    /// </summary>
    public class AutoStopDialogViewModel : PropertyChangedBase
    {
        public Action SaveRideAction { get; set; }

        public Action DeleteRideAction { get; set; }

        public void SaveRide()
        {
            SaveRideAction?.Invoke();
        }

        public void DeleteRide()
        {
            DeleteRideAction?.Invoke();
        }
    }
}
