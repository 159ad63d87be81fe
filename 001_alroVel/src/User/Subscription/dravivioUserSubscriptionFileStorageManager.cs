/*
 * Persists a dravivioUserSubscription as Subscription.xml in its owner's user data subdirectory,
 * so Owner must be set before construction. The constructor hooks the subscription's onSave, so
 * each save writes the file. LoadFromStorage copies a stored subscription into the live one only
 * when the UserId values match. If nothing is loaded, it does nothing; a different user is logged
 * as a copy-protection case.
 */
using System.Linq;
using System.IO;
using alroVel.IO;

namespace alroVel.User.Subscription
{
	internal class dravivioUserSubscriptionFileStorageManager : dravivioSimpleStorageManager<dravivioUserSubscription>
	{
		FileInfo _saveFile;
		dravivioUserSubscription _subscription;

		public dravivioUserSubscriptionFileStorageManager(dravivioUserSubscription subscription)
		{
			this._subscription = subscription;
			DirectoryInfo sessionDir = dravivioApplicationBackend.CreateUserDataSubdir(subscription.Owner.Id, null);
			_saveFile = sessionDir.CreateFileInfo("Subscription.xml");
			_subscription.onSave += Subscription_onSave;
		}

		private void Subscription_onSave(dravivioIStorable storageObject)
		{
			SaveToStorage();
		}

		/// <summary>
		/// Load subscription from file.
		/// </summary>
		public void LoadFromStorage()
		{
			dravivioUserSubscription subscriptionFromFile = dravivioFileLoader<dravivioUserSubscription>.LoadFromFile(_saveFile);
			if (subscriptionFromFile == null) return;

			if (subscriptionFromFile.UserId != _subscription.UserId)
			{
				dravivioFileLoader.LogCopyProtection(_saveFile, true);
				return;
			}

			Synchronization.dravivioUpdateHelper.UpdateFromObject(_subscription, subscriptionFromFile);
		}

		/// <summary>
		/// Saves subscription to file.
		/// </summary>
		public void SaveToStorage()
		{
			dravivioFileLoader<dravivioUserSubscription>.SaveToFile(_saveFile, _subscription);
		}
	}
}
