/*
 * Holds a synchronizable bike record: name, avatar URL, weight, perimeter, a gear list and
 * selection flags. Setters raise property-change notifications by name. Any add, change or removal
 * in the gear list is re-raised as a "Gears" change, so listeners watching the bike also see gear
 * edits. Weight and perimeter reads fall back to defaults when the stored value is out of range.
 * Merging from another copy replaces the gears before the base update runs.
 */
using alroVel.Device;
using alroVel.Synchronization;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
using alroVel;

namespace alroVel.User.Bike
{
    public class dravivioBike : dravivioSynchronizationIdObject
    {
        /// <summary>
        /// Weight returns this whenever the stored weight lies outside 1 to 50, which includes the
        /// unset value 0.
        /// </summary>
        public const float DEFAULT_WEIGHT = 11f;
        public const float DEFAULT_PERIMETER = 2.1f;

        dravivioDeviceMainManagerConfiguration _deviceConfiguration;
        string _name;
        string _avatarURL;
        float _weight;
        float _perimeter;
        dravivioGearList _gearList = new dravivioGearList();
        Boolean _selected;
        bool _default;
        Boolean _avatarChanged;

        /// <summary>
        /// The handlers are attached once here. The gear list is created with the field and never
        /// replaced, because Gears has no setter.
        /// </summary>
        public dravivioBike()
        {
            _gearList.ItemAdded += new EventHandler(_gearList_ItemAction);
            _gearList.ItemChanged += new PropertyChangedEventHandler(_gearList_ItemAction);
            _gearList.ItemRemoved += new EventHandler(_gearList_ItemAction);
        }

        void _gearList_ItemAction(object sender, EventArgs e)
        {
            this.OnPropertyChanged("Gears");
        }

        /// <summary>
        /// Gears are replaced only when the incoming bike has at least one, so an incoming empty
        /// gear list leaves the local gears untouched. After a replacement the first gear becomes
        /// the selected one. The base update runs afterwards in every case, including when obj is
        /// not a bike.
        /// </summary>
        public override void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            dravivioBike bike = obj as dravivioBike;
            if (bike != null)
            {
                if (bike.Gears.Count > 0)
                {
                    this.Gears.Clear();
                    this.Gears.AddRange(bike.Gears);
                    this.Gears.SelectedGear = this.Gears[0];
                }
            }
            base.UpdateFromObject(obj);
        }

        [XmlElement]
        [dravivioSynchronizationMark(false)]
        public dravivioDeviceMainManagerConfiguration DeviceConfiguration
        {
            get
            {
                return _deviceConfiguration;
            }
            set
            {
                _deviceConfiguration = value;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string AvatarURL
        {
            get { return _avatarURL; }
            set
            {
                _avatarURL = value;
                OnPropertyChanged("AvatarURL");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises no property-change notification.
        /// </summary>
        public bool AvatarChanged
        {
            get { return _avatarChanged; }
            set
            {
                _avatarChanged = value;
            }
        }
        public float Weight
        {
            get
            {
                // Example: a stored 0 or 60 reads as 11, while 8.5 reads as 8.5. The setter stores
                // any value unchanged, so the fallback applies only on reading.
                if (_weight < 1 || _weight > 50) return DEFAULT_WEIGHT;
                return _weight;
            }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
            }
        }

        public float Perimeter
        {
            get
            {
                // Example: a stored 0.01 or 12 reads as 2.1, while values from 0.05 to 10 pass
                // through unchanged.
                if (_perimeter < 0.05 || _perimeter > 10) return DEFAULT_PERIMETER;
                return _perimeter;
            }
            set
            {
                _perimeter = value;
                OnPropertyChanged("Perimeter");
            }
        }

        public dravivioGearList Gears
        {
            get { return _gearList; }
        }

        /// <summary>
        /// Clears _selected while the base fingerprint is built and restores it in finally. The
        /// selection state therefore never affects the fingerprint, and it is restored even if the
        /// base call throws.
        /// </summary>
        public override dravivioEditFingerPrint CreateEditFingerPrint()
        {
            Boolean selected = _selected;
            dravivioEditFingerPrint result = null;
            try
            {
                selected = _selected;
                _selected = false;
                result = base.CreateEditFingerPrint();
                _selected = selected;
            }
            finally
            {
                _selected = selected;
            }
            return result;
        }

        [dravivioSynchronizationMark(false)]
        public Boolean Selected
        {
            get { return _selected; }
            set
            {
                // Assigning the current value returns early and raises no notification.
                if (_selected == value) return;
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public Boolean Default
        {
            get { return _default; }
            set
            {
                _default = value;
                OnPropertyChanged("Default");
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
