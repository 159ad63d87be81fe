/*
 * Loads into and saves from a dravivioBrarelioLicences instance it does not create. The
 * constructor resolves the user's file and subscribes to the instance's onSave, so every save
 * event writes the whole object to the file. LoadFromStorage reads the file back and copies its
 * products into the live instance.
 */
using System.IO;
using alroVel.IO;

namespace alroVel.Brarelio
{
    /// <summary>
    /// Keeps one user's licences in "Brarelio.xml" inside that user's data folder and saves on each
    /// save event.
    /// </summary>
    public class dravivioBrarelioLicencesFileStorageManager : dravivioSimpleStorageManager<dravivioBrarelioLicences>
    {
        private FileInfo saveFile;
        private dravivioBrarelioLicences licences;

        public dravivioBrarelioLicencesFileStorageManager(dravivioBrarelioLicences licences)
        {
            this.licences = licences;
            DirectoryInfo dataDir = dravivioApplicationBackend.CreateUserDataSubdir(licences.Owner.Id);
            saveFile = dataDir.CreateFileInfo("Brarelio.xml");
            this.licences.onSave += LicencesList_onSave;
        }

        private void LicencesList_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }

        public void LoadFromStorage()
        {
            dravivioBrarelioLicences loaded = dravivioFileLoader<dravivioBrarelioLicences>.LoadFromFile(saveFile);
            // When the loader returns null, the current products stay untouched.
            if (loaded == null)
                return;

            // A file whose stored UserId differs from this owner's is logged and not applied, so
            // the in-memory list stays as it was.
            if (loaded.UserId != licences.UserId)
            {
                dravivioFileLoader.LogCopyProtection(saveFile, true);
                return;
            }

            licences.Update(loaded);
        }

        public void SaveToStorage()
        {
            dravivioFileLoader<dravivioBrarelioLicences>.SaveToFile(saveFile, licences);
        }
    }
}
