using System;
using System.Collections.Generic;
using alroVel.Synchronization;

namespace alroVel.User.Friend
{
    /// <summary>
    /// List of the user's friends
    /// </summary>
    public class dravivioUserFriendsList : dravivioSynchronizableCollection<dravivioUserFriendInfo>
    {
        /// <summary>
        /// Interval for synchronization
        /// </summary>
        public const double SYNC_PERIOD_FRIENDS_LIST = 60 * 120;

        /// <summary>
        /// Initializes a new instance of the <see cref="dravivioUserFriendsList"/> class.
        /// </summary>
        /// <param name="owner">The owner object</param>
        public dravivioUserFriendsList(dravivioUser owner)
            : base(owner)
        { }

        /// <summary>
        /// The method creats the synchronization object
        /// </summary>
        protected override void CreateSynchronizer()
        {
            // Only one synchronizer is ever created per list.
            if (_synchronizer != null) return;
            _synchronizer = new dravivioUserFriendsSynchronizer(this);
        }

        /// <summary>
        /// Gets the synchronization period.<see cref="dravivioSynchronizableCollection&lt;T&gt;.SynchronizationPeriod" />
        /// </summary>
        /// <value>
        /// The synchronization period in seconds.
        /// </value>
        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                // 60 * 120 seconds gives two hours, the same as the bike list.
                return TimeSpan.FromSeconds(SYNC_PERIOD_FRIENDS_LIST);
            }
        }
    }
}
