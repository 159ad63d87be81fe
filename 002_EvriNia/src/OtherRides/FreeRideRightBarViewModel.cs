/*
 * A right-bar view model whose Start action publishes a StartFreeRideMessage on the UI thread,
 * which FreeRideViewModel handles.
 */
using Caliburn.Micro;
using EvriNia.Training;

namespace EvriNia.OtherRides {

    public class FreeRideRightBarViewModel : PretrainingRightBarViewModelBase {

        public FreeRideRightBarViewModel() {
        }

        public void Start() {
            _messenger.PublishOnUIThread(new StartFreeRideMessage());
        }
    }
}
