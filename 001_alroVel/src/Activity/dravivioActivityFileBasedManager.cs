/*
 * Activity manager variant that keeps both activities and their info records in per-user files.
 */
namespace alroVel.Activity
{
	public class dravivioActivityFileBasedManager : dravivioActivityManager
	{
		public dravivioActivityFileBasedManager (User.dravivioUser user) : base (user)
		{
		}

		protected override void SetupContainers()
		{
			_storage = new dravivioActivityFileStorageManager (this.User);
			this.storageInfo = new dravivioActivityInfoFileStorageManager(this.User, ActivityInfos);
		}
	}
}
