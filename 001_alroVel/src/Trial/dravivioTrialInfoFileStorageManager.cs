/*
 * Persists this machine's single trial record to Trial.xml in the backend data directory. The
 * record is created for the current hardware fingerprint and writes itself out through its onSave
 * event; LoadFromStorage merges a saved copy only when it was stored for the same device id.
 */
using System.IO;
using alroVel.Device;
using alroVel.IO;
using alroVel.Synchronization;

namespace alroVel.Trial {
	public class dravivioTrialInfoFileStorageManager : dravivioSimpleStorageManager<dravivioTrialInfo> {
		private dravivioTrialInfo _trial;
		private FileInfo _saveFile;

		public dravivioTrialInfoFileStorageManager() {
			_trial = new dravivioTrialInfo((dravivioHwFingerPrint.FingerPrint()));
			DirectoryInfo baseDir = dravivioApplicationBackendConfig.DataDir;
			_saveFile = baseDir.CreateFileInfo("Trial.xml");

			_trial.onSave += Trial_onSave;
		}

		public dravivioTrialInfo Trial
		{
			get { return _trial; }
		}

		private void Trial_onSave(dravivioIStorable storageObject)
		{
			SaveToStorage();
		}

		public void LoadFromStorage() {
			dravivioTrialInfo loaded = dravivioFileLoader<dravivioTrialInfo>.LoadFromFile(_saveFile);
			if (loaded == null)
				return;

			// A file saved for another device is logged and ignored, keeping the fresh record.
			if (loaded.DeviceId != _trial.DeviceId) {
				dravivioFileLoader.LogCopyProtection(_saveFile, false);
				return;
			}

                _trial.Update(loaded);
		}

		public void SaveToStorage() {
			dravivioFileLoader<dravivioTrialInfo>.SaveToFile(_saveFile, _trial);
		}
	}
}
