/*
 * Synchronizer bound to one dravivioUserSubscription; it stores the subscription in a field and
 * adds nothing else to the base synchronizer.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.User.Subscription
{
	/// <summary>
	/// User's subscription synchronizator
	/// </summary>
	public class dravivioUserSubscriptionSynchronizer : dravivioSynchronizer
	{
		private dravivioUserSubscription _subscription;

		public dravivioUserSubscriptionSynchronizer(dravivioUserSubscription subscription)
			: base(subscription)
		{
			this._subscription = subscription;
		}

	}
}
