using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.User.Friend
{
	/// <summary>
	/// User's friends list synchronizator
	/// </summary>
	public class dravivioUserFriendsSynchronizer : dravivioSynchronizer
    {
        /// <summary>
        /// The list this synchronizer brings in line with the server.
        /// </summary>
        private dravivioUserFriendsList friendsList;
		private dravivioApiOperationGetFriendsList opGetList = null;

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="dravivioUserFriendsSynchronizer" /> class.
		/// </summary>
        /// <param name="list">List of user's friends</param>
        public dravivioUserFriendsSynchronizer(dravivioUserFriendsList list)
            : base(list)
		{
            this.friendsList = list;
		}

		/// <summary>
		/// Deallocs the operations and sets them to null.<see cref="dravivioSynchronizer.DeallocOperations" />
		/// </summary>
		protected override void DeallocOperations()
		{
			if (opGetList != null)
			{
				// Unsubscribing first keeps a dropped operation from calling back into this
				// synchronizer.
				opGetList.onFinish -= opGetList_onFinish;
				opGetList = null;
			}
		}

		/// <summary>
		/// Gets if synchronization is running.<see cref="dravivioSynchronizer.SynchronizationRunning" /> is running
		/// </summary>
		/// <value>
		/// true if synchronization is running.
		/// </value>
		public override bool SynchronizationRunning
		{
			get
			{
				// The operation field is cleared on success, so a non-null value means a request
				// is in flight.
				return (opGetList != null);
			}
		}

		/// <summary>
		/// Called when opGetList getting data from server
		/// </summary>
		/// <param name="op">dravivioAPIOperationGetList</param>
		private void opGetList_onFinish(dravivioApiOperation op)
		{
			if (op.Success == false)
			{
				// On failure opGetList is kept and the local list is left unchanged.
				SynchronizationFail();
				return;
			}
			// Starts as a copy of every local friend; matched ones are taken out, so what remains
			// is gone on the server.
			List<dravivioUserFriendInfo> removedFriends = new List<dravivioUserFriendInfo>(friendsList);

            foreach(dravivioUserFriendInfo friendNet in opGetList.Result)
                {
                    // Friends are matched by Id; local objects are updated in place so bound views
                    // keep their instances.
                    dravivioUserFriendInfo friendLocal = removedFriends.Where(o=>o.Id == friendNet.Id).FirstOrDefault();
                    // Add new friends
                    if (friendLocal == null)
                    {
                        friendsList.Add(friendNet);
                    }
                    else
                    {
                        //server has friend and in the list - do update
                        Synchronization.dravivioUpdateHelper.UpdateFromObject(friendLocal, friendNet);
                        // remove used friends user for later delete usedFriends from friendsList
                        removedFriends.Remove(friendLocal);
                    }
                }
			//Remove users that not exist on server, but are in my friendlist
			while (removedFriends.Count > 0)
			{
                // Removal goes through the list so its change notifications fire.
                friendsList.Remove(removedFriends[0]);
				removedFriends.RemoveAt(0);
			}
			// Cleared before reporting success so SynchronizationRunning is already false for
			// observers.
			opGetList = null;
			SynchronizationSucceed();
		}

		/// <summary>
		/// Start synchronization.<see cref="dravivioSynchronizer.Synchronize" />
		/// </summary>
		/// <returns>
		/// false if it is not possible.
		/// </returns>
		public override bool Synchronize()
		{
			// The base decides whether a sync may start now.
			if (base.Synchronize() == false) return false;

            opGetList = new dravivioApiOperationGetFriendsList(friendsList.ListOwner);
			opGetList.onFinish += new dravivioApiOperation.OAuthOperationAction(opGetList_onFinish);
			opGetList.Start();
			return true;
		}
	}
}
