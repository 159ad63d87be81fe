/*
 * Holds the synchronizable collection of trainer types. It asks for a refresh every seven days and
 * creates a dravivioTrainerTypeListSynchronizer as its synchronizer.
 */
using alroVel.Synchronization;
using System;
using System.Collections.Generic;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerTypeList : dravivioSynchronizableCollection<dravivioTrainerType>
    {
        private readonly static TimeSpan SYNC_PERIOD = TimeSpan.FromDays(7);

        public dravivioTrainerTypeList()
        {
        }

        public override TimeSpan SynchronizationPeriod => SYNC_PERIOD;

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioTrainerTypeListSynchronizer(this);
        }

        /// <summary>
        /// Items are matched by Id, and matching ones are updated in place through
        /// dravivioTrainerType.Update.
        /// </summary>
        public void Update(IEnumerable<dravivioTrainerType> other)
        {
            // Matched items are changed in place rather than replaced, so objects other code
            // already holds see the new values.
            this.Update(
                other,
                t => t.Id,
                (t, d) => t.Update(d)
            );
        }
    }
}
