/*
 * Tests the synchronization base classes with a synchronizer that the test itself finishes, so
 * each outcome is forced at a known moment. ManualSynchronizer stays running until Finish is
 * called, and Record installs it through CreateSynchronizer, so record.Sync drives the record's
 * sync. The tests cover failure back-off and forced retry on a single record, a container that
 * skips a null child slot, awaiting a collection's task, and a child whose sync ends on another
 * thread while its parent is starting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Synchronization;
using Xunit;

namespace alroVel.Tests
{
    public class SynchronizationTests
    {
        public class ManualSynchronizer : dravivioSynchronizer
        {
            public bool Running;
            public override bool Synchronize()
            {
                // Running is set only when the base class accepts the start, so a refused start,
                // such as one during back-off, leaves it false.
                if (!base.Synchronize()) return false;
                Running = true;
                return true;
            }
            public override bool SynchronizationRunning { get { return Running; } }
            public void Finish(bool ok)
            {
                // Running is cleared before the success or failure callbacks run, so any handler
                // already sees the sync as stopped.
                Running = false;
                if (ok) SynchronizationSucceed(); else SynchronizationFail();
            }
        }

        public class Record : dravivioSynchronizationObject
        {
            internal ManualSynchronizer Sync = new ManualSynchronizer();
            /// <summary>
            /// The shared Sync instance replaces the record's own synchronizer.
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

            // ForceSynchronize starts a sync even while a plain Synchronize is refused by the
            // back-off.
            Assert.True(record.ForceSynchronize());
            record.Sync.Finish(true);
            Assert.True(finished);
            Assert.False(record.ShouldBySynchronized);

            // The first Save sets a baseline stamp. The second must raise UpdateTimestamp and make
            // the record due for sync again.
            record.Save();
            long stamp = record.UpdateTimestamp;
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
            // The manager is not running itself; only its child is, because the null slot was
            // skipped.
            Assert.True(manager.SynchronizationRunning == false && manager.Child.SynchronizationRunning);
            manager.Child.Sync.Finish(true);
            // The child's finish produces exactly one report from the manager.
            Assert.Equal(1, reports);
            Assert.True(last);
        }

        private class Records : dravivioSynchronizableCollection<Record>
        {
            internal Record Child = new Record();
            public override dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[] { Child };
        }

        [Fact]
        public void WaitingOnAListGivesTheOutcomeOfItsChildren()
        {
            var list = new Records();
            // The task completes only once the child has finished.
            Task<bool> waiting = list.Synchronize(false);
            // the child is still running, and the list's own sync never started
            Thread.Sleep(200);
            list.Child.Sync.Finish(true);
            Assert.True(waiting.Result);
        }

        private class StartedRecord : Record
        {
            internal Action Starting;
            protected override bool ShouldSynchronizeSelf()
            {
                Starting?.Invoke();
                return true;
            }
        }

        private class StartingManager : dravivioSynchronizationContainer
        {
            internal StartedRecord Child = new StartedRecord();
            public override dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[] { Child };
        }

        [Fact]
        public void ChildFinishingWhileItsParentStartsItEndsWithoutDeadlock()
        {
            var manager = new StartingManager();
            // The child is already running its own sync when the manager later starts it.
            Assert.True(manager.Child.Synchronize());
            Task finishing = null;
            // the child's own sync ends on another thread while the manager holds its lock to start it
            manager.Child.Starting = () =>
            {
                // Clearing Starting means the hook fires only once.
                manager.Child.Starting = null;
                finishing = Task.Run(() => manager.Child.Sync.Finish(true));
                // The sleep keeps the starting thread inside the hook while Finish runs on the
                // other thread.
                Thread.Sleep(300);
            };
            // Both waits have a 5 s limit, so a deadlock between the two threads fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => manager.Synchronize()).Wait(5000));
            Assert.True(finishing.Wait(5000));
        }
    }
}
