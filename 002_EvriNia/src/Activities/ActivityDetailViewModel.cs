/*
 * Drives the activity detail screen, a tabbed view over one loaded activity. The string constants
 * name the tabs: GetTabContent maps each name to a new view, and when a RequestContentMessage
 * arrives with that name, Handle publishes the matching data message built from the activity's
 * statistics. The constructor decides whether the results and rating tabs apply, TabControlLoaded
 * reorders the rating tab, and Loaded together with GoBack decides which screen the back action
 * returns to.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using alroVel;
using System;
using System.Linq;
using EvriNia.Activities;
using EvriNia.Activities.Messages;
using EvriNia.Controls;
using alroVel.Activity;
using System.Windows;
using EvriNia.Properties;

namespace EvriNia.Activities
{
    public class ActivityDetailViewModel : TabControlViewModel, Main.ICanGoBack, IHandle<RequestContentMessage>
    {
        /// <summary>
        /// Each constant is used by both Handle and GetTabContent; a name changed in only one of
        /// them would leave a tab without a view or without data.
        /// </summary>
        public const string RATING = "rating";
        public const string SUMMARY = "summary";
        public const string POWER_WORK = "power";
        public const string PEAK_SURGES = "peak";
        public const string GRAPH = "graph";
        public const string ZONES_LAPS = "zones";
        public const string ONLINE_RESULTS = "onlineResults";

        private bool _resultsEnabled;
        public bool ResultsEnabled
        {
            get
            {
                return _resultsEnabled;
            }
            set
            {
                _resultsEnabled = value;
                NotifyOfPropertyChange(() => ResultsEnabled);
            }
        }

        private bool _ratinEnabled;
        public bool RatingEnabled
        {
            get
            {
                return _ratinEnabled;
            }
            set
            {
                _ratinEnabled = value;
                NotifyOfPropertyChange(() => RatingEnabled);
            }
        }

        private bool _fromRouteTraining;
        public bool FromRouteTraining
        {
            get
            {
                return _fromRouteTraining;
            }
            set
            {
                _fromRouteTraining = value;
                NotifyOfPropertyChange(() => FromRouteTraining);
            }
        }

        private readonly dravivioActivity _activity;
        public dravivioActivity Activity
        {
            get
            {
                return _activity;
            }
        }

        public ActivityDetailViewModel(dravivioActivity activity, bool fromRouteTraining = false)
        {
            Preconditions.CheckArgumentNotNull(activity, nameof(activity));
            _activity = activity;
            ResultsEnabled = _activity.IsNetRace;
            // The rating tab applies only when rating is not turned off in the user settings and
            // the activity has a nonzero VirtualRouteId.
            RatingEnabled = !Properties.Settings.Default.DoNotShowRouteRating && activity.VirtualRouteId != 0;
            FromRouteTraining = fromRouteTraining;
        }

        /// <summary>
        /// Back target captured on the first Loaded call only and restored in GoBack; later loads
        /// keep that first value even if GoBackContent has changed since.
        /// </summary>
        object content;
        public void Loaded()
        {
            if (content == null)
            {
                content = GoBackAction.GoBackContent;
            }
        }

        public void Handle(RequestContentMessage message)
        {
            // Names with no matching case are ignored and nothing is published.
            switch (message.Name)
            {
                case RATING:
                    // Passes the route id together with SwitchTab from the base class.
                    _messenger.PublishOnUIThread(new SetRateRouteMessage(_activity.VirtualRouteId, SwitchTab));
                    break;
                case SUMMARY:
                    _messenger.PublishOnUIThread(CreateActivitySummary());
                    break;
                case POWER_WORK:
                    _messenger.PublishOnUIThread(CreateActivityPowerWork());
                    break;
                case PEAK_SURGES:
                    _messenger.PublishOnUIThread(CreatePeakSurges());
                    break;
                case GRAPH:
                    // The graph tab receives the whole activity rather than prebuilt figures.
                    _messenger.PublishOnUIThread(new SetActivityMessage(_activity));
                    break;
                case ZONES_LAPS:
                    _messenger.PublishOnUIThread(CreateZonesLaps());
                    break;
                case ONLINE_RESULTS:
                    _messenger.PublishOnUIThread(CreateOnlineResults());
                    break;
            }
        }

        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case RATING:
                    return new RateRouteView();

                case SUMMARY:
                    return new SummaryView();
                case POWER_WORK:
                    return new PowerWorkView();
                case PEAK_SURGES:
                    return new PeakSurgesView();
                case GRAPH:
                    return new GraphPageView();
                case ZONES_LAPS:
                    return new ZonesLapsView();
                case ONLINE_RESULTS:
                    return new OnlineResultsView();
                default:
                    // Unknown names are logged and yield null, leaving that tab without content.
                    dravivioLogger.GetLogger(this).Error("Unknown tabName=" + tabName);
                    return null;
            }
        }

        private SetSummaryMessage CreateActivitySummary()
        {
            object FTPResult = null;
            // The FTP test result is wrapped only when present; otherwise null goes into the
            // message.
            if (_activity.FTPResult != null)
            {
                FTPResult = new FtpTestResultViewModel(_activity.FTPResult);
            }

            // Distance is divided by 1000 (42195 gives 42.195) and average speed is multiplied by
            // 3.6 (10 gives 36). Date and time use the current culture's short formats.
            return new SetSummaryMessage(_activity.StartTime.Date.ToShortDateString(), _activity.StartTime.ToShortTimeString(), _activity.DurationPrecise, _activity.Distance / 1000.0f,
                                            (float)_activity.Statistic.Work, _activity.GetAverageValue(dravivioAttribute.Power), _activity.GetAverageValue(dravivioAttribute.Cadence),
                                            _activity.GetAverageValue(dravivioAttribute.Speed) * 3.6f, _activity.GetAverageValue(dravivioAttribute.HeartRate), FTPResult);
        }

        private SetPowerWorkMessage CreateActivityPowerWork()
        {
            return new SetPowerWorkMessage(_activity.GetAverageValue(dravivioAttribute.Power), _activity.GetMaxValue(dravivioAttribute.Power),
                                        _activity.Statistic.NormalizedPower, _activity.Statistic.UserWeight, _activity.Statistic.ZeroWatsTime, _activity.Statistic.ZeroWatsPercent,
                                        _activity.Statistic.Work, _activity.Statistic.IF, _activity.Statistic.TSS);
        }

        private SetZonesLapsMessage CreateZonesLaps()
        {
            // Convert.ToInt32 rounds the seconds to the nearest integer, with halves going to the
            // even number: 90.5 gives 90, 91.5 gives 92. Laps are copied to an array for the
            // message.
            return new SetZonesLapsMessage(_activity.Statistic.HeartRateZonesStatistic, _activity.Statistic.PowerZonesStatistic, Convert.ToInt32(_activity.Duration.TotalSeconds),
                                        _activity.Laps.ToArray());
        }

        private SetPeakSurgesMessage CreatePeakSurges()
        {
            return new SetPeakSurgesMessage(_activity.Statistic.PowerPeaks, _activity.Statistic.PowerSurges);
        }

        private SetOnlineResultsMessage CreateOnlineResults()
        {
            return new SetOnlineResultsMessage(_activity);
        }

        /// <summary>
        /// The first tab holds the rating view. With rating off, the second tab is selected so
        /// rating is not shown first; when coming from route training the rating tab stays first;
        /// otherwise it is moved to the end.
        /// </summary>
        public void TabControlLoaded(MetroAnimatedTabControl tabControl)
        { 
            if (!RatingEnabled)
            {
                tabControl.SelectedIndex = 1;
                return;
            }

            if (FromRouteTraining)
            {
                return;
            }

            // Move rating view from first position to last
            object ratingItem = tabControl.Items[0];
            tabControl.Items.RemoveAt(0);
            tabControl.Items.Add(ratingItem);
        }

        #region ICanGoBack

        /// <summary>
        /// Go back action passed from main view model that allows to turn back
        /// </summary>
        public Main.GoBackAction GoBackAction { get; set; }

        public void GoBack()
        {
            // The content captured in Loaded, when there is one, is restored first, so a
            // pre-training target is still sent to the Dashboard below.
            if (content != null)
            {
                GoBackAction.GoBackContent = content;
            }

            // GoBackAction must be set before GoBack is called, and GoBackContent must be non-null
            // here, since GetType is called on it.
            if (GoBackAction.GoBackContent.GetType() == typeof(Routes.PreTraining.PretrainingView))
            {
                GoBackAction.GoBackContent = new Dashboard.DashboardView();
            }

            GoBackAction.GoBack();
        }

        #endregion ICanGoBack
    }
}
