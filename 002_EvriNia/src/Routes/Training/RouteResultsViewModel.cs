/*
 * Builds the leaderboard shown after a route ride. RouteResult holds one row, and its place can be
 * assigned only once. RouteResultsViewModel fills its rows in one of two ways. It can rank the
 * local rider's time against the route's stored records. For a provisional result, it instead
 * subscribes to the event aggregator, publishes the local user, and replaces its rows when a
 * RouteResultsResponseMessage for that same user arrives. Close publishes a close message tagged
 * with the owning view model.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.RouteRecords;
using alroVel.Training.Profile;
using Resources = EvriNia.Activities.Resources;
using EvriNia.Routes.Messages;
using IMessenger = Caliburn.Micro.IEventAggregator;

namespace EvriNia.Routes.Training
{
    public class RouteResult
    {
        #region Variables
        /// <summary>
        /// Null until a place is assigned; Place and LimitedPlace read .Value, so reading either
        /// before then throws InvalidOperationException.
        /// </summary>
        private int? _place;
        #endregion

        #region Properties

        public int Place
        {
            get { return _place.Value; }
            // Rejects places below 1 and silently accepts the value already stored, but refuses
            // any different value once one is set: setting 3 after 3 passes, while setting 4 after
            // 3 throws.
            set
            {
                if(value < 1)
                {
                    throw new ArgumentOutOfRangeException();
                }

                if(_place != value)
                {
                    if(_place.HasValue)
                    {
                        throw new InvalidOperationException("Place is already set.");
                    }
                    else
                    {
                        _place = value;
                    }
                }
            }
        }

        public int? LimitedPlace
        {
            get
            {
                // Hides places beyond 100: place 100 returns 100, place 101 returns null.
                return _place.Value <= 100 ? _place.Value : (int?)null;
            }
        }

        public string AvatarURL
        {
            get;
            private set;
        }

        public string CountryCode
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public TimeSpan Time
        {
            get;
            private set;
        }

        public TimeSpan Delay
        {
            get;
            private set;
        }

        public float Speed
        {
            get;
            private set;
        }

        public int Power
        {
            get;
            private set;
        }

        public int HeartRate
        {
            get;
            private set;
        }

        public double Lead
        {
            get;
            set;
        }

        public string LeadString
        {
            get;
            set;
        }

        public bool ProvisionalResult
        {
            get;
            private set;
        }

        public string Status
        {
            get;
            private set;
        }

        #endregion

        #region Fields

        #endregion

        #region Constructor
        public RouteResult(int place, string avatarUrl, string countrycode, string userName, double lead, string leadString, int heartRate, int power, float speed, bool provisionalResult = true)
        {
            // Goes through the Place setter, so a place under 1 throws
            // ArgumentOutOfRangeException; Time, Delay and Status keep their defaults in this
            // constructor.
            Place = place;
            AvatarURL = avatarUrl;
            CountryCode = countrycode;
            Name = userName;
            Lead = lead;
            LeadString = leadString;
            HeartRate = heartRate;
            Power = power;
            Speed = speed;
            ProvisionalResult = provisionalResult;
        }

        /// <summary>
        /// Leaves the place unset; GetResults assigns it later through the Place setter.
        /// </summary>
        public RouteResult(string avatarURL, string countryCode, string name, TimeSpan time, TimeSpan delay)
        {
            AvatarURL = avatarURL;
            CountryCode = countryCode;
            Name = name;
            Time = time;
            Delay = delay;
        }

        public RouteResult(int place, string avatarURL, string countryCode, string name, TimeSpan time, TimeSpan delay)
            : this(avatarURL, countryCode, name, time, delay)
        {
            if(place < 1)
            {
                throw new ArgumentOutOfRangeException("place");
            }

            // Writes the field directly after its own range check, so the setter's once-only rule
            // is not involved here.
            _place = place;
        }

        public RouteResult(int place, string avatarURL, string countryCode, string name, TimeSpan time, TimeSpan delay, alroVel.OnlineRace.dravivioOnlineRiderStatus status)
            : this(place, avatarURL, countryCode, name, time, delay)
        {
            // Only DNF and DNS produce a status text; any other status leaves Status null.
            switch(status)
            {
                case alroVel.OnlineRace.dravivioOnlineRiderStatus.DNF:
                    this.Status = Resources.txtDNF;
                    break;

                case alroVel.OnlineRace.dravivioOnlineRiderStatus.DNS:
                    this.Status = Resources.txtDNS;
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// The three-argument constructor marks the results provisional and waits for a response
    /// message. The two-argument one computes the rows at once and leaves provisional false, so
    /// Handle ignores every message for it.
    /// </summary>
    public class RouteResultsViewModel : SubscribedViewModelBase, IHandle<RouteResultsResponseMessage>
    {
        #region Variables
        private RouteResult _userResult;
        private RouteResult[] _results;

        private readonly bool provisional;
        private readonly dravivioTrainingProfileLocalUser localUser;
        private readonly ProfileTrainingViewModel owner;
        #endregion

        #region Properties
        public RouteResult UserResult
        {
            get
            {
                return _userResult;
            }
        }

        public RouteResult[] Results
        {
            get
            {
                return _results;
            }
        }

        public alroVel.User.dravivioUser User
        {
            get;
            private set;
        }
        #endregion

        #region Fields
        #endregion

        #region 	  
        public RouteResultsViewModel(dravivioTrainingProfileLocalUser localUser, bool provisional, ProfileTrainingViewModel owner)
        {
            this.owner = owner;
            this.provisional = provisional;
            this.localUser = localUser;

            this.User = localUser.User;

            // Subscribes before publishing the local user, so a response to that publish has a
            // registered handler.
            _messenger.Subscribe(this);
            _messenger.PublishOnUIThread(localUser);
        }

        public RouteResultsViewModel(dravivioTrainingProfileLocalUser localTraining, ProfileTrainingViewModel owner)
        {
            if(localTraining == null)
            {
                throw new ArgumentNullException("localTraining");
            }

            this.owner = owner;
            _userResult = GetMyResult(localTraining.User, localTraining.Activity.DurationPrecise, localTraining.ProfileTraining.Route);

            _results = GetResults(localTraining.ProfileTraining.Route.RecordsList, _userResult);
        }

        private static RouteResult GetMyResult(alroVel.User.dravivioUser user, TimeSpan time, dravivioRoute route)
        {
            // Place counts records strictly faster than the rider, plus one. With record durations
            // of 10, 12 and 15 minutes and a time of 12 minutes, one record is faster, so the
            // place is 2. A tie therefore ranks the rider ahead of the equal record.
            int place = route.RecordsList.Count(a => a.Duration < time) + 1;
            // Measured against the route's overall record time, so the delay is negative when the
            // rider beats it.
            var delay = time - route.OverallRecordTime;

            return new RouteResult(place, user.AvatarURL, user.CountryCode, user.UserName, time, delay);
        }

        private static RouteResult CreateResult(dravivioRouteRecord record, TimeSpan bestTime)
        {
            return new RouteResult(record.UserAvatarURL, record.UserCountryCode, record.UserName, record.Duration, record.Duration - bestTime);
        }

        private static RouteResult[] GetResults(dravivioRouteRecordList records, RouteResult userResult)
        {
            // A top-ten rider takes one of the ten slots, so only 9 records are taken; otherwise
            // all 10 slots go to records and the rider is left out of the list.
            bool isUserGood = userResult.Place <= 10;

            var results = new System.Collections.Generic.List<RouteResult>(10);
            int count = isUserGood ? 9 : 10;

            var tmp = records.OrderBy(a => a.Duration).
                Take(count);

            // Record rows measure their delay from the route's overall record time, not from the
            // first row in this list.
            var bestTime = records.Route.OverallRecordTime;

            foreach(var i in tmp)
            {
                results.Add(CreateResult(i, bestTime));
            }

            if(isUserGood)
            {
                // Example: place 2 inserts at index 1, right after the fastest record. Since place
                // minus one never exceeds the count of faster records or 9, the index stays within
                // the list.
                results.Insert(userResult.Place - 1, userResult);
            }

            // Renumbers every row 1..n in list order. The rider's row lands at index Place-1, so
            // it receives its existing place and the setter accepts it; record rows get their
            // first place here.
            int place = 1;
            foreach(var i in results)
            {
                i.Place = place++;
            }

            return results.ToArray();
        }

        public void Close()
        {
            var message = TrainingMessage.CloseRouteResults;
            message.Sender = owner;
            _messenger.PublishOnUIThread(message);
        }

        public void Handle(RouteResultsResponseMessage message)
        {
            // Uses reference equality, so a message for an equal but distinct local-user object is
            // ignored, as is every message when not provisional.
            if(!provisional || !object.ReferenceEquals(message.LocalUser, localUser))
            {
                return;
            }

            // ToArray makes a new array, so later changes to the message's collection do not alter
            // the shown rows.
            _results = message.Results.ToArray();
            _userResult = message.UserResult;

            // Neither property has a notifying setter, so these calls are the only way the view
            // learns of the replaced rows.
            NotifyOfPropertyChange(() => UserResult);
            NotifyOfPropertyChange(() => Results);
        }
        #endregion
    }
}
