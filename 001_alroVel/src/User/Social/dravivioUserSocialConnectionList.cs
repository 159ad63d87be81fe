/*
 * Keeps a user's service connections, with at most one entry per connection type, and ties them to
 * periodic synchronization. Add and Insert both drop an item whose type is already present, and
 * GetSocialConnectyByType creates a disconnected entry on demand. The synchronizer created here
 * refreshes the flags every two hours.
 */
using alroVel.Synchronization;
using System;
using System.Linq;

namespace alroVel.User.Social
{
    public class dravivioUserSocialConnectionList : dravivioSynchronizableCollection<dravivioUserSocialConnection>
    {
        /// <summary>
        /// Measured in seconds: 7200 s is two hours, the value SynchronizationPeriod returns.
        /// </summary>
        public const double SYNC_PERIOD_SOCIAL_CONNECTIONS = 7200; //upper 2 hours

        public override void Add(dravivioUserSocialConnection item)
        {
            // A duplicate type is dropped silently, so the entry already in the list is kept and
            // the new item's Connected value is lost.
            int onList = this.Count(soc => soc.ConnectionType == item.ConnectionType);
            if(onList > 0)
            {
                //atto druh uz je v seznamu
                return;
            }

            base.Add(item);
        }

        public override void Insert(int index, dravivioUserSocialConnection item)
        {
            // Same rule as Add; the index is not used when the type is already present.
            int onList = this.Count(soc => soc.ConnectionType == item.ConnectionType);
            if (onList > 0)
            {
                //atto druh uz je v seznamu
                return;
            }

            base.Insert(index, item);
        }

        /// <summary>
        /// vrati nalezene spojeni, nebo new default 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public dravivioUserSocialConnection GetSocialConnectyByType(dravivioUserSocialConnectionType type)
        {
            // Never returns null. A missing type gets a new disconnected entry, which is added to
            // the list so later lookups return that same object.
            var connections = this.Where(soc => soc.ConnectionType == type);

            if (connections.Count() == 0)
            {
                var social = new dravivioUserSocialConnection
                {
                    ConnectionType = type,
                    Connected = false
                };
                //ensure list is up2Date
                Add(social);
                return social;
            }

            return connections.First();
        }

        public dravivioUserSocialConnectionList(dravivioUser owner) : base(owner)
        {

        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioSocialSitesSynchronizer(this);
        }

        /// <summary>
        /// Synchronization period
        /// </summary>
        public override TimeSpan SynchronizationPeriod => TimeSpan.FromSeconds(SYNC_PERIOD_SOCIAL_CONNECTIONS);
    }
}
