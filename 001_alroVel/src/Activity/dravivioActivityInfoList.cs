/*
 * Synchronizable list of activity summaries owned by one user; when a synchronizer is given, the
 * list registers itself as the object that synchronizer works on.
 */
using System.Net.Json;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Activity
{
	public class dravivioActivityInfoList : dravivioSynchronizableCollection<dravivioActivityInfo>
	{
		public dravivioActivityInfoList(dravivioUser listOwner, dravivioSynchronizer synchronizer)
			: base(listOwner)
		{
			_synchronizer = synchronizer;
			if (synchronizer != null) synchronizer.ObjectForSynchronization = this;
		}
	}
}
