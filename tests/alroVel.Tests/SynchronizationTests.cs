/*
 * Checks the shared synchronization base classes with a synchronizer the test finishes by hand. It
 * covers a single record's retry back-off, forced retries and how saving makes the record due
 * again. It also covers a container that passes over empty child slots and reports its own finish
 * once.
 */
using System;
using alroVel.Synchronization;
using Xunit;

namespace alroVel.Tests
{
    public class SynchronizationTests
    {
        /// <summary>
        /// Synchronize marks itself running only when the base accepts the call, and Finish clears
        /// Running before reporting, so finish handlers already see the run as over.
        /// </summary>
        public class ManualSynchronizer : dravivioSynchronizer
        {
            public bool Running;
            public override bool Synchronize()
            {
                if (!base.Synchronize()) return false;
                Running = true;
                return true;
            }
            public override bool SynchronizationRunning { get { return Running; } }
            public void Finish(bool ok)
            {
                Running = false;
                if (ok) SynchronizationSucceed(); else SynchronizationFail();
            }
        }

        public class Record : dravivioSynchronizationObject
        {
            internal ManualSynchronizer Sync = new ManualSynchronizer();
            /// <summary>
            /// Overriding the factory hook puts the hand-driven synchronizer in place of the
            /// record's normal one.
            /// </summary>
            protected override void CreateSynchronizer() { _synchronizer = Sync; }
        }

        [Fact]
        public void FailedSyncBacksOffForceRetriesSuccessAndSaveMakeDue()
        {
            var record = new Record();
            bool? finished = null;
            dravivioSynchronizableFinishAction onFinish = (o, ok) => finished = ok;
            record.SynchronizationFinished += onFinish;

            Assert.True(record.ShouldBySynchronized);
            Assert.True(record.Synchronize());
            record.Sync.Finish(false);
            Assert.False(finished);
            Assert.True(record.ShouldBySynchronized);
            // The first retry waits 3 s after a failure.
            Assert.False(record.Synchronize());

            // ForceSynchronize is accepted while plain Synchronize is still being held back.
            Assert.True(record.ForceSynchronize());
            record.Sync.Finish(true);
            Assert.True(finished);
            Assert.False(record.ShouldBySynchronized);

            record.Save();
            long stamp = record.UpdateTimestamp;
            // Two saves in quick succession must still give a strictly larger UpdateTimestamp, and
            // a save makes the record due again.
            record.Save();
            Assert.True(record.UpdateTimestamp > stamp);
            Assert.True(record.ShouldBySynchronized);
        }

        private class Manager : dravivioSynchronizationContainer
        {
            internal Record Child = new Record();
            // Like the users manager with nobody logged in: an empty slot.
            public override dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[] { null, Child };
        }

        [Fact]
        public void ContainerSyncsChildrenPastEmptySlotsAndReportsOnce()
        {
            var manager = new Manager();
            int reports = 0;
            bool last = false;
            dravivioSynchronizableFinishAction onFinish = (o, ok) => { reports++; last = ok; };
            manager.SynchronizationFinished += onFinish;

            Assert.True(manager.Synchronize());
            // The container does not count itself running while its child runs, and its finish
            // event fires only after the child finishes.
            Assert.True(manager.SynchronizationRunning == false && manager.Child.SynchronizationRunning);
            manager.Child.Sync.Finish(true);
            Assert.Equal(1, reports);
            Assert.True(last);
        }
    }
}
