/*
 * Adds synchronization to the route list: routes come from a synchronizable collection that
 * subclasses must assign before loading. Each load shows the current contents, calls Synchronize,
 * and reloads the routes whenever a synchronization finishes successfully. The progress indicator
 * is shown only if the list starts out empty.
 */
using System.Linq;

using alroVel;
using alroVel.Route;
using alroVel.Synchronization;

namespace EvriNia.Routes
{
    public abstract class SynchronizedRoutesViewModel : RoutesViewModel
    {
        private bool _synchronized;

        protected dravivioSynchronizableCollection<dravivioRouteOverview> _managerList;

        protected override void DoLoad()
        {
            // Subscribed before base.DoLoad so that a finished event arriving during the first
            // read or the call to Synchronize is still handled.
            _managerList.SynchronizationFinished += RouteManager_SynchronizationFinished;

            base.DoLoad();

            if (_allRoutes == null || _allRoutes.Length == 0)
                ProgressVisible(true);

            // When Synchronize returns false, the progress is hidden right away instead of waiting
            // for the finished event.
            if (!_managerList.Synchronize())
                HideProgressOnSynchronized();
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            _managerList.SynchronizationFinished -= RouteManager_SynchronizationFinished;
            // Reset so that the next load can hide its progress again.
            _synchronized = false;
        }

        protected override void LoadRoutes()
        {
            RoutesLoaded(_managerList.ToArray());
        }

        private void RouteManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            HideProgressOnSynchronized();
            if (!success) return;
            LoadRoutes();
        }

        private void HideProgressOnSynchronized()
        {
            // The progress is hidden once per load; later syncs run without touching it.
            if (_synchronized) return;
            _synchronized = true;
            ProgressVisible(false);
        }
    }
}
