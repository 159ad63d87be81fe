/*
 * Refreshes the connected flags in a user's connection list from the server. Synchronize starts a
 * list operation for the list's owner, and SynchronizationRunning reports true while that
 * operation is held. The finish handler copies each downloaded flag onto the matching local entry,
 * then signals success or failure to the base class.
 */
using alroVel.Synchronization;

namespace alroVel.User.Social
{
    /// <summary>
    /// Synchronizer socialnich siti
    /// </summary>    
    public class dravivioSocialSitesSynchronizer : dravivioSynchronizer
    {
        dravivioUserSocialConnectionList socialManager;

        /// <summary>
        /// Online operace
        /// </summary>
        dravivioApiOperationSocialList opList;

        public dravivioSocialSitesSynchronizer(dravivioUserSocialConnectionList socialManager) : base(socialManager)
        {
            this.socialManager = socialManager;
        }

        protected override void DeallocOperations()
        {
            if(opList != null)
            {
                opList.onFinish -= opList_onFinish;
                opList = null;
            }
        }

        public override bool SynchronizationRunning => opList != null;

        void opList_onFinish(alroVel.Api.dravivioApiOperation op)
        {            
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            foreach (var item in opList.Result)
            {
                // Entries are looked up by type, so a service that the server reports but the
                // local list lacks is added as a new entry before its flag is set.
                socialManager.GetSocialConnectyByType(item.ConnectionType).Connected = item.Connected;
            }

            opList = null;
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // The base class decides whether a run may start; if it refuses, no operation is
            // created.
            if (base.Synchronize() == false)
                return false;

            opList = new dravivioApiOperationSocialList(socialManager.ListOwner);
            opList.onFinish += opList_onFinish;
            opList.Start();

            return true;
        }
    }
}
