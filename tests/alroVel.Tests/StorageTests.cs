/*
 * Exercises the file persistence layer in a fresh temporary directory for each test. It covers a
 * storage manager that mirrors collection changes into one XML file per item, round trips through
 * the generic file loader, and the checks that make the loader refuse edited files. It also covers
 * encrypted trainer parameters, the trial file and concurrent saves to one file. Each test builds
 * its own objects on `dir`. The trial test also points the shared backend data directory at `dir`
 * and restores it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using alroVel.Device.Trainer;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.Trial;
using alroVel.User.Bike;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Sharing the "cloud" collection keeps these tests from running in parallel with the others in
    /// it, which matters because one test here swaps the static data directory.
    /// </summary>
    [Collection("cloud")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own directory; the
        /// "N" format gives a GUID without hyphens for the folder name.
        /// </summary>
        private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alroVelStorage" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            // The recursive delete removes every file the test wrote, including those in
            // subfolders.
            dir.Delete(true);
        }

        public class Note : dravivioSynchronizationIdObject
        {
            public string Text { get; set; }
        }

        /// <summary>
        /// Each note lives in its own file named after its Id, so adding and saving the same note
        /// overwrite one file and removing it deletes that file.
        /// </summary>
        public class NoteStorage : dravivioStorageManager<Note>
        {
            private readonly DirectoryInfo dir;
            public NoteStorage(DirectoryInfo dir) { this.dir = dir; }
            private FileInfo File(Note n) { return dir.CreateFileInfo("note_" + n.Id + ".xml"); }

            /// <summary>
            /// Notes already on disk go into the collection before the base call; the tests then
            /// rely on later changes to the collection reaching the overrides below.
            /// </summary>
            public override void LoadPersistantStorage(dravivioCollectionNotificator<Note> items)
            {
                foreach (var n in dravivioFileLoader<Note>.LoadFromDirectory(dir.FullName))
                    items.Add(n);
                base.LoadPersistantStorage(items);
            }
            protected override void AddStoreItem(Note n) { dravivioFileLoader<Note>.SaveToFile(File(n), n); }
            protected override void SaveStoreItem(Note n) { dravivioFileLoader<Note>.SaveToFile(File(n), n); }
            protected override void RemoveStoreItem(Note n) { File(n).Delete(); }
        }


        /// <summary>
        /// Saving a type that implements this check lets the loader detect edits; the test never
        /// sets CheckHash, so whatever the file holds for it comes from the save path.
        /// </summary>
        public class ISaveCheckRecord : dravivioISaveCheck
        {
            public int UserId { get; set; }
            public int RemainingDays { get; set; }
            public string CheckHash { get; set; }
        }

        [Fact]
        public void StorageManagerWritesAddsSavesRemovesButNotClears()
        {
            var notes = new dravivioCollectionNotificator<Note>();
            var storage = new NoteStorage(dir);
            storage.LoadPersistantStorage(notes);

            var a = new Note { Id = 1, Text = "a" };
            var b = new Note { Id = 2, Text = "b" };
            notes.Add(a);
            notes.Add(b);
            a.Text = "a2";
            a.Save();
            notes.Remove(b);
            // Clear removes nothing from disk: the reload below finds note 1 with its edited text,
            // while note 2 is gone because Remove deleted its file.
            notes.Clear();

            var reloaded = new dravivioCollectionNotificator<Note>();
            new NoteStorage(dir).LoadPersistantStorage(reloaded);
            Assert.Equal(new[] { "a2" }, reloaded.Select(n => n.Text).ToArray());
            Assert.Equal(1, reloaded[0].Id);
        }

        [Fact]
        public void GearListRoundTripsThroughFile()
        {
            var gears = new dravivioGearList();
            gears.Add(new dravivioGear(50, 11));
            gears.Add(new dravivioGear(34, 28));
            var file = dir.CreateFileInfo("gears.xml");
            dravivioFileLoader<dravivioGearList>.SaveToFile(file, gears);

            var loaded = dravivioFileLoader<dravivioGearList>.LoadFromFile(file);
            // The gears were added as 50/11 then 34/28 and come back as 34 then 50, so the loaded
            // list is ordered by front count rather than by insertion.
            Assert.Equal(new[] { 34, 50 }, loaded.Select(g => g.FrontCount).ToArray());
            Assert.Equal(28, loaded[0].RearCount);
            // Readers of the file stream (the editor routes) take the declared encoding.
            Assert.Equal(2, dravivioIOUtils.LoadXmlFromFileNoException<dravivioGearList>(file.FullName).Count);
            // A missing file yields null rather than an exception.
            Assert.Null(dravivioFileLoader<dravivioGearList>.LoadFromFile(dir.CreateFileInfo("missing.xml")));
        }

        [Fact]
        public void EditedCheckedFileIsRefused()
        {
            var file = dir.CreateFileInfo("Subscription.xml");
            dravivioFileLoader<ISaveCheckRecord>.SaveToFile(file, new ISaveCheckRecord { UserId = 7, RemainingDays = 3 });
            Assert.Equal(3, dravivioFileLoader<ISaveCheckRecord>.LoadFromFile(file).RemainingDays);

            // Changing the stored value from 3 to 300 without updating the check makes the loader
            // return null.
            File.WriteAllText(file.FullName, File.ReadAllText(file.FullName).Replace(">3<", ">300<"));
            Assert.Null(dravivioFileLoader<ISaveCheckRecord>.LoadFromFile(file));

            var other = dir.CreateFileInfo("Copied.xml");
            // Restoring the value in a file under another name loads again, so the check covers
            // the content and not the file's path.
            File.WriteAllText(other.FullName, File.ReadAllText(file.FullName).Replace(">300<", ">3<"));
            Assert.Equal(7, dravivioFileLoader<ISaveCheckRecord>.LoadFromFile(other).UserId);
        }

        [Fact]
        public void TrainerParametersAreStoredEncryptedAndReadBack()
        {
            var trainer = new dravivioTrainerType { Id = 22, Name = "T", PowerCurve = new[] { 1.5, 2.25 },
                Parameters = new Dictionary<string, string> { { "wheel", "2096" } } };
            var file = dir.CreateFileInfo("trainer.xml");
            dravivioFileLoader<dravivioTrainerType>.SaveToFile(file, trainer);
            string text = File.ReadAllText(file.FullName);
            // The parameter key must not appear anywhere in the saved text, so the dictionary is
            // stored in an encoded form.
            Assert.DoesNotContain("wheel", text);

            var loaded = dravivioFileLoader<dravivioTrainerType>.LoadFromFile(file);
            Assert.Equal(new[] { 1.5, 2.25 }, loaded.PowerCurve);
            Assert.Equal("2096", loaded.GetParameter("wheel"));

            // "<Params>" is 8 characters long, so start is the first character of the stored
            // parameters; the next line swaps exactly four of them for "AAAA", keeping the length,
            // and the loader must then reject the file.
            int start = text.IndexOf("<Params>") + 8;
            File.WriteAllText(file.FullName, text.Substring(0, start) + "AAAA" + text.Substring(start + 4));
            Assert.Null(dravivioFileLoader<dravivioTrainerType>.LoadFromFile(file));
        }

        [Fact]
        public void TrialFileEditedOrFromAnotherMachineIsNotLoaded()
        {
            DirectoryInfo before = dravivioApplicationBackendConfig.DataDir;
            // DataDir is static configuration shared by the whole backend, so it is restored in
            // finally even when an assertion fails.
            dravivioApplicationBackendConfig.DataDir = dir;
            try
            {
                var storage = new dravivioTrialInfoFileStorageManager();
                storage.Trial.UpdateNow(10);
                storage.Trial.SaveWithoutSynchronization();
                var file = dir.CreateFileInfo("Trial.xml");
                string text = File.ReadAllText(file.FullName);

                var again = new dravivioTrialInfoFileStorageManager();
                again.LoadFromStorage();
                // RemainingDays is compared to 3 decimal places because the value read back need
                // not be exactly 10.
                Assert.Equal(10, again.Trial.RemainingDays, 3);

                // Raising the stored days without the matching check leaves the reloaded trial
                // with 0 days.
                File.WriteAllText(file.FullName, text.Replace("<RemainingDays>10<", "<RemainingDays>100<"));
                var edited = new dravivioTrialInfoFileStorageManager();
                edited.LoadFromStorage();
                Assert.Equal(0, edited.Trial.RemainingDays);

                // A record built with a different constructor argument and written through the
                // plain loader is also rejected and reads as 0 days.
                dravivioFileLoader<dravivioTrialInfo>.SaveToFile(file, new dravivioTrialInfo("another machine") { RemainingDays = 30 });
                var copied = new dravivioTrialInfoFileStorageManager();
                copied.LoadFromStorage();
                Assert.Equal(0, copied.Trial.RemainingDays);
            }
            finally
            {
                dravivioApplicationBackendConfig.DataDir = before;
            }
        }

        [Fact]
        public void SavesOfOneFileFromSeveralThreadsDoNotClash()
        {
            var file = dir.CreateFileInfo("user_1.xml");
            // Forty parallel saves to one file must leave it loadable; whichever note wins, its Id
            // is 1.
            Parallel.For(0, 40, i => dravivioFileLoader<Note>.SaveToFile(file, new Note { Id = 1, Text = "t" + i }));
            Assert.Equal(1, dravivioFileLoader<Note>.LoadFromFile(file).Id);
        }
    }
}
