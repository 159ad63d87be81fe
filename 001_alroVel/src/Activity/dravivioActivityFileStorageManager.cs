/*
 * Reads and writes a user's activities as XML files in the user's Activities data folder, each
 * with a pedal-data JSON file beside it. Loading walks every .xml file, attaches the owner and
 * file name, and points the pedal data at its companion path. Saving picks or creates the file
 * through the activity's Info.DetailFileName and then writes both files. Removal deletes the XML
 * file first, and deletes the pedal file only after that succeeds.
 */
using System;
using System.IO;
using alroVel.IO;
using alroVel.User;
using System.Reflection;

namespace alroVel.Activity
{
	public class dravivioActivityFileStorageManager : dravivioStorageManager<dravivioActivity>
	{
		private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		private DirectoryInfo _dir;
		dravivioUser _user;

		public dravivioActivityFileStorageManager(dravivioUser user)
		{
			_user = user;
			// The folder is resolved once per user at construction and used for all later lookups.
			_dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Activities");
		}

		public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioActivity> itemsList)
		{
			// Items is set before loading, so the base class sees the same list that is filled
			// here.
			Items = itemsList;
			var files = _dir.GetFiles("*.xml");
			// A file that throws while loading is logged and skipped, so one bad file does not
			// stop the rest. Files that deserialize to null are skipped without logging.
			foreach (FileInfo file in files) {
				try
				{
					var activity = LoadActivity(file);
					if (activity == null) {
						continue;
					}
					itemsList.Add(activity);
				}
				catch (Exception ex)
				{
					log.Error("LoadPersistantStorage Activity", ex);
				}
			}
			base.LoadPersistantStorage(itemsList);
		}

		public dravivioActivity LoadActivity(dravivioActivityInfo info)
		{
			FileInfo file = GetActivityFile(info);
			if (file == null) {
				return null;
			}
			return LoadActivity (file);
		}

		private dravivioActivity LoadActivity(FileInfo file)
		{
			dravivioActivity activity = dravivioFileLoader<dravivioActivity>.LoadFromFile(file);
			if (activity == null)
			{
				return null;
			}

			// Owner is excluded from XML, so it is unset after deserialization and this one-time
			// assignment succeeds. Setting FileName also writes Info.DetailFileName.
			activity.Owner = this._user;
			activity.FileName = file.Name;

			// The pedal path is derived without checking that the file exists: activity_3.xml maps
			// to activity_3_pedal_data.json in the same folder.
			var pedalFile = GetPedalDataFile (file);
			activity.PedalData.FilePath = pedalFile.FullName;

			return activity;
		}

		public void SaveActivity(dravivioActivity activity)
		{
			// Reuses the file named by Info.DetailFileName or generates a new activity_ file.
			// Storing the name in FileName makes later saves overwrite the same file.
			var activityFile = GetActivityFile(activity.Info, true);
			activity.FileName = activityFile.Name;

			dravivioFileLoader<dravivioActivity>.SaveToFile(activityFile, activity);
			// Pedal data is written only if the XML file exists after saving.
			if (!File.Exists (activityFile.FullName)) {
				return;
			}

			var pedalData = activity.PedalData;
			var pedalDataFile = GetPedalDataFile (activityFile);

			dravivioFileLoader<dravivioActivityPedalData.JsonObject>.SaveJsonToFile (pedalDataFile, pedalData.GetJsonObject ());

			// The JSON file is always written, but FilePath is pointed at it only when the pedal
			// data is not empty.
			if (!pedalData.IsEmpty) {
				pedalData.FilePath = pedalDataFile.FullName;
			}
		}

		private FileInfo GetActivityFile(dravivioActivityInfo activity, bool create = false) 
		{
			string fileName = activity.DetailFileName;
			// A missing name gives null for lookups and a freshly generated file when create is
			// true. An existing name is used whether or not the file exists.
			if (fileName == null)
			{
				if (!create) {
					return null;
				}
			}
			else
			{
				return _dir.CreateFileInfo(fileName);
			}

			return dravivioIOUtils.GenerateNewFile(_dir, (x) => string.Format("activity_{0}.xml", x));
		}

		private FileInfo GetPedalDataFile(FileInfo file)
		{
			if (file == null) {
				return null;
			}
			return new FileInfo(GetPedalDataPath (file.FullName));
		}
		
		private string GetPedalDataPath(string filePath)
		{
			if (filePath == null) {
				return null;
			}
			// Strips the extension and appends the suffix, so dir/activity_7.xml becomes
			// dir/activity_7_pedal_data.json.
			return Path.Combine (
				Path.GetDirectoryName (filePath),
				Path.GetFileNameWithoutExtension (filePath)) + "_pedal_data.json";
		}

		protected override void AddStoreItem (dravivioActivity t)
		{
		}

		public void RemoveActivityFile(dravivioActivity activity)
		{
			RemoveActivityFile(activity.Info);
		}

		public void RemoveActivityFile(dravivioActivityInfo activityInfo)
		{
			// Without a stored file name there is nothing to delete.
			var file = GetActivityFile(activityInfo, create: false);
			if (file == null) {
				return;
			}
			try
			{
				file.Delete();
			}
			catch (Exception ex)
			{
				// If the activity file cannot be deleted, the pedal file is kept as well.
				log.Error("RemoveActivityFile activity.", ex);
				return;
			}

			RemovePedalDataFile (file);
		}

		/// <summary>
		/// Removing an item from the managed collection deletes its files on disk.
		/// </summary>
		protected override void RemoveStoreItem(dravivioActivity activity)
		{
			this.RemoveActivityFile(activity);
		}

		protected override void SaveStoreItem (dravivioActivity info)
		{
		}

		private void RemovePedalDataFile(FileInfo activityFile)
		{
			var pedalDataFile = GetPedalDataFile (activityFile);
			try
			{
				pedalDataFile.Delete();
			}
			catch (Exception ex)
			{
				log.Error("RemoveActivityFile activity pedal data.", ex);
				return;
			}
		}
	}
}
