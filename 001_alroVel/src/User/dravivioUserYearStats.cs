/*
 * Holds a user's yearly totals of work, distance and ascent as a synchronizable object, refreshed
 * every two hours by its own synchronizer. Setting Distance also announces the derived kilometre
 * value, so bindings to either property update.
 */
using alroVel.Synchronization;
using System;
using System.Linq.Expressions;

namespace alroVel.User
{
    public class dravivioUserYearStats : dravivioSynchronizationObject
    {
        long _work;
        float _distance;
        float _ascent;
        dravivioUser _owner;

        /// <summary>
        /// Leaves Owner null; only the other constructor sets it.
        /// </summary>
        public dravivioUserYearStats()
        {            
        }

        public dravivioUserYearStats(dravivioUser owner)
        {
            _owner = owner;
        }

        public dravivioUser Owner => _owner;

        public long Work
        {
            get { return _work; }
            set
            {
                Set(ref _work, value);
                OnPropertyChanged("WorkKj");
            }
        }

        public float Distance
        {
            get { return _distance; }
            set
            {
                Set(ref _distance, value);
                OnPropertyChanged(() => DistanceKm);
            }
        }

        /// <summary>
        /// Divides by 1000, so a Distance of 12500 gives 12.5.
        /// </summary>
        public float DistanceKm => _distance / 1000;

        public float Ascent
        {
            get { return _ascent; }
            set
            {
                Set(ref _ascent, value);
            }
        }

        public override string ToString()
        {
            return string.Format("Work={1},Distance={2},Ascent={3}", GetType().Name, Work, Distance, Ascent);
        }

        /// <summary>
        /// 7200 seconds, i.e. two hours.
        /// </summary>
        public override TimeSpan SynchronizationPeriod => TimeSpan.FromSeconds(7200);

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioUserYearStatsSynchronizer(this);
        }
    }
}
