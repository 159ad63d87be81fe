/*
 * Exercises the event plumbing shared by the synchronizer, gear list and trainer list. The first
 * test shows that subscribers are held only weakly, and that a null weak event can still take
 * handlers. The second checks that gears stay sorted by ratio as they change, and that add, change
 * and selection events fire. The third checks that updating the trainer list keeps known objects
 * in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using alroVel.Device.Trainer;
using alroVel.Synchronization;
using alroVel.User.Bike;
using Xunit;

namespace alroVel.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// Exposes the protected success trigger so the test can raise SynchronizationSuccess
        /// directly.
        /// </summary>
        private class TestSynchronizer : dravivioSynchronizer
        {
            public void Succeed() { SynchronizationSucceed(); }
        }

        private class Listener
        {
            /// <summary>
            /// Static so both listeners count into one total, which is why the test resets it
            /// before raising the event.
            /// </summary>
            public static int Calls;
            public void OnSuccess(object sender, EventArgs e) { Interlocked.Increment(ref Calls); }
        }

        [Fact]
        public void WeakEventDropsCollectedSubscriberAndAcceptsNullLeftSide()
        {
            var sync = new TestSynchronizer();
            var kept = new Listener();
            sync.SynchronizationSuccess += kept.OnSuccess;
            // The second listener is made and subscribed on another thread, so nothing holds it.
            var t = new Thread(() => sync.SynchronizationSuccess += new Listener().OnSuccess);
            t.Start();
            t.Join();
            // Collecting twice, with finalizers drained in between, gives the unreferenced
            // listener every chance to be reclaimed before the event fires.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Listener.Calls = 0;
            sync.Succeed();
            // Only the listener kept alive by the local variable and the KeepAlive call below is
            // counted, so the collected one must have been skipped.
            Assert.Equal(1, Listener.Calls);
            GC.KeepAlive(kept);

            // Removing from and adding to a null weak event must both work, leaving one handler,
            // so the count rises from 1 to 2.
            dravivioWeakEvent<EventHandler> ev = null;
            ev -= kept.OnSuccess;
            ev += kept.OnSuccess;
            ev.Call(new object[] { this, EventArgs.Empty });
            Assert.Equal(2, Listener.Calls);
        }

        [Fact]
        public void GearListReportsChangesKeepsRatioOrderAndSelection()
        {
            var gears = new dravivioGearList();
            var added = new List<object>();
            var changed = new List<object>();
            var selected = new List<dravivioGear>();
            EventHandler onAdd = (s, e) => added.Add(s);
            PropertyChangedEventHandler onChange = (s, e) => changed.Add(s);
            GenericValueAction<dravivioGear> onSelect = g => selected.Add(g);
            gears.ItemAdded += onAdd;
            gears.ItemChanged += onChange;
            gears.SelectedGearChanged += onSelect;

            // Ratios are 50/11 ≈ 4.55 and 34/28 ≈ 1.21.
            var g1 = new dravivioGear(50, 11);
            var g2 = new dravivioGear(34, 28);
            gears.Add(g1);
            gears.Add(g2);
            // The list orders gears by ascending ratio rather than by insertion, while ItemAdded
            // still fires in insertion order.
            Assert.Equal(new[] { g2, g1 }, gears.ToArray());
            Assert.Equal(new object[] { g1, g2 }, added);

            g1.RearCount = 45;
            // A rear count of 45 drops g1's ratio to 50/45 ≈ 1.11, below g2's, so the list
            // re-sorts when a gear's property changes.
            Assert.Equal(new[] { g1, g2 }, gears.ToArray());
            Assert.Contains(g1, changed);

            // GearUp reports success and raises SelectedGearChanged exactly once, with g2.
            Assert.True(gears.GearUp());
            Assert.Equal(new[] { g2 }, selected);
        }

        [Fact]
        public void TrainerListUpdateKeepsKnownTrainersAddsNewAndDropsGone()
        {
            var list = new dravivioTrainerTypeList();
            var kept = new dravivioTrainerType { Id = 1, Name = "old" };
            var gone = new dravivioTrainerType { Id = 2, Name = "gone" };
            list.AddRange(new[] { kept, gone });
            var removed = new List<object>();
            EventHandler onRemove = (s, e) => removed.Add(s);
            list.ItemRemoved += onRemove;

            // Ids 3 and 1 are kept, id 2 vanishes, and the result follows the order of the
            // incoming sequence.
            list.Update(new[] { new dravivioTrainerType { Id = 3, Name = "new" }, new dravivioTrainerType { Id = 1, Name = "renamed" } });
            Assert.Equal(new[] { 3, 1 }, list.Select(t => t.Id).ToArray());
            // The existing object for id 1 is reused and its name copied over, rather than
            // replaced by the incoming instance.
            Assert.Same(kept, list[1]);
            Assert.Equal("renamed", kept.Name);
            Assert.Equal(new object[] { gone }, removed);
        }
    }
}
