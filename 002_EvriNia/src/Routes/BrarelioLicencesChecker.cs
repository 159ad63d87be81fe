/*
 * Gates use of a route behind a product licence. Synchronize starts a licence sync and arms a
 * TaskCompletionSource, which is completed either by the manager's SynchronizationFinished event
 * or at once when the manager's Synchronize returns false. CheckLicence lets licence-free routes
 * through immediately. Otherwise it awaits that task while a main progress indicator is shown,
 * asks the manager, and, if there is no licence, opens a modal serial-key dialog and asks again.
 * Synchronize must have run before CheckLicence reaches the wait, because the wait reads the task
 * it creates.
 */
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.Rlv;
using alroVel.Synchronization;
using alroVel.Brarelio;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using EvriNia.Container;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Routes
{
    [ContainerObject]
    public class BrarelioLicencesChecker : IDisposable
    {
        protected readonly IEventAggregator messenger;
        private readonly dravivioBrarelioLicencesManager licencesManager;
        /// <summary>
        /// Recreated by each Synchronize call and always completed with true, whatever the sync
        /// outcome, so it only signals that waiting is over.
        /// </summary>
        private TaskCompletionSource<bool> synchronizeEvent;

        public BrarelioLicencesChecker(dravivioBrarelioLicencesManager licencesManager, IEventAggregator messenger)
        {
            this.licencesManager = licencesManager;
            this.messenger = messenger;
            this.licencesManager.SynchronizationFinished += LicencesManager_SynchronizationFinished;
        }

        public void Synchronize()
        {
            synchronizeEvent = new TaskCompletionSource<bool>(false);

            // When the manager's Synchronize returns false the task is completed here, so
            // CheckLicence callers do not wait on the event handler.
            if (!licencesManager.Synchronize())
            {
                synchronizeEvent.SetResult(true);
            }
        }

        public async Task<bool> CheckLicence(TtsRoute ttsRoute)
        {
            if (!ttsRoute.ProductRequiresLicence)
            {
                return true;
            }

            await this.WaitForSynchronizationFinished();

            var product = ttsRoute.Product;
            if (licencesManager.HasLicence(product))
            {
                return true;
            }

            // ShowDialog is modal, so the second HasLicence query runs only after the dialog
            // closes and reflects any licence entered through it.
            this.ShowSerialKeyDialog(ttsRoute);
            return licencesManager.HasLicence(product);
        }

        public void Dispose()
        {
            synchronizeEvent = null;
            licencesManager.SynchronizationFinished -= LicencesManager_SynchronizationFinished;
        }

        private async Task WaitForSynchronizationFinished()
        {
            var task = synchronizeEvent.Task;
            // Progress is shown only when the wait will really take time; Hide is published after
            // the await in either case.
            if (!task.IsCompleted)
            {
                messenger.PublishOnUIThread(MainProgressMessage.Show);
            }

            await task;

            messenger.PublishOnUIThread(MainProgressMessage.Hide);
        }

        /// <summary>
        /// The success flag is ignored: a failed sync still releases waiters, who then rely on
        /// HasLicence.
        /// </summary>
        private void LicencesManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            synchronizeEvent.SetResult(true);
        }

        private void ShowSerialKeyDialog(TtsRoute ttsRoute)
        {
            var licenceDialogView = new BrarelioLicenceDialogView();
            licenceDialogView.ViewModel.SetData(ttsRoute);

            var infoDialog = new InfoWindow
            {
                Title = Resources.BrarelioLicenceDialogTitle,
                MainContent = licenceDialogView,
                Background = UIHelper.GetResource<Brush>("WindowBackgroundBrush"),
                SizeToContent = SizeToContent.Height
            };
            infoDialog.ShowDialog();
        }
    }
}
