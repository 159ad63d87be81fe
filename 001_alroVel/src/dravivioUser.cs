/*
 * Holds a user's profile, credentials, preferences and child collections: bikes, social
 * connections, friends, year statistics and zone settings. Most setters raise a property-change
 * notification. The constructor wires the children's events back to the user: bike-list changes
 * re-check the selected bike and may rebuild the device manager, and saves of the bike list or
 * year stats save the user through SaveWithoutSynchronization. Synchronization uses
 * dravivioUserSynchronizer, which CreateSynchronizer creates. A device manager exists only while
 * enabled through SetDeviceManagerEnable and while a bike is selected, and its state is copied
 * back into that bike's configuration before saves.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Synchronization;

using alroVel.User.Bike;

using alroVel.Device;
using alroVel.User.Social;
using alroVel.User.Friend;
using alroVel.Api;
using alroVel.Device.Mock;
using alroVel.User.Subscription;
using alroVel.Properties;
using alroVel.User.Login;

namespace alroVel
{
    namespace User
    {
        public class dravivioUser : dravivioSynchronizationIdObject
        {
            /// <summary>
            /// Measured in seconds: 60 * 60 * 2 = 7200, which SynchronizationPeriod turns into a
            /// two-hour TimeSpan.
            /// </summary>
            public const double SYNC_PERIOD_USER = 60 * 60 * 2;

            public const string DEFAULT_BIRTHDAY = "1980-01-01";
            public const string DEFAULT_GENDER = "male";
            public const string DEFAULT_COUNTRYCODE = "us";
            public const int DEFAULT_SPORTID = 8;
            public const dravivioUserUnitSystem DEFAULT_UNIT_SYSTEM = dravivioUserUnitSystem.English;
            public const string DEFAULT_LANG_CODE = "en";

            public const int DEFAULT_HEIGHT = 180;
            public const float DEFAULT_WEIGHT = 75;
            public const int DEFAULT_MAX_HEARTRATE = 200;
            public const int DEFAULT_REST_HEARTRATE = 60;
            public const int DEFAULT_FTP = 200;
            /// <summary>
            /// MIN_FTP and MAX_FTP are the bounds that the FTP setter clamps to.
            /// </summary>
            public const int MIN_FTP = 50;
            public const int MAX_FTP = 500;
            public const float DEFAULT_VO2MAX = 2.4f;

            public const dravivioUserAccountAccess DEFAULT_ACCOUNT_ACCESS = dravivioUserAccountAccess.PublicAccess;

            private string _firstName;
            private string _lastName;
            private string _userName;
            private string _email;
            private string _langCode;

            //units
            private dravivioUserUnitSystem _unitSystem;
            //auth
            private string _oAuthTokenKey;
            private string _oAuthTokenSecret;

            private int _sportID;
            private string _countryCode;
            private dravivioUserGender _gender;
            private dravivioUserAccountAccess _access;
            private float _weight;
            private int _height;
            private int _ftp;
            private float _restHR;
            private float _maxhr;
            private float _vo2Max;

            private string _avatarURL;
            private bool _avatarChanged;

            public enum dravivioUserGender
            {
                Male,
                Female
            }

            public enum dravivioUserUnitSystem
            {
                Metric,
                English
            }

            public enum dravivioUserAccountAccess
            {
                PrivateAccess,
                PublicAccess
            }

            public delegate void dravivioUserAction(dravivioUser user);

            /// <summary>
            /// Nullable so that "no login type recorded" differs from every enum value;
            /// LastLoginTypeSpecified reports whether the field has a value.
            /// </summary>
            private dravivioApiLoginSocialType? _lastLoginType = null;
            /// <summary>
            /// The field starts at 1 January 1900, not DateTime.MinValue, so
            /// dravivioApiOperationUpdateUser's MinValue fallback does not apply to a birth date
            /// left at this value; such a date is sent as "1900-01-01".
            /// </summary>
            private DateTime _birthDate = new DateTime(1900, 1, 1, 0, 0, 0);
            private bool _rememberMe = true;

            //synchronized objects
            dravivioUserYearStats _yearStats;
            dravivioBikeList _bikes;
            /// <summary>
            /// The bike that the current device manager was built for. CheckBikeSelection compares
            /// it with the list's SelectedBike to detect a change, and it is cleared when the
            /// manager is disposed on disable.
            /// </summary>
            dravivioBike _lastSelectedBike;
            dravivioUserSocialConnectionList _socials;
            dravivioUserFriendsList _friends;
            dravivioUserSubscription _subscription;

            dravivioDeviceMainManager _deviceManager;
            /// <summary>
            /// Set only through SetDeviceManagerEnable; while it is false, CheckBikeSelection
            /// creates no manager.
            /// </summary>
            bool _deviceEnabled;


            dravivioUserCareerLevel _careerLevelCurrent;
            dravivioUserCareerLevel _careerLevelNext;


            [XmlIgnore]
            [dravivioSynchronizationMark(false)]
            public dravivioDeviceMainManager DeviceManager
            {
                get { return _deviceManager; }
            }

            [XmlIgnore]
            [dravivioSynchronizationMark(false)]
            public dravivioUserSubscription Subscription
            {
                get { return _subscription; }
                set
                {
                    // The subscription can be set once. After that only the same instance may be
                    // assigned again, and any other value, including null, throws.
                    if (_subscription != null && value != this.Subscription)
                        throw new InvalidCastException("cannot rewrite user subscription property!!!");

                    _subscription = value;
                }
            }

            public dravivioUserCareerLevel CareerLevelCurrent
            {
                get { return _careerLevelCurrent; }
                set
                {
                    _careerLevelCurrent = value;
                    OnPropertyChanged("CareerLevelCurrent");
                }
            }

            public dravivioUserCareerLevel CareerLevelNext
            {
                get { return _careerLevelNext; }
                set
                {
                    _careerLevelNext = value;
                    OnPropertyChanged("CareerLevelNext");
                }
            }

            [XmlElement]
            [dravivioSynchronizationMark(false)]
            public dravivioUserYearStats YearStats
            {
                get { return _yearStats; }
                set
                {
                    // Null is ignored, and any other value is copied into the existing stats
                    // object. The instance built in the constructor therefore keeps its onSave
                    // handler and its place in SubSyncObjects.
                    if (value == null) return;

                    _yearStats.UpdateFromObject(value);
                }
            }

            /// <summary>
            /// Lookups take the first entry of a given type. Any add, change or removal in this
            /// collection raises a ZonesSettings property change.
            /// </summary>
            dravivioCollectionNotificator<dravivioUserZonesSettings> _zonesSettings = new dravivioCollectionNotificator<dravivioUserZonesSettings>();
            public dravivioCollectionNotificator<dravivioUserZonesSettings> ZonesSettings
            {
                get { return _zonesSettings; }
            }

            [XmlElement]
            public string DeletedBikes
            {
                get
                {
                    // Exposes the bike list's deleted-bike record so it is written and read as
                    // part of the user's XML.
                    return _bikes.DeletedBikes;
                }
                set
                {
                    _bikes.DeletedBikes = value;
                }
            }

            public dravivioBikeList Bikes
            {
                get
                {
                    return _bikes;
                }
            }

            /// <summary>
            /// default saving method
            /// </summary>
            public override void Save()
            {
                // Device state is copied into the last selected bike before the base save, so the
                // stored bike configuration reflects the live manager.
                UpdateLastSelectedBike();
                base.Save();
            }

            /// <summary>
            /// use in other cases
            /// </summary>
            public override void SaveWithoutSynchronization()
            {
                // Checked first because UpdateLastSelectedBike passes _deviceManager to the bike
                // configuration's Update.
                if (_deviceManager != null)
                    UpdateLastSelectedBike();
    
                base.SaveWithoutSynchronization();
            }

            public dravivioUserSocialConnectionList SocialConnections
            {
                get
                {
                    return _socials;
                }
            }

            public dravivioUserFriendsList Friends
            {
                get { return _friends; }
            }


            public dravivioUser()
            {
                // The child objects are created only here. YearStats and DeletedBikes copy values
                // into them instead of replacing them.
                _bikes = new dravivioBikeList(this);
                _socials = new dravivioUserSocialConnectionList(this);
                _friends = new dravivioUserFriendsList(this);
                _yearStats = new dravivioUserYearStats(this);

                // Every add, change or removal in the bike list re-checks the selected bike, which
                // can dispose and rebuild the device manager.
                _bikes.ItemAdded += bikes_ItemAction;
                _bikes.ItemChanged += bikes_ItemAction;
                _bikes.ItemRemoved += bikes_ItemAction;
                // When the bike list or the year stats save themselves, the user is saved too,
                // through SaveWithoutSynchronization.
                _bikes.onSave += bikes_onSave;

                _zonesSettings.ItemAdded += zoneSettings_ItemAction;
                _zonesSettings.ItemChanged += zoneSettings_ItemAction;
                _zonesSettings.ItemRemoved += zoneSettings_ItemAction;

                _yearStats.onSave += _yearStats_onSave;
            }

            void _yearStats_onSave(dravivioIStorable storageObject)
            {
                SaveWithoutSynchronization();
            }

            protected override void CreateSynchronizer()
            {
                _synchronizer = new dravivioUserSynchronizer(this);
            }

            private void bikes_onSave(dravivioIStorable storageObject)
            {
                this.SaveWithoutSynchronization();
            }

            private void zoneSettings_ItemAction(object sender, EventArgs e)
            {
                OnPropertyChanged("ZonesSettings");
            }

            public void SetDeviceManagerEnable(bool enable)
            {
                // A repeated call with the current value does nothing.
                if (_deviceEnabled == enable)
                    return;

                _deviceEnabled = enable;
                if (!enable)
                {
                    if (_deviceManager != null)
                    {
                        _deviceManager.Dispose();
                        _deviceManager = null;
                        // Clearing the remembered bike makes the next enable see a selection
                        // change. Otherwise CheckBikeSelection's equality test would return early
                        // and leave no manager.
                        _lastSelectedBike = null;
                    }
                }
                else
                {
                    CheckBikeSelection();
                }
            }

            void CheckBikeSelection()
            {
                if (!_deviceEnabled)
                    return;

                // No change in selection means nothing to rebuild; this includes the case where
                // both are null.
                if (_lastSelectedBike == _bikes.SelectedBike)
                    return;

                if (_deviceManager != null)
                {
                    // The old manager is disposed before the new one is created, so only one
                    // exists at a time; its devices are first copied into the old bike, as Save does.
                    UpdateLastSelectedBike();
                    _deviceManager.Dispose();
                    _deviceManager = null;
                }

                // When no bike is selected, the remembered bike becomes null and no manager is
                // created.
                _lastSelectedBike = _bikes.SelectedBike;
                if (_lastSelectedBike != null)
                {
                    // The new manager starts from the bike's saved device configuration and gets
                    // settings built from this user and that bike before it is marked initialized.
                    _deviceManager = new dravivioDeviceMockMainManager(_lastSelectedBike.DeviceConfiguration);
                    _deviceManager.Settings = new dravivioDeviceUserDefinedEnvironment(this, _lastSelectedBike);
                    _deviceManager.Initialized = true;
                }
            }

            private void bikes_ItemAction(object sender, EventArgs e)
            {
                CheckBikeSelection();
                OnPropertyChanged("Bikes");
            }

            public string FirstName
            {
                get { return _firstName; }
                set
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                    // FullName is derived from the first and last names, so both name setters also
                    // announce that it changed.
                    OnPropertyChanged("FullName");
                }
            }

            public string Email
            {
                get { return _email; }
                set
                {
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }

            [dravivioSynchronizationMark(false)]
            public string OAuthTokenKey
            {
                get { return _oAuthTokenKey; }
                set
                {
                    _oAuthTokenKey = value;
                    OnPropertyChanged("OAuthTokenKey");
                }
            }

            [dravivioSynchronizationMark(false)]
            public string OAuthTokenSecret
            {
                get { return _oAuthTokenSecret; }
                set
                {
                    _oAuthTokenSecret = value;
                    OnPropertyChanged("OAuthTokenSecret");
                }
            }

            public string LastName
            {
                get { return _lastName; }
                set
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                    OnPropertyChanged("FullName");
                }
            }

            public dravivioUserGender Gender
            {
                get { return _gender; }
                set
                {
                    _gender = value;
                    OnPropertyChanged("Gender");
                }
            }

            public string CountryCode
            {
                get { return _countryCode; }
                set
                {
                    _countryCode = value;
                    OnPropertyChanged("CountryCode");
                }
            }

            public string LanguageCode
            {
                get
                {
                    return _langCode;
                }
                set
                {
                    _langCode = value;
                    OnPropertyChanged("LanguageCode");
                }
            }

            public dravivioUserUnitSystem UnitSystem
            {
                get { return _unitSystem; }
                set
                {
                    _unitSystem = value;
                    OnPropertyChanged("UnitSystem");
                }
            }

            public dravivioUserAccountAccess AccountAccess
            {
                get { return _access; }
                set
                {
                    _access = value;
                    OnPropertyChanged("AccountAccess");
                }
            }

            public int PreferedSportID
            {
                get { return _sportID; }
                set
                {
                    _sportID = value;
                    OnPropertyChanged("PreferedSportID");
                }
            }

            [XmlIgnore]
            public string FullName
            {
                get
                {
                    // A null name is formatted as empty text. With FirstName set and LastName
                    // null, the result is the first name followed by a trailing space.
                    return string.Format("{0} {1}", FirstName, LastName);
                }
            }

            public string UserName
            {
                get { return _userName; }
                set
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }

            public float Weight
            {
                get { return _weight; }
                set
                {
                    // Rounded to one decimal and then clamped to 20..150. For example, 72.44
                    // becomes 72.4, 152.37 becomes 152.4 and then 150, and 12 becomes 20.
                    _weight = (float)Math.Round(value, 1);
                    _weight = Math.Max(20, Math.Min(150, _weight));
                    OnPropertyChanged("Weight");
                }
            }

            public DateTime BirthDate
            {
                get { return _birthDate; }
                set
                {
                    _birthDate = value;
                    OnPropertyChanged("BirthDate");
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

            public bool AvatarChanged
            {
                get { return _avatarChanged; }
                set
                {
                    _avatarChanged = value;
                    OnPropertyChanged("AvatarChanged");
                }
            }

            public float VO2Max
            {
                get { return _vo2Max; }
                set
                {
                    _vo2Max = value;
                    OnPropertyChanged("VO2Max");
                }
            }

            public float MaxHR
            {
                get { return _maxhr; }
                set
                {
                    _maxhr = value;
                    OnPropertyChanged("MaxHR");
                }
            }

            public float RestHR
            {
                get { return _restHR; }
                set
                {
                    _restHR = value;
                    OnPropertyChanged("RestHR");
                }
            }

            public int FTP
            {
                get { return _ftp; }
                set
                {
                    // Clamped to MIN_FTP..MAX_FTP: 40 is stored as 50 and 600 as 500, so reading
                    // FTP after a set returns the clamped value.
                    _ftp = Math.Max(MIN_FTP, Math.Min(MAX_FTP, value));
                    OnPropertyChanged("FTP");
                }
            }

            public int Height
            {
                get { return _height; }
                set
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }

            [dravivioSynchronizationMark(false)]
            public bool RememberMe
            {
                get { return _rememberMe; }
                set { _rememberMe = value; }
            }

            [dravivioSynchronizationMark(false)]
            public dravivioApiLoginSocialType? LastLoginType
            {
                get { return _lastLoginType; }
                set { _lastLoginType = value; }
            }

            [XmlIgnore]
            public bool LastLoginTypeSpecified
            {
                // XmlSerializer leaves a property out when its matching "Specified" member is
                // false, so a null LastLoginType is not written to the XML.
                get { return LastLoginType != null; }
            }

            public override TimeSpan SynchronizationPeriod
            {
                get
                {
                    return TimeSpan.FromSeconds(SYNC_PERIOD_USER);
                }
            }

            [XmlIgnore]
            public override dravivioISynchronizable[] SubSyncObjects
            {

                // A new array is built on each read. Subscription and zone settings are not in it;
                // the user's own synchronizer fetches those.
                get { return new dravivioISynchronizable[] { _bikes, _socials, YearStats, _friends }; }
            }

            public dravivioUserZonesSettings GetHeartRateZones()
            {
                return GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate);
            }

            public dravivioUserZonesSettings GetPowerZones()
            {
                return GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power);
            }

            public dravivioUserZonesSettings GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType type)
            {
                dravivioUserZonesSettings result = _zonesSettings.FirstOrDefault<dravivioUserZonesSettings>(s => s.Type == type);
                // A missing entry, or one with no zones, is handled for power and heart rate: any
                // empty entry is removed, and the factory's defaults are added in its place. Other
                // types get no defaults and can come back null or with no zones.
                if (result == null || result.Zones.Count <= 0)
                {
                    if (type == dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power)
                    {
                        if (result != null)
                            _zonesSettings.Remove(result);
                        result = dravivioUserFactory.CreateDefaultPowerZones();
                        _zonesSettings.Add(result);
                    }
                    else if (type == dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate)
                    {
                        if (result != null)
                            _zonesSettings.Remove(result);
                        result = dravivioUserFactory.CreateDefaultHeartRateZones();
                        _zonesSettings.Add(result);
                    }
                }
                return result;
            }

            public void CheckZonesSettings()
            {
                // Called for its side effect: each lookup adds default zones where they are
                // missing or empty.
                GetHeartRateZones();
                GetPowerZones();
            }

            private void UpdateLastSelectedBike()
            {
                if (_lastSelectedBike == null)
                    return;

                // If the bike has no configuration, an empty one is created first, and then the
                // live manager's state is copied into it.
                if (_lastSelectedBike.DeviceConfiguration == null)
                    _lastSelectedBike.DeviceConfiguration = new dravivioDeviceMainManagerConfiguration();

                _lastSelectedBike.DeviceConfiguration.Update(_deviceManager);
            }
        }
    }
}
