/*
 * Backs the in-ride settings panel. Most properties read and write RideSettings.Default directly,
 * and many also push the change into the parent training view model: map type, zoom, panels, video
 * mute and the secondary view. Others publish a message on the UI thread, such as the Streetview
 * refresh rate and video visibility. RideSettings are saved when the view model unloads, and Close
 * detaches the panel by clearing the parent's Settings reference.
 */
using System.Collections;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Settings;
using Resources = EvriNia.Settings.Resources;
using EvriNia.Training;
using IMessenger = Caliburn.Micro.IEventAggregator;

namespace EvriNia.Routes.Training
{
    public class SettingsViewModel : SubscribedViewModelBase
    {
        #region Variables
        private readonly ProfileTrainingViewModel _parent;
        private readonly SettingsMockPowerViewModel _settingsMockPower;
        private readonly GoogleMapType[] _mapTypes;
        private readonly string[] _partnerPowerOptions;
        private double _mapZoom;
        private bool _showVideo;
        private bool _showRealityLevelSettings;
        #endregion

        #region Properties

        public string PartnerPower
        {
            // Exposed as one of the two localized option strings; the setter treats any string
            // other than the per-kg text as turning per-kg mode off.
            get { return RideSettings.Default.PartnerPower ? Resources.txtPowerPerKg : Resources.txtPower; }
            set
            {
                RideSettings.Default.PartnerPower = value == Resources.txtPowerPerKg;
            }
        }

        public bool ShowRealityLevelSettings
        {
            get { return _showRealityLevelSettings; }
            set
            {
                _showRealityLevelSettings = value;
                NotifyOfPropertyChange(() => ShowRealityLevelSettings);
            }
        }

        public float RealityLevel
        {
            // Lives on the parent's local rider rather than in RideSettings, so DoUnload's save
            // does not cover it.
            get { return _parent.LocalRider.RealityMode; }
            set
            {
                _parent.LocalRider.RealityMode = value;
                NotifyOfPropertyChange(() => RealityLevel);
            }
        }

        public bool HasVideo
        {
            get
            {
                return _parent.HasVideo;
            }
        }

        public bool HasGps
        {
            get
            {
                return _parent.HasGps;
            }
        }

        public string[] PartnerPowerOptions
        {
            get
            {
                return _partnerPowerOptions;
            }
        }

        public GoogleMapType[] MapTypes
        {
            get
            {
                return _mapTypes;
            }
        }

        public EvriNia.Routes.GoogleMapsComponent.GoogleMapType MapType
        {
            get { return RideSettings.Default.GoogleMapType; }
            set
            {
                // Only a real change reloads the parent map through SetMapType; this setter raises
                // no property-change notification.
                if(RideSettings.Default.GoogleMapType != value)
                {
                    RideSettings.Default.GoogleMapType = value;
                    _parent.Map.SetMapType();
                }
            }
        }

        public System.Collections.IEnumerable DifferenceOptions
        {
            get
            {
                // Builds a new array of every Difference value on each read.
                return System.Enum.GetValues(typeof(Difference));
            }
        }

        public Difference PartnerDifference
        {
            get { return RideSettings.Default.PartnerDifference; }
            set
            {
                RideSettings.Default.PartnerDifference = value;
                NotifyOfPropertyChange(() => PartnerDifference);
            }
        }

        public double MapZoom
        {
            get
            {
                return _mapZoom;
            }
            set
            {
                if(_mapZoom != value)
                {
                    _mapZoom = value;
                    _parent.Map.SetZoom(value, false);
                    NotifyOfPropertyChange(() => MapZoom);
                }
            }
        }

        public bool AutoPause
        {
            get { return RideSettings.Default.AutoPause; }
            set
            {
                if(RideSettings.Default.AutoPause != value)
                {
                    RideSettings.Default.AutoPause = value;
                    NotifyOfPropertyChange(() => AutoPause);
                }
            }
        }

        public bool ShowPedalData
        {
            get
            {
                return _parent.ShowPedalData;
            }
            set
            {
                // Raises no notification here; the value is held by the parent.
                _parent.ShowPedalData = value;
            }
        }

        public bool PedalDataEnabled
        {
            // Computed from the parent on every read; nothing in this class raises a change
            // notification for it.
            get { return _parent.PedalData != null; }
        }

        public bool DetailAltitudeChart
        {
            get { return RideSettings.Default.DetailAltitudeChart; }
            set
            {
                if(RideSettings.Default.DetailAltitudeChart != value)
                {
                    RideSettings.Default.DetailAltitudeChart = value;
                    // Updates the stored setting and the parent's live chart together, so the
                    // running ride shows the choice at once.
                    _parent.ShowAltitudeChartDetail = value;
                    NotifyOfPropertyChange(() => DetailAltitudeChart);
                }
            }
        }

        public bool WarmUp
        {
            get { return RideSettings.Default.WarmUp; }
            set
            {
                if(RideSettings.Default.WarmUp != value)
                {
                    RideSettings.Default.WarmUp = value;
                    NotifyOfPropertyChange(() => WarmUp);
                }
            }
        }

        public bool ShowCurrentValuesPanel
        {
            get
            {
                return RideSettings.Default.ShowCurrentValuesPanel;
            }
            set
            {
                // Unlike the guarded setters, this one has no equality check, so the notification
                // and the parent's visibility call happen even when the value is unchanged;
                // LoopTraining, StreetviewRefreshRate, MuteVideo and ShowSecondaryView behave the
                // same way.
                RideSettings.Default.ShowCurrentValuesPanel = value;
                NotifyOfPropertyChange(() => ShowCurrentValuesPanel);

                _parent.SetCurrentDataPanelVisibility(value);
            }
        }

        public bool CoolDown
        {
            get { return RideSettings.Default.CoolDown; }
            set
            {
                if(RideSettings.Default.CoolDown != value)
                {
                    RideSettings.Default.CoolDown = value;
                    NotifyOfPropertyChange(() => CoolDown);
                }
            }
        }

        public bool LoopTraining
        {
            get
            {
                return RideSettings.Default.EnableTrainingLoop;
            }
            set
            {
                RideSettings.Default.EnableTrainingLoop = value;
                NotifyOfPropertyChange(() => LoopTraining);
            }
        }

        public int StreetviewRefreshRate
        {
            get
            {
                return RideSettings.Default.StreetviewRefreshRate;
            }
            set
            {
                RideSettings.Default.StreetviewRefreshRate = value;
                NotifyOfPropertyChange(() => StreetviewRefreshRate);

                // The message is built with no arguments after the setting is written, so
                // RideSettings already holds the new rate when it is published.
                _messenger.PublishOnUIThread(new StreetviewRefreshRateChangedMessage());
            }
        }

        public bool ShowGraph
        {
            get
            {
                return RideSettings.Default.GraphPanel;
            }
            set
            {
                if(RideSettings.Default.GraphPanel != value)
                {
                    RideSettings.Default.GraphPanel = value;
                    _parent.SetGraphMiniVisibility(value);
                    NotifyOfPropertyChange(() => ShowGraph);
                }
            }
        }

        /// <summary>
        /// Not backed by RideSettings: it starts false for each new instance and publishes a
        /// ShowRouteVideoChangeMessage only on a real change.
        /// </summary>
        public bool ShowVideo
        {
            get
            {
                return _showVideo;
            }
            set
            {
                if(_showVideo != value)
                {
                    _showVideo = value;
                    NotifyOfPropertyChange(() => ShowVideo);

                    _messenger.PublishOnUIThread(new ShowRouteVideoChangeMessage(_showVideo));
                }
            }
        }

        public bool MuteVideo
        {
            get
            {
                return RideSettings.Default.MuteVideo;
            }
            set
            {
                RideSettings.Default.MuteVideo = value;
                NotifyOfPropertyChange(() => MuteVideo);
                _parent.MuteVideo(value);
            }
        }

        public bool ShowSecondaryView
        {
            get
            {
                return RideSettings.Default.ShowSecondaryView;
            }
            set
            {
                RideSettings.Default.ShowSecondaryView = value;
                _parent.ShowSecondaryView = value;
                NotifyOfPropertyChange(() => ShowSecondaryView);
            }
        }

        public SettingsMockPowerViewModel SettingsMockPower
        {
            get { return _settingsMockPower; }
        }
        #endregion

        #region Fields
        #endregion

        #region Constructor
        public SettingsViewModel(ProfileTrainingViewModel parent)
        {
            // Rejects a null parent before any member reads it.
            Preconditions.CheckArgumentNotNull(parent, "parent");

            _parent = parent;
            _settingsMockPower = new EvriNia.Training.SettingsMockPowerViewModel(_parent.User);

            // Lists every GoogleMapType value once at construction for binding.
            _mapTypes = System.Enum.GetValues(typeof(GoogleMapType)).Cast<GoogleMapType>().ToArray();

            _mapZoom = GoogleMaps.DefaultZoom;

            // Holds the same two strings that PartnerPower returns, so a selected option
            // round-trips through its setter.
            _partnerPowerOptions = new string[] { Settings.Resources.txtPower, Settings.Resources.txtPowerPerKg };

            // Assigned through the property so a notification is raised; during a race the reality
            // level controls start hidden.
            ShowRealityLevelSettings = !parent.IsRace;
        }
        #endregion

        #region 
        protected override void DoUnload()
        {
            // Setters write to RideSettings immediately, but the settings are persisted only here.
            RideSettings.Default.Save();
        }

        public void Close()
        {
            // Clearing the parent's reference is how the panel closes; this method itself saves
            // nothing.
            _parent.Settings = null;
        }

        #endregion
    }
}
