/*
 * Shows the details of one challenge and the user's progress in it. DoLoad takes the challenge
 * from the challenge manager's cache, or starts a download and waits for the manager's
 * ChallengeDownloadFinished event. The handler for that event assigns Challenge, subscribes to its
 * SynchronizationFinished event and starts a synchronization. When synchronization finishes, the
 * displayed data is rebuilt: the count of signed friends, the display mode and values for the
 * segment goal, the required routes, and the recommended routes and workouts. A progress indicator
 * is shown through the messenger while the download runs and is hidden when it completes or when
 * the view unloads. RequiredRoute pairs a route with whether the user has completed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using EvriNia.Main;
using EvriNia.Helper;
using alroVel;
using alroVel.Challenge;
using alroVel.Route;
using alroVel.User;
using alroVel.Workout;
using alroVel.Synchronization;
using EvriNia.Routes.PreTraining;
using EvriNia.Workouts;

namespace EvriNia.Challenges
{
    public class InfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Rejects a null challengeInfo. The logged user and the three managers are resolved from
        /// the IoC container once, here, so they must be registered before this view model is
        /// created.
        /// </summary>
        public InfoViewModel(dravivioChallengeInfo challengeInfo)
        {
            Preconditions.CheckArgumentNotNull(challengeInfo, "challengeInfo");

            _challengeInfo = challengeInfo;            
            user = IoC.Get<dravivioUsersManager>().LoggedUser;
            _manager = IoC.Get<dravivioChallengeManager>();
            _workoutManager = IoC.Get<dravivioWorkoutManager>();
            _routeManager = IoC.Get<dravivioRouteManager>();
        }
        
        private alroVel.Challenge.dravivioChallengeInfo _challengeInfo;
        public alroVel.Challenge.dravivioChallengeInfo ChallengeInfo
        {
            get { return _challengeInfo; }
            // DistanceSum and TimeSum have no setters of their own and are computed from
            // _challengeInfo, so their change notifications are raised here as well.
            set 
            {
                _challengeInfo = value;
                NotifyOfPropertyChange("ChallengeInfo");
                NotifyOfPropertyChange("DistanceSum");
                NotifyOfPropertyChange("TimeSum");
            }
        }

        private dravivioChallenge _challenge;
        public dravivioChallenge Challenge 
        {
            get { return _challenge; }
            // Assigning a challenge also replaces ChallengeInfo with the challenge's own Info, so
            // the summary values follow the downloaded data. The value must not be null, because
            // its Info is read straight away.
            set 
            {
                _challenge = value;
                ChallengeInfo = _challenge.Info;
                NotifyOfPropertyChange("Challenge");
            }
        }

        /// <summary>
        /// Divides the raw sum by 1000, so a UserDistanceSum of 12500 is shown as 12.5.
        /// </summary>
        public float DistanceSum { get { return _challengeInfo.UserDistanceSum / 1000f; } }

        public string TimeSum { get { return _challengeInfo.UserTimeSum.TimeSpanStr(); } }

        private int _registeredFriends;
        public int RegisteredFriends
        {
            get { return _registeredFriends; }
            // Set only after synchronization finishes, from the number of the challenge's friends
            // whose IsSigned is true.
            private set
            {
                _registeredFriends = value;
                NotifyOfPropertyChange("RegisteredFriends");
            }
        }

        private bool _showDistance;
        public bool ShowDistance 
        { 
            get { return _showDistance; } 
            set
            {
                _showDistance = value;
                NotifyOfPropertyChange("ShowDistance");
            }
        }

        private bool _showAttribute;
        public bool ShowAttribute 
        { 
            get { return _showAttribute; }
            set
            {
                _showAttribute = value;
                NotifyOfPropertyChange("ShowAttribute");
            }
        }

        private bool _showPercent;
        public bool ShowPercent 
        { 
            get { return _showPercent; }
            set
            {
                _showPercent = value;
                NotifyOfPropertyChange("ShowPercent");
            }
        }

        private float _currentValue;
        public float CurrentValue 
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                NotifyOfPropertyChange("CurrentValue");
            }
        }

        private float _targetValue;
        public float TargetValue
        {
            get { return _targetValue; }
            set
            {
                _targetValue = value;
                NotifyOfPropertyChange("TargetValue");
                NotifyOfPropertyChange("ShowTargetValue");
            }
        }

        /// <summary>
        /// NaN marks that there is no target to show. LoadSegments uses it for a DistanzTrainig
        /// segment that is not yet completed. The TargetValue setter raises this property's change
        /// notification. Before any segments are loaded, the field is 0, so this property is true.
        /// </summary>
        public bool ShowTargetValue { get { return !float.IsNaN(_targetValue); } }

        private bool _showTime;
        public bool ShowTime 
        { 
            get { return _showTime; } 
            set
            {
                _showTime = value;
                NotifyOfPropertyChange("ShowTime");
            }
        }

        private TimeSpan _currentTime;
        public TimeSpan CurrentTime 
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                NotifyOfPropertyChange("CurrentTime");
            }
        }

        private TimeSpan _targetTime;
        public TimeSpan TargetTime 
        {
            get { return _targetTime; }
            set 
            {
                _targetTime = value;
                NotifyOfPropertyChange("TargetTime");
            }
        }

        private string _attributeUnit;
        public string AttributeUnit 
        {
            get { return _attributeUnit; }
            set
            {
                _attributeUnit = value;
                NotifyOfPropertyChange("AttributeUnit");
            }
        }

        readonly dravivioUser user;
        public dravivioUser LoggedUser { get { return user; } }

        /// <summary>
        /// These arrays start empty rather than null, so the Show… properties can read Length
        /// before anything has been loaded.
        /// </summary>
        RequiredRoute[] _requiredRoutes = new RequiredRoute[0];
        public RequiredRoute[] RequiredRoutes 
        {
            get { return _requiredRoutes; }
            set 
            {
                _requiredRoutes = value;
                NotifyOfPropertyChange("RequiredRoutes");
                NotifyOfPropertyChange("ShowRequiredRoutes");
            }
        }
        public bool ShowRequiredRoutes { get { return _requiredRoutes.Length != 0; } }

        dravivioRouteOverview[] _routes = new dravivioRouteOverview[0];
        public dravivioRouteOverview[] Routes 
        {
            get { return _routes; }
            private set 
            {
                _routes = value;
                NotifyOfPropertyChange("Routes");
                NotifyOfPropertyChange("ShowRoutes");
            }
        }
        public bool ShowRoutes { get { return _routes.Length != 0; } }
        dravivioWorkout[] _workouts = new dravivioWorkout[0];
        public dravivioWorkout[] Workouts
        {
            get { return _workouts; }
            private set
            {
                _workouts = value;
                NotifyOfPropertyChange("Workouts");
                NotifyOfPropertyChange("ShowWorkouts");
            }
        }
        public bool ShowWorkouts { get { return _workouts.Length != 0; } }

        /// <summary>
        /// For a cached challenge, the handler runs synchronously. Otherwise the handler is
        /// subscribed before the download starts, so a quick completion still reaches it, and the
        /// progress indicator is shown until the handler hides it.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            dravivioChallenge c = _manager.GetChallengeByID(_challengeInfo.ID);
            if (c == null)
            {
                _manager.ChallengeDownloadFinished += Manager_ChallengeDownloadFinished;
                _messenger.PublishOnUIThread(MainProgressMessage.Show);
                _manager.BeginDownloadChallengeDetail(_challengeInfo.ID);
            }
            else
            {
                Manager_ChallengeDownloadFinished(c);
            }
        }

        /// <summary>
        /// Both event handlers are detached, so a late download or sync cannot update an unloaded
        /// view. When no challenge has been assigned, the progress shown by DoLoad may still be
        /// visible, so it is hidden here.
        /// </summary>
        protected override void DoUnload()
        {
            base.DoUnload();
            _manager.ChallengeDownloadFinished -= Manager_ChallengeDownloadFinished;
            if (_challenge != null)
            {
                _challenge.SynchronizationFinished -= Challenge_SynchronizationFinished;
            }
            else
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }
        }
        
        /// <summary>
        /// Navigation is requested by publishing a MainNavigateMessage. Routes and workouts use
        /// different PretrainingView classes from separate namespaces.
        /// </summary>
        public void OpenRoute(dravivioRouteOverview route)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new EvriNia.Routes.PreTraining.PretrainingView(route)));
        }

        public void OpenWorkout(dravivioWorkout workout)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new EvriNia.Workouts.PretrainingView(workout)));
        }

        /// <summary>
        /// The handler removes itself first, so it handles a single download. It ignores null
        /// results and challenges with a different ID, since the manager event is not tied to this
        /// view model. When Synchronize returns false, the sync handler is called directly with
        /// success true, so the display is still filled from the current data.
        /// </summary>
        private void Manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            _manager.ChallengeDownloadFinished -= Manager_ChallengeDownloadFinished;
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            if (value == null || value.Id != _challengeInfo.ID){ return; }

            Challenge = value;
            Challenge.SynchronizationFinished += Challenge_SynchronizationFinished;
            if(!Challenge.Synchronize())
            {
                Challenge_SynchronizationFinished(Challenge, true);
            }
        }

        private readonly dravivioChallengeManager _manager;
        private readonly dravivioWorkoutManager _workoutManager;
        private readonly dravivioRouteManager _routeManager;
       

        private void Challenge_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // Reassigning the same challenge reloads ChallengeInfo from its Info and raises every
            // dependent notification after synchronization may have changed the data.
            Challenge = _challenge;
            RegisteredFriends = Challenge.Friends.Where(f => f.IsSigned).Count();
            LoadSegments();
            LoadRecommendations();            
        }

        /// <summary>
        /// Chooses exactly one display mode. Mixed segment types show a percentage, and an unknown
        /// type also shows a percentage and logs an error. A single known type takes its values
        /// from the first segment, except DistanzStrecke, which sums all segments. With no
        /// segments, it logs and returns before the flags are reset, so earlier flags stay.
        /// </summary>
        private void LoadSegments()
        {
            dravivioChallengeSegmentType[] types = Challenge.Segments.Select(s => s.Info.Type).Distinct().ToArray();
            if (Challenge.Segments.Length == 0)
            {
                dravivioLogger.GetLogger(this).Error("Challenge has no segment, id:" + _challengeInfo.ID);
                return;
            }

            ShowDistance = false;
            ShowTime = false;
            ShowAttribute = false;
            ShowPercent = false;            

            // Mehr als nur eine Art von Segmentziel auf eine Herausforderung -> nur Progress anzeigen
            if (types.Length > 1)
            {
                ShowPercent = true;
                return;
            }


            // Every segment has this one type at this point, so the first segment's Info stands
            // for the whole challenge.
            dravivioChallengeSegmentType type = types[0];
            dravivioChallengeSegmentInfo segment = Challenge.Segments[0].Info;
            switch (type)
            {
                case dravivioChallengeSegmentType.Zeit:
                    ShowTime = true;
                    // Values are seconds, so a TargetValue of 5400 becomes a TimeSpan of 1 hour 30
                    // minutes.
                    TargetTime = TimeSpan.FromSeconds(segment.TargetValue);
                    CurrentTime = TimeSpan.FromSeconds(segment.UserValue);
                    break;
                case dravivioChallengeSegmentType.Händler:
                    ShowAttribute = true;
                    TargetValue = segment.TargetValue;
                    CurrentValue = segment.UserValue;
                    AttributeUnit = segment.TargetValueUnit;
                    break;
                case dravivioChallengeSegmentType.DistanzFahr:
                    ShowDistance = true;
                    // The target comes from TargetValue but the current value from UserDistance.
                    // Both are divided by 1000, so 42000 gives 42.
                    TargetValue = segment.TargetValue / 1000.0f;
                    CurrentValue = segment.UserDistance / 1000.0f;
                    break;
                case dravivioChallengeSegmentType.DistanzStrecke:
                    ShowDistance = true;
                    int targetDistance = 0;
                    int currentDistance = 0;
                    // A route counts fully once it is completed for the user, and otherwise adds
                    // nothing. For routes of 3000 and 5000 where only the first is completed, the
                    // result is 8 of 3 km... more precisely a target of 8 km and a current value
                    // of 3 km.
                    foreach(dravivioChallengeSegment s in Challenge.Segments)
                    {
                        int dist = s.Info.TargetValue;
                        targetDistance += dist;
                        currentDistance += s.Info.IsCompletedForUser ? dist : 0;
                    }
                    TargetValue = targetDistance / 1000.0f;
                    CurrentValue = currentDistance / 1000.0f;                    
                    break;
                case dravivioChallengeSegmentType.DistanzTrainig:
                    ShowDistance = true;
                    // wenn noch nicht abgeschlossen kein Ziel angeben, da das zu ändern ist
                    if (!segment.IsCompletedForUser)
                    {
                        TargetValue = float.NaN;
                    }
                    else
                    {
                        TargetValue = segment.TargetValue / 1000.0f;
                    }
                    // The current distance is shown whether or not the segment is completed; only
                    // the target is withheld.
                    CurrentValue = segment.UserDistance / 1000.0f;                    
                    break;
                default:                    
                    ShowPercent = true;
                    // The message is built by concatenation; the format call receives no
                    // arguments.
                    dravivioLogger.GetLogger(this).Error(String.Format("LoadSegments unknown type, id: " + _challengeInfo.ID));
                    break;
            }
        }

        /// <summary>
        /// Required routes are set at once. Route recommendations are awaited first, and the
        /// workout lookup starts only after they finish. Routes and Workouts are replaced as whole
        /// arrays, so their Show… flags update too.
        /// </summary>
        private async void LoadRecommendations()
        {
            LoadRequiredRoutes();
            Routes = await LoadRouteRecommendations();
            Workouts = await LoadWorkoutRecommendations();
        }

        private void LoadRequiredRoutes()
        {
            // Only DistanzStrecke segments become required routes. They keep segment order and
            // carry each segment's completion flag for the user.
            IEnumerable<dravivioChallengeSegment> routeSegments = Challenge.Segments.Where(s => s.Info.Type == dravivioChallengeSegmentType.DistanzStrecke);
            RequiredRoutes = routeSegments.Select(s => new RequiredRoute(s.Route, s.Info.IsCompletedForUser)).ToArray();
        }

        private async System.Threading.Tasks.Task<dravivioRouteOverview[]> LoadRouteRecommendations()
        {            
            // The result array lines up index for index with the route recommendations. Routes the
            // manager already holds fill their slot from OverView. All other IDs go into a single
            // batch request. For recommendations 7 and 9, where only 7 is held, the request asks
            // for 9 and slot 1 takes the result entry with ID 9. Slots stay null if the result is
            // null or lacks that ID.
            dravivioChallengeRecommendation[] recommendations = Challenge.Recommendations.Where(r => r.Type == dravivioChallengeRecommendationType.Route).ToArray();
            dravivioRouteOverview[] _routes = new dravivioRouteOverview[recommendations.Length];
            List<int> download = new List<int>();
            for (int i = 0; i < _routes.Length; ++i)
            {
                // Hole aus dem RouteManager um z.B. bereits heruntergeladene dravivioRoute vom RouteDetail Zustand
                // auf die OverView View zu anzuwenden, dann muss diese nicht nochmals heruntergeladen werden.
                dravivioRoute route = _routeManager.GetDownloadedRouteByID(recommendations[i].ObjectID);
                if (route == null)
                {
                    download.Add(recommendations[i].ObjectID);
                }
                else
                {
                    _routes[i] = route.OverView;
                }
            }
            // falls eine bisher nicht heruntergeladene Route dabei ist, lade diese herunter
            if (download.Count > 0)
            {
                var opENum = new dravivioApiOperationRouteEnum(user, download.ToArray());
                await opENum.Start();
                if (opENum.Result != null)
                {
                    for (int i = 0; i < _routes.Length; ++i)
                    {
                        // The manager cache is checked again instead of the download list, so
                        // slots filled from a held route are not overwritten by the request's
                        // result.
                        if (_routeManager.GetDownloadedRouteByID(recommendations[i].ObjectID) == null)
                        {
                            _routes[i] = opENum.Result.FirstOrDefault(r => r.ID == recommendations[i].ObjectID);
                        }
                    }
                }
            }

            return _routes;
        }

        private async System.Threading.Tasks.Task<dravivioWorkout[]> LoadWorkoutRecommendations()
        {
            // Workouts are resolved one at a time: first from the manager, otherwise by an awaited
            // download. Whatever the download returns is stored in the slot that matches the
            // recommendation's index.
            dravivioChallengeRecommendation[] recommendations = Challenge.Recommendations.Where(r => r.Type == dravivioChallengeRecommendationType.Workout).ToArray();
            dravivioWorkout[] workouts = new dravivioWorkout[recommendations.Length];
            for (int i = 0; i < workouts.Length; ++i)
            {
                dravivioWorkout workout = _workoutManager.GetWorkoutById(recommendations[i].ObjectID);
                if (workout == null)
                {
                    workout = await _workoutManager.DownloadWorkoutById(recommendations[i].ObjectID);
                }                
                workouts[i] = workout;
            }
            return workouts;
        }
    }

    /// <summary>
    /// An entry for the required-routes list: a route overview together with whether the user has
    /// completed it.
    /// </summary>
    public class RequiredRoute
    {
        public dravivioRouteOverview Route { get; set; }
        public bool Completed { get; set; }

        public RequiredRoute(dravivioRouteOverview route, bool completed)
        {
            Route = route;
            Completed = completed;
        }
    }
}
