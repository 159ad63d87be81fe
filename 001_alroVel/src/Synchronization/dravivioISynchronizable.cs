/*
 * Declares the contract for storable objects that synchronize on a period, report each finished
 * round through an event with a success flag, and can hold child synchronizable objects that join
 * every round.
 */
using alroVel.Synchronization;
using System;

namespace alroVel.Synchronization {
    public interface dravivioISynchronizable : dravivioIStorable {
        event dravivioSynchronizableFinishAction SynchronizationFinished;
        DateTime LastSynchronizationTimestamp { get; }
        Boolean ShouldBySynchronized { get; }
        TimeSpan SynchronizationPeriod { get; }
        bool SynchronizationRunning { get; }
        dravivioSynchronizer Synchronizer { get; }

        Boolean Synchronize();
        bool ForceSynchronize();
        void SaveWithoutSynchronization();

        bool SynchronizationDisabled { get; set; }
        dravivioISynchronizable[] SubSyncObjects { get; }
    }
}
