/*
 * Builds the trainer-type catalogue a user picks from and decides where it is persisted.
 * dravivioTrainerManager owns the synchronizable list and lets a subclass choose the storage
 * container in SetupContainers. It then loads the list from that container and adds factory-made
 * mock types in a separate list. The no-storage manager uses a plain dravivioStorageManager. The
 * file-based manager uses dravivioTrainerTypeListFileStorageManager, which reads Trainers.xml from
 * the data directory, falls back to a bundled XML resource, and rewrites the file on each onSave
 * of the list.
 */
using alroVel.Device.Mock;
using alroVel.IO;
using alroVel.Properties;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerNoStorageManager : dravivioTrainerManager
    {
        public dravivioTrainerNoStorageManager()
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioStorageManager<dravivioTrainerType>();
        }
    }

    public class dravivioTrainerFileBasedManager : dravivioTrainerManager
    {
        public dravivioTrainerFileBasedManager()
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioTrainerTypeListFileStorageManager(_trainerTypeList);
        }
    }

    public abstract class dravivioTrainerManager : dravivioSynchronizationContainer
    {
        protected dravivioTrainerTypeList _trainerTypeList;
        protected dravivioStorageManager<dravivioTrainerType> _container;

        private List<dravivioTrainerType> _mockTrainerTypeList;

        private dravivioISynchronizable[] subSyncObjects;

        public dravivioTrainerManager()
        {
            // The list must exist before SetupContainers runs, because the file-based override
            // passes it to its storage manager. SetupContainers is a virtual call from this
            // constructor, so an override runs before its own class's constructor body. The
            // override must assign _container, or the LoadPersistantStorage call throws a
            // NullReferenceException.
            _trainerTypeList = new dravivioTrainerTypeList();
            subSyncObjects = new dravivioISynchronizable[] { _trainerTypeList };
            SetupContainers();
            _container.LoadPersistantStorage(_trainerTypeList);
            // Mock types stay outside _trainerTypeList and SubSyncObjects, so synchronization and
            // the list's file save do not include them.
            _mockTrainerTypeList = new List<dravivioTrainerType>(dravivioMockTrainerTypeFactory.CreateTrainerTypes());
        }

        public override dravivioISynchronizable[] SubSyncObjects => subSyncObjects;

        /// <summary>
        /// Only types whose TrainerClass reports IsAvailable are offered. AllAvailableTrainerTypes
        /// then appends every mock type without that filter.
        /// </summary>
        internal IEnumerable<dravivioTrainerType> AvailableTrainerTypes => _trainerTypeList.Where(t => t.TrainerClass.IsAvailable);

        internal IEnumerable<dravivioTrainerType> AllAvailableTrainerTypes => AvailableTrainerTypes.Concat(_mockTrainerTypeList);

        public dravivioTrainerBrand[] GetBrands()
        {
            List<dravivioTrainerBrand> brands = new List<dravivioTrainerBrand>();
            // GroupBy keeps keys in order of first appearance, so each distinct brand appears once
            // in catalogue order. A brand counts as featured if any of its types is featured. For
            // types (A, false), (B, false) and (A, true), the result is A featured, then B not
            // featured.
            foreach(var brand in AllAvailableTrainerTypes.GroupBy(t => t.Brand).Select(g=>g.First().Brand).ToArray())
            {
                brands.Add(new dravivioTrainerBrand(brand, AllAvailableTrainerTypes.Any(b => b.Brand == brand && b.Featured)));
            }
            return brands.ToArray();
        }

        public dravivioTrainerType[] GetTrainerTypesByBrand(string brand)
        {
            return AllAvailableTrainerTypes.Where(t => t.Brand == brand).ToArray();
        }

        public override void Save()
        {
            _trainerTypeList.SaveWithoutSynchronization();
            base.Save();
        }

		/// <summary>
		/// Empty by default. Both concrete managers override it to assign _container, which the
		/// constructor uses right after.
		/// </summary>
		protected virtual void SetupContainers()
		{
		}
	}

    public class dravivioTrainerTypeListFileStorageManager : dravivioStorageManager<dravivioTrainerType>
    {
        private FileInfo _saveFile;
        private dravivioTrainerTypeList _trainerList;
        public dravivioTrainerTypeListFileStorageManager(dravivioTrainerTypeList trainerList)
        {
            _trainerList = trainerList;
            _saveFile = dravivioApplicationBackendConfig.DataDir.CreateFileInfo("Trainers.xml");
            // From here on, each onSave of the list rewrites Trainers.xml with the whole current
            // list.
            _trainerList.onSave += TrainerList_onSave;
        }

        private void TrainerList_onSave(dravivioIStorable storageObject)
        {
            var tl = new TrainerTypes();
            tl.Items = _trainerList.ToArray();
            dravivioFileLoader<TrainerTypes>.SaveToFile(_saveFile.FullName, tl);
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioTrainerType> itemsList)
        {
            // This manager is bound to the list it was built with and rejects any other.
            if (itemsList != _trainerList)
                throw new ArgumentException("itemsList not _trainerList");

            TrainerTypes tt = dravivioFileLoader<TrainerTypes>.LoadFromFile(_saveFile.FullName);
            // A null result or an empty item array from the file falls back to the bundled
            // Resources.Trainers XML, so an absent or emptied file still gives a catalogue. The
            // loaded items are appended to whatever the list already holds.
            if(tt==null || tt.Items==null || tt.Items.Length==0)
                tt = dravivioIOUtils.LoadXmlFromString<TrainerTypes>(Resources.Trainers);
            if(tt!=null && tt.Items!=null)
                _trainerList.AddRange(tt.Items);

            Items = _trainerList;
        }

        /// <summary>
        /// Wrapper for the XML file: each array item is written as a TrainerType element directly
        /// under the TrainerTypes root.
        /// </summary>
        public class TrainerTypes
        {
            [XmlElement("TrainerType")]
            public dravivioTrainerType[] Items { get; set; }
        }
    }
}
