/*
 * Shows a trainer firmware update's state, progress and version change by reading an updater
 * handed in through SetUpdater. Each status change the updater raises refreshes all bindings, and
 * a completed, failed or aborted update unsubscribes from the updater and disposes it.
 */
using alroVel.Device.BLE.BrinedexUpdateFW;
using Caliburn.Micro;

namespace EvriNia.Settings.BrinedexFWUpdate
{
    /// <summary>
    /// Shows a running firmware update of a trainer: its state and progress. It owns the updater
    /// handed to it and disposes it when the update ends.
    /// </summary>
    public class BrinedexFWUpdateViewModel : PropertyChangedBase
    {
        private BrinedexDeviceUpdateController _updater;

        /// <summary>
        /// Before SetUpdater these getters report Checking, 0 and null.
        /// </summary>
        public BrinedexDeviceUpdateController.UpdateStatus Status => _updater == null ? BrinedexDeviceUpdateController.UpdateStatus.Checking : _updater.Status;

        public int Progress => _updater == null ? 0 : _updater.Progress;

        public string Versions => _updater == null ? null : _updater.CurrentVersion + " -> " + _updater.NewVersion?.Version;

        public void SetUpdater(BrinedexDeviceUpdateController updater)
        {
            _updater = updater;
            _updater.onStatusChanged += Updater_onStatusChanged;
            Refresh();
        }

        private void Updater_onStatusChanged(BrinedexDeviceUpdateController value)
        {
            // Refresh is marshalled to the UI thread, since the handler runs on whichever thread
            // raised the event.
            Execute.OnUIThread(Refresh);
            if (value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateCompleted ||
                value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateError ||
                value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateAborted)
            {
                // Unsubscribing first stops the updater from calling back here once it is
                // disposed.
                value.onStatusChanged -= Updater_onStatusChanged;
                value.Dispose();
            }
        }
    }
}
