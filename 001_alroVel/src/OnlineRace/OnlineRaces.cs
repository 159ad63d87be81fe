/*
 * Downloads online races from the "/ride/race" endpoint, parses the JSON into race and rider
 * models, merges them by Id into a synchronizable list, and attaches route overviews taken from a
 * per-user cache. The cache downloads only the route ids it lacks. The list owns that cache and
 * its synchronizer; the synchronizer reads the cache through the list. The manager wraps the list
 * for single-race refreshes, registration, exchanging the live ride data of the logged user, and
 * estimating the server clock offset. Race and rider updates copy fields in place, so objects that
 * callers already hold stay current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Json;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using alroVel;
using alroVel.Api;
using alroVel.Device;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.OnlineRace
{
    using alroVel.Api;
	// Operations
    public class dravivioApiOperationGetOnlineRaces : dravivioApiOperation<List<dravivioOnlineRace>>
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// -1 stands for "all races": SetUpParameters adds raceId only for ids above zero, so zero
        /// or a negative id also requests the full list.
        /// </summary>
        private int _id = -1;

        public dravivioApiOperationGetOnlineRaces(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        public dravivioApiOperationGetOnlineRaces(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }

        protected override string MethodUri
        {
            get
            {
                return "/ride/race";
            }
        }

        protected override void SetUpParameters()
        {
            if (_id > 0)
            {
                this.parameters.Add(new dravivioApiOAuthBase.QueryParameter("raceId", _id.ToString()));
            }
        }

        /// <summary>
        /// Each element of the returned JSON array becomes one race through ParseOnlineRace.
        /// </summary>
        protected override List<dravivioOnlineRace> ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, (j) => this.ParseOnlineRace(j));
        }

        private dravivioOnlineRace ParseOnlineRace(JsonObjectCollection json)
        {
            dravivioOnlineRace race = new dravivioOnlineRace();
            race.Id = dravivioJsonConvertor.GetInt(json, "id");
            race.OwnerUserName = dravivioJsonConvertor.GetString(json, "ownerusername");
            race.OwnerAvatarURL = dravivioJsonConvertor.GetString(json, "owneravatar");
            race.RouteId = dravivioJsonConvertor.GetInt(json, "trackid");

            race.StartTime = dravivioJsonConvertor.GetDateTime(json, "starttime");
            race.MaxUsersCount = dravivioJsonConvertor.GetInt(json, "maxuserscount");

            race.Name = dravivioJsonConvertor.GetString(json, "name");
            // The status is matched to the enum by name, ignoring case; on a failure the error is
            // logged and Status keeps its default value instead of the whole race being dropped.
            string status = dravivioJsonConvertor.GetString(json, "status");
            try
            {
                race.Status = (dravivioOnlineRaceStatus)Enum.Parse(typeof(dravivioOnlineRaceStatus), status, true);
            }
            catch (Exception exc)
            {
                log.Error("Cannot parse dravivioOnlineRaceStatus status:" + status, exc);
            }
            race.DeviceFilter = (dravivioOnlineRaceDeviceFilter)dravivioJsonConvertor.GetInt(json, "devicefilter");
            // Int32.MaxValue is the fallback when the key is absent and maps to a null
            // RegistrationEnd. Any other value is an offset in seconds from StartTime: with a
            // start at 18:00 and 600, registration ends at 18:10.
            var pRegEnd = dravivioJsonConvertor.GetInt(json, "registrationendlimit", Int32.MaxValue);
            if (pRegEnd == Int32.MaxValue)
            {
                race.RegistrationEnd = null;
            }
            else
            {
                race.RegistrationEnd = race.StartTime + TimeSpan.FromSeconds(pRegEnd);
            }
            race.RegistrationClosed = dravivioJsonConvertor.GetBool(json, "registrationclosed");
            race.Password = dravivioJsonConvertor.GetString(json, "password", null);

            // The `as` cast yields null when "riders" is not a JSON array.
            var jsonRiders = json["riders"] as JsonArrayCollection;
            race.Riders.AddRange(dravivioJsonConvertor.ParseList(jsonRiders, (j) => dravivioOnlineRaceFactory.ParseRider(j)));

            return race;
        }
	}
		
	// Models
	public static class dravivioOnlineRaceDeviceFilterHelper
    {
        /// <summary>
        /// Returns false for a null or mock trainer. A PowerToSpeed or SpeedToPower trainer passes
        /// only when the filter has the matching flag set, and any other control type passes
        /// whatever the filter holds. Example: a filter holding only PowerToSpeed rejects a
        /// SpeedToPower trainer.
        /// </summary>
        public static bool CheckTrainer(dravivioDeviceTrainer trainer, dravivioOnlineRaceDeviceFilter filter)
        {
            if (trainer == null || trainer.IsMock)
            {
                return false;
            }
            switch (trainer.ControlType)
            {
                case dravivioDeviceTrainerMode.PowerToSpeed:
                    return (filter & dravivioOnlineRaceDeviceFilter.PowerToSpeed) != 0 ? true : false;
                case dravivioDeviceTrainerMode.SpeedToPower:
                    return (filter & dravivioOnlineRaceDeviceFilter.SpeedToPower) != 0 ? true : false;
                default:
                    return true;
            }
        }
    }
	
    public class dravivioOnlineRaceFactory
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// The optional fields (country code, device name, avatar and career level) fall back to
        /// null when missing from the JSON.
        /// </summary>
        public static dravivioOnlineRider ParseRider(JsonObjectCollection json)
        {
            dravivioOnlineRider rider = new dravivioOnlineRider();
            rider.RaceNumber = dravivioJsonConvertor.GetInt(json, "racenumber");
            rider.UserCountryCode = dravivioJsonConvertor.GetString(json, "countrycode_standard", null);
            rider.RideTime = dravivioJsonConvertor.GetDouble(json, "ridetime");
            rider.UserId = dravivioJsonConvertor.GetInt(json, "gid");
            rider.Power = dravivioJsonConvertor.GetInt(json, "power");
            rider.HeartRate = dravivioJsonConvertor.GetInt(json, "heartrate");
            rider.Cadence = dravivioJsonConvertor.GetInt(json, "cadence");
            rider.UserName = dravivioJsonConvertor.GetString(json, "username");
            rider.Speed = dravivioJsonConvertor.GetDouble(json, "speed");
            rider.Distance = dravivioJsonConvertor.GetDouble(json, "distance");
            // Parsing goes through the converter, which accepts the wire spelling "registred". A
            // status that still fails is logged, and Status keeps its default value.
            string status = dravivioJsonConvertor.GetString(json, "status");
            try
            {
                rider.Status = dravivioOnlineRiderStatusConverter.FromJsonString(status);
            }
            catch (Exception exc)
            {
                log.Error("Cannot parse dravivioOnlineRiderStatus status:" + status, exc);
            }
            rider.DeviceName = dravivioJsonConvertor.GetString(json, "devicename", null);
            rider.UserAvatarURL = dravivioJsonConvertor.GetString(json, "avatar", null);
            rider.UserCareerLevelName = dravivioJsonConvertor.GetString(json, "careerlevel_name", null);
            return rider;
        }
    }
    
    /// <summary>
    /// Runs at most one tracked GET at a time: opGet is non-null from Synchronize until
    /// DeallocOperations unhooks the handler and clears it, and SynchronizationRunning reports
    /// exactly that.
    /// </summary>
    public class dravivioOnlineRaceListSynchronizer : dravivioSynchronizer
    {
        private dravivioOnlineRaceList _onlineRaceList;
        private dravivioApiOperationGetOnlineRaces opGet;
        private dravivioRouteOverviewCache _routeCache;
        public dravivioOnlineRaceListSynchronizer(dravivioOnlineRaceList onlineRaceList, dravivioRouteOverviewCache routeCache)
            : base(onlineRaceList)
        {
            _onlineRaceList = onlineRaceList;
            _routeCache = routeCache;
        }

        protected override void DeallocOperations()
        {
            if (opGet != null)
            {
                opGet.onFinish -= OpGet_onFinish;
                opGet = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opGet != null;
            }
        }

        /// <summary>
        /// On failure only SynchronizationFail is reported. On success the downloaded races are
        /// merged by Id into the list. Then every race in the list that still lacks a Route,
        /// whether new or not, has its route taken from one batch lookup. The list is saved, and
        /// success is reported last.
        /// </summary>
        async void OpGet_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }
            var opGetOnlineRaces = op as dravivioApiOperationGetOnlineRaces;
            List<dravivioOnlineRace> downloaded = opGetOnlineRaces.Result;

            _onlineRaceList.Update(downloaded);
            // Example: races A and B on route 5 with no Route, plus C already holding route 7,
            // give remainingRouteIds {5}.
            downloaded = _onlineRaceList.ToArray().Where(s => s.Route == null).ToList();
            int[] remainingRouteIds = downloaded.Select(s => s.RouteId).Distinct().ToArray();
            if (remainingRouteIds.Length >= 0)
            {
                // the list's cache: the one handed over is still null, since the base constructor makes the synchronizer
                var downloads = await _onlineRaceList.RouteCache.GetByIds(remainingRouteIds);
                foreach (var race in downloaded)
                {
                    // Find yields null for a route that was neither cached nor downloaded, so such
                    // a race stays without a Route until a later pass.
                    race.Route = downloads.Find(route => route.ID == race.RouteId);
                }
            }
            _onlineRaceList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        /// <summary>
        /// base.Synchronize decides whether a run may start. The operation is built without a race
        /// id, so it fetches the whole list for the list owner.
        /// </summary>
        public override bool Synchronize()
        {
            if (!base.Synchronize())
            {
                return false;
            }
            opGet = new dravivioApiOperationGetOnlineRaces(_onlineRaceList.ListOwner);
            opGet.onFinish += OpGet_onFinish;
            opGet.Start();
            return true;
        }
    }
	
    public class dravivioOnlineRaceList : dravivioSynchronizableCollection<dravivioOnlineRace>
    {
        private dravivioRouteOverviewCache _routeCache;
        public dravivioOnlineRaceList(dravivioUser owner)
            : base(owner)
        {
            // The cache is created before CreateSynchronizer is called here, so this call hands
            // the synchronizer a non-null cache.
            _routeCache = new dravivioRouteOverviewCache(owner);
            CreateSynchronizer();
        }

        public dravivioRouteOverviewCache RouteCache
        {
            get
            {
                return _routeCache;
            }
        }

        /// <summary>
        /// Saves raised by stored objects are routed to SaveWithoutSynchronization.
        /// </summary>
        protected override void storeObject_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioOnlineRaceListSynchronizer(this, _routeCache);
        }

        /// <summary>
        /// Races are matched by Id, and matched races are updated in place through
        /// dravivioOnlineRace.Update.
        /// </summary>
        public void Update(IEnumerable<dravivioOnlineRace> other)
        {
            Update(other, (r) => r.Id, (r, ro) => r.Update(ro));
        }

        /// <summary>
        /// The read lock guards internalList against concurrent writers; the first race with the id
        /// is returned.
        /// </summary>
        public dravivioOnlineRace FindById(int id)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.Find((race) => race.Id == id);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        /// <summary>
        /// The route cache is emptied together with the races, so routes from a cleared list are
        /// fetched again later.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _routeCache.Clear();
        }
    }
    
    /// <summary>
    /// The Id setter skips Set and so raises no change notice, unlike the other properties.
    /// </summary>
    public class dravivioOnlineRace : dravivioPropertyChangeNotificator
    {
        [XmlAttribute]
        [dravivioSynchronizationMark(false)]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }

        public dravivioOnlineRaceStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                Set(ref _status, value);
            }
        }

        public string OwnerUserName
        {
            get
            {
                return _ownerUserName;
            }
            set
            {
                Set(ref _ownerUserName, value);
            }
        }

        public string OwnerAvatarURL
        {
            get
            {
                return _ownerAvatarURL;
            }
            set
            {
                Set(ref _ownerAvatarURL, value);
            }
        }

        public int RouteId
        {
            get
            {
                return _routeId;
            }
            set
            {
                Set(ref _routeId, value);
            }
        }

        [dravivioSynchronizationMark(false)]
        public dravivioRouteOverview Route
        {
            get
            {
                return _route;
            }
            set
            {
                Set(ref _route, value);
            }
        }

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                Set(ref _startTime, value);
            }
        }

        public DateTime? RegistrationEnd
        {
            get
            {
                return _registrationEnd;
            }
            set
            {
                Set(ref _registrationEnd, value);
            }
        }

        public bool RegistrationClosed
        {
            get
            {
                return _registrationClosed;
            }
            set
            {
                Set(ref _registrationClosed, value);
            }
        }

        public int MaxUsersCount
        {
            get
            {
                return _maxUsersCount;
            }
            set
            {
                Set(ref _maxUsersCount, value);
            }
        }

        /// <summary>
        /// The collection instance is fixed for the race's lifetime; Update merges riders into it
        /// instead of replacing it.
        /// </summary>
        [dravivioSynchronizationMark(false)]
        public dravivioCollectionNotificator<dravivioOnlineRider> Riders
        {
            get
            {
                return _riders;
            }
        }
        public const string PROPERTY_NAME_RIDERS = "Riders";

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                Set(ref _password, value.EmptyToNull());
            }
        }

        public dravivioOnlineRaceDeviceFilter DeviceFilter
        {
            get
            {
                return _deviceFilter;
            }
            set
            {
                Set(ref _deviceFilter, value);
            }
        }

        private int _id;
        private string _name;
        private dravivioOnlineRaceStatus _status;
        private string _ownerUserName;
        private string _ownerAvatarURL;
        private int _routeId;
        private dravivioRouteOverview _route;
        private DateTime _startTime;
        private DateTime? _registrationEnd;
        private bool _registrationClosed;
        private int _maxUsersCount;
        private dravivioCollectionNotificator<dravivioOnlineRider> _riders = new dravivioCollectionNotificator<dravivioOnlineRider>();
        private string _password;
        private dravivioOnlineRaceDeviceFilter _deviceFilter;

        /// <summary>
        /// Both Finished and Closed count as over.
        /// </summary>
        public bool IsFinished()
        {
            return _status == dravivioOnlineRaceStatus.Finished || _status == dravivioOnlineRaceStatus.Closed;
        }

        public bool IsEnteringOrRunning()
        {
            return _status == dravivioOnlineRaceStatus.Entering || _status == dravivioOnlineRaceStatus.Running;
        }

        /// <summary>
        /// Returns the first rider whose UserId matches, or null.
        /// </summary>
        public dravivioOnlineRider GetRiderById(int userId)
        {
            return _riders.Where(r => r.UserId == userId).FirstOrDefault();        
        }

        public bool IsRiderRegistered(int userId)
        {
            return GetRiderById(userId) != null;
        }

        /// <summary>
        /// The lock on the race is the same lock RefreshRidersData takes. Fields are copied first,
        /// then riders are merged by UserId. An incoming Route always wins. Without one, the
        /// current Route is kept only while its ID still equals RouteId. Example: Route 5 with
        /// RouteId now 7 is cleared, so the next list synchronization fetches route 7. The Riders
        /// notice is raised after the lock is released.
        /// </summary>
        public void Update(dravivioOnlineRace other)
        {
            lock (this)
            {
                dravivioUpdateHelper.UpdateFromObject(this, other);
                Riders.Update(other.Riders, (r) => r.UserId, (r, ro) => r.Update(ro));
                if (other.Route != null)
                {
                    Route = other.Route;
                }
                else
                {
                    if (Route != null && Route.ID != RouteId)
                    {
                        Route = null;
                    }
                }
            }
            OnPropertyChanged(() => Riders);
        }
    }
    
    public class dravivioOnlineRaceManager : dravivioSynchronizationContainer
    {
        public dravivioOnlineRaceManager(dravivioUser user)
        {
            _user = user;
            _onlineRaceList = new dravivioOnlineRaceList(user);
        }

        public dravivioOnlineRace[] OnlineRaces
        {
            get { return _onlineRaceList.ToArray(); }
        }

        public bool NoOnlineRaces
        {
            get { return _onlineRaceList.Count == 0; }
        }
        public override dravivioISynchronizable[] SubSyncObjects
        {
            get { return new dravivioISynchronizable[] { _onlineRaceList }; }
        }
		
        public dravivioOnlineRace FindRaceById(int id)
        {
            return _onlineRaceList.FindById(id);
        }

        /// <summary>
        /// Asks the server for this race only. On failure, or on any result count other than one,
        /// the cached race (possibly null) is returned. A new race is added to the list, and a
        /// known one is updated in place so that existing references see the fresh data. A missing
        /// Route is then filled from the cache.
        /// </summary>
        public async Task<dravivioOnlineRace> GetFreshRace(int id)
        {
            dravivioOnlineRace existing = FindRaceById(id);

            var op = new dravivioApiOperationGetOnlineRaces(_user, id);
            await op.Start();
            if (op.Success == false || op.Result == null || op.Result.Count != 1)
            {
                return existing;
            }
            if (existing == null)
            {
                existing = op.Result[0];
                _onlineRaceList.Add(existing);
            }
            else
            {
                existing.Update(op.Result[0]);
            }
            if (existing.Route == null)
            {
                existing.Route = await _onlineRaceList.RouteCache.GetById(existing.RouteId);
            }
            return existing;
        }

        /// <summary>
        /// ThrowExceptionIfError turns a failed registration into an exception for the caller;
        /// UnregisterFromRace below works the same way.
        /// </summary>
        public async Task RegisterToRace(int raceId)
        {
            var op = new dravivioApiOperationPostOnlineRaceParticipation(_user, raceId);
            await op.Start();
            op.ThrowExceptionIfError();
        }

        public async Task UnregisterFromRace(int raceId)
        {
            var op = new dravivioApiOperationDeleteOnlineRaceParticipation(_user, raceId);
            await op.Start();
            op.ThrowExceptionIfError();
        }

        /// <summary>
        /// Requires the logged user to be a rider of the race and throws ArgumentException
        /// otherwise. The user's own data is sent, and the server's rider list comes back.
        /// </summary>
        public async Task RefreshRidersData(dravivioOnlineRace race)
        {
            Preconditions.CheckArgumentNotNull(race);
            dravivioOnlineRider myRiderData = race.GetRiderById(_user.Id);
            if (myRiderData == null)
            {
                throw new ArgumentException("race has no rider logged user id=" + _user.Id + ", raceId=" + race.Id);
            }

            var op = new dravivioApiOperationPutOnlineRaceData(_user, race.Id, myRiderData);
            await op.Start();
            // Of the failures, only the race-finished error code is rethrown; every other failure
            // returns quietly, leaving local data unchanged.
            if (op.Success == false)
            {
                if (op.ErrorCode == dravivioApiOperationPutOnlineRaceData.ERROR_CODE_RACE_FINISHED)
                {
                    op.ThrowExceptionIfError();
                }
                return;
            }
            List<dravivioOnlineRider> downRiders = op.Result;
            HashSet<int> downRiderIds = new HashSet<int>(downRiders.Select(r => r.UserId));
            HashSet<int> localRiderIds = new HashSet<int>(race.Riders.ToArray().Select(r => r.UserId));
            // A rider id that is unknown locally makes the whole race be refetched instead of
            // merged. Example: local {1,2,3} with downloaded {2,4} refetches; downloaded {1,3}
            // merges.
            if (downRiderIds.IsSubsetOf(localRiderIds) == false)
            {
                await GetFreshRace(race.Id);
                return;
            }
            lock (race)
            {
                // Only the live ride fields are merged, through UpdateRaceData, under the same
                // race lock that dravivioOnlineRace.Update uses.
                race.Riders.Update(downRiders, (r) => r.UserId, (r, ro) => r.UpdateRaceData(ro));
            }
        }

        /// <summary>
        /// Estimates the server clock minus the local clock. op.Result is already the server time at
        /// the end of the request; of the local time spent around the request, half is taken to come
        /// after it and is added back. For example, 2.0 s ahead and 0.4 s around give 2.2 s.
        /// </summary>
        public async Task<TimeSpan> GetServerTimeDiff()
        {
            var op = new dravivioApiOperationGetServerTime(_user);

            var watch = System.Diagnostics.Stopwatch.StartNew();
            await op.Start();
            watch.Stop();

            op.ThrowExceptionIfError();
            TimeSpan diff1 = op.Result - DateTime.Now;
            TimeSpan diff2 = watch.Elapsed - op.ElapsedTime;
            return diff1 + TimeSpan.FromTicks(diff2.Ticks / 2);
        }

        /// <summary>
        /// Clearing the list also empties its route cache.
        /// </summary>
        public void ClearCache()
        {
            _onlineRaceList.Clear();
        }

        private dravivioOnlineRaceList _onlineRaceList;
        private dravivioUser _user;
    }
	
    /// <summary>
    /// A plain data holder whose setters raise no change notices; dravivioOnlineRace holds these
    /// riders and merges them by UserId.
    /// </summary>
    public class dravivioOnlineRider
    {
        public int RaceNumber
        {
            get
            {
                return _raceNumber;
            }
            set
            {
                _raceNumber = value;
            }
        }
        
        [dravivioSynchronizationMark(false)]
        public int UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        
        public string UserAvatarURL
        {
            get
            {
                return _userAvatarURL;
            }
            set
            {
                _userAvatarURL = value;
            }
        }
        
        public string UserCountryCode
        {
            get
            {
                return _userCountryCode;
            }
            set
            {
                _userCountryCode = value;
            }
        }
        
        public string UserCareerLevelName
        {
            get
            {
                return _userCareerLevelName;
            }
            set
            {
                _userCareerLevelName = value;
            }
        }
        
        public dravivioOnlineRiderStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        
        public double RideTime
        {
            get
            {
                return _rideTime;
            }
            set
            {
                _rideTime = value;
            }
        }
        
        public double Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                _distance = value;
            }
        }
        
        public double Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        public int Power
        {
            get
            {
                return _power;
            }
            set
            {
                _power = value;
            }
        }
        
        public int HeartRate
        {
            get
            {
                return _heartRate;
            }
            set
            {
                _heartRate = value;
            }
        }
        
        public int Cadence
        {
            get
            {
                return _cadence;
            }
            set
            {
                _cadence = value;
            }
        }
        
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }

        int _raceNumber;
        int _userId;
        string _userName;
        string _userAvatarURL;
        string _userCountryCode;
        string _userCareerLevelName;
        dravivioOnlineRiderStatus _status;
        double _rideTime;
        double _distance;
        double _speed;
        int _power;
        int _heartRate;
        int _cadence;
        string _deviceName;

        public void Update(dravivioOnlineRider other)
        {
            dravivioUpdateHelper.UpdateFromObject(this, other);
        }
        /// <summary>
        /// Copies only the fields that change during a ride; RaceNumber, UserId, names, avatar,
        /// country, career level and device name stay untouched.
        /// </summary>
        public void UpdateRaceData(dravivioOnlineRider other)
        {
            Status = other.Status;
            RideTime = other.RideTime;
            Distance = other.Distance;
            Speed = other.Speed;
            Power = other.Power;
            HeartRate = other.HeartRate;
            Cadence = other.Cadence;
        }
    }
	
    public static class dravivioOnlineRiderStatusConverter
    {
        /// <summary>
        /// "registred" is mapped to "registered" before a case-insensitive enum parse. An unknown
        /// string makes Enum.Parse throw, and ParseRider catches that.
        /// </summary>
        public static dravivioOnlineRiderStatus FromJsonString(string str)
        {
            if (str == "registred")
            {
                str = "registered";
            }
            return (dravivioOnlineRiderStatus)Enum.Parse(typeof(dravivioOnlineRiderStatus), str, true);
        }

        /// <summary>
        /// Registered goes out as "registred". DNF and DNS keep their enum spelling, and every
        /// other status is sent lower-cased.
        /// </summary>
        public static string ToJsonString(dravivioOnlineRiderStatus status)
        {
            switch (status)
            {
                case dravivioOnlineRiderStatus.Registered:
                    return "registred";
                case dravivioOnlineRiderStatus.DNF:
                    return status.ToString();
                case dravivioOnlineRiderStatus.DNS:
                    return status.ToString();
                default:
                    return status.ToString().ToLowerInvariant();
            }
        }
    }
	
    public class dravivioRouteOverviewCache : dravivioCollectionNotificator<dravivioRouteOverview>
    {
        private dravivioUser _user;

        public dravivioRouteOverviewCache(dravivioUser user)
        {
            _user = user;
        }

        /// <summary>
        /// Duplicate ids are removed, and cached routes are collected first. When all ids are
        /// cached, nothing is downloaded. Otherwise the found ids are dropped, and the rest are
        /// requested in one operation. A null or empty download returns only the cached part.
        /// Example: ids {5,7,7} with 5 cached download [7] and return [5,7].
        /// </summary>
        public async Task<List<dravivioRouteOverview>> GetByIds(params int[] ids)
        {
            HashSet<int> remainingIds = new HashSet<int>(ids.Distinct());
            var result = this.ToList().FindAll((r) => remainingIds.Contains(r.ID));
            if (remainingIds.Count == result.Count)
            {
                return result;
            }
            remainingIds.RemoveWhere((id) => result.Find((r) => r.ID == id) != null);
            var opGetRoutes = new dravivioApiOperationRouteEnum(_user, remainingIds.ToArray());
            await opGetRoutes.Start();
            dravivioRouteOverview [] downloadeds = opGetRoutes.Result;
            if (downloadeds == null || downloadeds.Length == 0)
            {
                return result;
            }
            AddOrReplace(downloadeds);
            result.AddRange(downloadeds);
            return result;
        }

        /// <summary>
        /// Returns null when the route is neither cached nor downloaded.
        /// </summary>
        public async Task<dravivioRouteOverview> GetById(int id)
        {
            List<dravivioRouteOverview> list = await GetByIds(id);
            return list.FirstOrDefault();
        }

        /// <summary>
        /// Under the write lock, a downloaded route replaces the cached entry with the same ID or
        /// is appended, so each downloaded ID ends up held once.
        /// </summary>
        private void AddOrReplace(IEnumerable<dravivioRouteOverview> downloadeds)
        {
            rwLockList.EnterWriteLock();
            foreach (dravivioRouteOverview downloaded in downloadeds)
            {
                var index = internalList.FindIndex((r) => r.ID == downloaded.ID);
                if (index < 0)
                {
                    internalList.Add(downloaded);
                }
                else
                {
                    internalList[index] = downloaded;
                }
            }
            rwLockList.ExitWriteLock();
        }
    }
}
