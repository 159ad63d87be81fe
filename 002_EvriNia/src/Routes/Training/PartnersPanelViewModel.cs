/*
 * Keeps a ranked list of panel rows, one per training member, and refreshes it from the training's
 * events. Member value changes write speed, heart rate, power and distance onto the row with the
 * same race number, and finish events stamp a finish time and delay. On each training time tick
 * the list is re-sorted, leads against the local user are recomputed, and the view is told to
 * rebind. Result snapshots are published on the tick at most every half second, or at once on
 * request, and a restart message clears finish state.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.OnlineRace;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.NetRace;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using EvriNia.Helper;
using EvriNia.Routes.Messages;
using EvriNia.Settings;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Rows are matched to members by race number, so every lookup through Single throws if a race
    /// number is missing from the list or appears twice.
    /// </summary>
    public class PartnersPanelViewModel : SubscribedViewModelBase, IHandle<RouteResultsRequestMessage>, IHandle<TrainingMessage>
    {
        /// <summary>
        /// Minimum gap in seconds between result publications triggered by time ticks; publications
        /// answering a RouteResultsRequestMessage are not throttled.
        /// </summary>
        private const double PROVISIONAL_RESULTS_UPDATE_RATE = 0.5;

        private readonly dravivioTrainingProfileLocalUser localUser;

        private List<PartnersPanelItem> _partners;

        /// <summary>
        /// Each read builds a new collection over the current list, so the view gets a snapshot;
        /// rows are shared references, so edits to a row show through, but a reorder only appears
        /// after a Members change notification.
        /// </summary>
        public ObservableCollection<PartnersPanelItem> Members => new ObservableCollection<PartnersPanelItem>(_partners);

        public string TotalMembers => $"/ {_partners.Count}";

        /// <summary>
        /// One-based rank of the local user in the current sort order; an empty list reports 1, and
        /// a list with no user row or with more than one throws from Single.
        /// </summary>
        public int CurrentPosition => _partners.Count > 0 ? _partners.IndexOf(_partners.Single(p => p.IsUser)) + 1 : 1;

        public dravivioUser User { get; private set; }

        /// <summary>
        /// Starts at MinValue so the first time tick always publishes results.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;

        public PartnersPanelViewModel(dravivioTrainingProfileLocalUser localUser, dravivioTrainingProfile training)
        {
            User = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            // SetTrainingMembers below replaces this list; it only ensures the field is not null
            // before that call.
            _partners = new List<PartnersPanelItem>();
            this.localUser = localUser;
            training.MemberAdded += ProfileTraining_MemberAdded;
            training.TrainingTimeChanged += Training_TrainingTimeChanged;

            SetTrainingMembers();

            // Handlers are attached here only for members present now; members that join later get
            // them in ProfileTraining_MemberAdded.
            foreach (dravivioITrainingMember m in training.Members)
            {
                m.ValueChanged += member_ValueChanged;
                
                (m as dravivioITrainingProfileMember).onFinish += PartnersPanelViewModelNew_onFinish;
            }
            _messenger.Subscribe(this);
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // Finished rows come first, earliest finish first, then the rest by greatest distance.
            // Example: A finished at 610 s, B at 600 s, C unfinished at 5 km, D unfinished at 7 km
            // gives B, A, D, C.
            _partners = _partners.OrderByDescending(m => m.Finished).ThenBy(m => m.FinishTime).ThenByDescending(m => m.Distance).ToList();
            // Re-reads the power-per-kg setting on each tick, so a settings change takes effect
            // without rebuilding the rows.
            _partners.ForEach(p => p.CheckPowerKg());
            // Needs exactly one user row; Single throws otherwise.
            UpdateLead(_partners.Single(p => p.IsUser));
            NotifyOfPropertyChange("Members");
            NotifyOfPropertyChange("CurrentPosition");
            // Example: last publish at 12.0 s, a tick at 12.4 s skips, a tick at 12.6 s publishes.
            if (DateTime.Now.Subtract(lastUpdate) > TimeSpan.FromSeconds(PROVISIONAL_RESULTS_UPDATE_RATE))
            {
                GetResults();
            }
        }

        public void PanelClick(PartnersPanelItem partner)
        {
            if (!partner.IsUser)
            {
                // The zoom logic gets the partner by race number; the user case passes 0 because
                // no partner is involved.
                _messenger.PublishOnUIThread(new ChangeZoomModeMessage(ZoomMode.UserAndPartner, partner.RaceNumber));
            }
            else
            {
                _messenger.PublishOnUIThread(new ChangeZoomModeMessage(ZoomMode.User, 0));
            }
        }

        private void PartnersPanelViewModelNew_onFinish(dravivioTrainingMember member)
        {
            var p = _partners.Single(m => m.RaceNumber == (member as dravivioITrainingProfileMember).RaceNumber);
            // The finish time is the training's elapsed time when the event arrives, not a time
            // carried by the member.
            p.FinishTime = TimeSpan.FromSeconds(member.Training.ElapsedTime);
            // p.Finished is only set after this block, so the search covers rows that finished
            // before this one and the first finisher gets zero delay. Example: earliest finisher
            // at 600 s and this member at 645 s gives a 45 s delay.
            if (_partners.Any(m => m.Finished))
            {
                var w = _partners.Where(m => m.Finished).OrderBy(m => m.FinishTime).First();
                p.Delay = p.FinishTime - w.FinishTime;
            }
            else
            {
                p.Delay = new TimeSpan(0);
            }
            p.Finished = true;
            NotifyOfPropertyChange("Members");
        }

        private void ProfileTraining_MemberAdded(dravivioTrainingMember member)
        {
            member.ValueChanged += member_ValueChanged;
            (member as dravivioITrainingProfileMember).onFinish += PartnersPanelViewModelNew_onFinish;

            // A joining member is never the local user, and its race number also serves as the pin
            // index. Nothing checks for an existing row with the same race number.
            _partners.Add(new PartnersPanelItem(member as dravivioITrainingProfileMember, false, (member as dravivioITrainingProfileMember).RaceNumber));
            NotifyOfPropertyChange("Members");
            NotifyOfPropertyChange("TotalMembers");
        }

        private void member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            UpdateMemberAttributeValue(member, val);
        }

        private void UpdateMemberAttributeValue(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            var p = _partners.Single(m => m.RaceNumber == (member as dravivioITrainingProfileMember).RaceNumber);
            // Only these four attributes are copied and any other is ignored. No change is raised
            // here; the view picks the values up on the next tick's Members notification.
            switch (val.Attribute)
            {
                case dravivioAttribute.Speed:
                    // Scales by 3.6, the factor from metres per second to kilometres per hour, so
                    // 10 becomes 36.
                    p.Speed = val.Value * 3.6f;
                    break;
                case dravivioAttribute.HeartRate:
                    p.HeartRate = val.Value;
                    break;
                case dravivioAttribute.Power:
                    p.Power = val.Value;
                    break;
                case dravivioAttribute.RouteDest:
                    p.Distance = val.Value;
                    break;
            }
        }

        private void SetTrainingMembers()
        {
            _partners = new List<PartnersPanelItem>();

            dravivioITrainingMember[] Members = localUser.ProfileTraining.Members.ToArray();

            for (int i = 0; i < Members.Length; i++)
            {
                // Reference equality with the local user picks out the user's row.
                bool isUser = Members[i] == localUser;
                _partners.Add(new PartnersPanelItem(Members[i] as dravivioITrainingProfileMember, isUser, (Members[i] as dravivioITrainingProfileMember).RaceNumber));
            }

            foreach (var p in _partners)
            {
                // A net race member may already have finished before the panel was built, so its
                // finished flag and ride time in seconds come from the online rider's state.
                if (p.Ancestor is dravivioINetRaceTraininMember)
                {
                    p.Finished = (p.Ancestor as dravivioINetRaceTraininMember).NetRider.Status == dravivioOnlineRiderStatus.Finished;
                    if(p.Finished)
                        p.FinishTime = TimeSpan.FromSeconds((p.Ancestor as dravivioINetRaceTraininMember).NetRider.RideTime);
                }
            }
            NotifyOfPropertyChange("Members");
            NotifyOfPropertyChange("TotalMembers");
        }

        /// <summary>
        /// Sets a distance lead against the user row for each non-user row, and a time gap as well
        /// for virtual partners in time mode; Members holds the same row references, so the changes
        /// land in _partners.
        /// </summary>
        private void UpdateLead(PartnersPanelItem user)
        {
            foreach (var partner in Members)
            {
                if (!partner.IsUser)
                {
                    // If not partner mode or !VirtualPartner
                    if (Properties.RideSettings.Default.PartnerDifference == Difference.Distance || partner.Ancestor.GetType() != typeof(dravivioTrainingProfileVirtualPartner))
                    {
                        // In distance mode a row still flagged for time display is switched back,
                        // and the view is notified.
                        if (partner.ShowTimeLoss)
                            if (Properties.RideSettings.Default.PartnerDifference == Difference.Distance)
                            {
                                partner.ShowTimeLoss = false;
                                NotifyOfPropertyChange(() => Members);
                            }
                        // A positive value means the partner is ahead. Example: partner at 5200
                        // and user at 5000 gives a lead of 200, formatted in the logged-in user's
                        // unit system.
                        partner.Lead = partner.Distance - user.Distance;
                        partner.LeadString = UnitHelper.DistanceToStringAdvanced((float)partner.Lead, User.UnitSystem, 1f);
                    }
                    else
                    {
                        // The type test is exact, so a subclass of the virtual partner type takes
                        // the distance branch instead.
                        if (!partner.ShowTimeLoss && Properties.RideSettings.Default.PartnerDifference == Difference.Time && partner.Ancestor.GetType() == typeof(dravivioTrainingProfileVirtualPartner))
                        {
                            partner.ShowTimeLoss = true;
                            NotifyOfPropertyChange("Members");
                        }

                        double distanceLead = partner.Distance - user.Distance;
                        partner.Lead = distanceLead;
                        // The gap is converted with the speed of whoever is behind: the user's
                        // when the partner leads, the partner's otherwise. Example: a gap of 200
                        // at a speed of 8 per second gives 25 seconds.
                        dravivioAttributeValue latestValue = (distanceLead > 0 ? user : partner).Ancestor.GetLastActivityValueByAttribute(dravivioAttribute.Speed);
                        if (latestValue != null)
                        {
                            double paceReference = latestValue.GetValidValue();
                            // An invalid or zero speed leaves the previous TimeLoss in place and
                            // avoids dividing by zero.
                            if (dravivioAttributeValue.IsValidValue(paceReference) && paceReference != 0)
                            {
                                double timeLeadInSeconds = distanceLead / paceReference;
                                partner.TimeLoss = TimeSpan.FromSeconds(timeLeadInSeconds);
                                partner.TimeLossString = partner.TimeLoss.ToString(@"hh\:mm\:ss");
                            }
                        }
                    }
                }
            }
        }

        private void GetResults()
        {
            List<RouteResult> results = new List<RouteResult>();
            RouteResult userResult = null;
            // Places follow the list order from the last tick's sort, so a request that arrives
            // before any tick uses construction order.
            for (int i = 0; i < _partners.Count; i++)
            {
                if (_partners[i].IsUser)
                    userResult = _partners[i].GetRouteResult(i + 1, _partners[i].Finished);
                results.Add(_partners[i].GetRouteResult(i + 1, _partners[i].Finished));
            }
            _messenger.PublishOnUIThread(new RouteResultsResponseMessage(results, userResult, localUser));
            // Stamped after every publish, including requested ones, which also postpones the next
            // tick-driven publish.
            lastUpdate = DateTime.Now;
        }



        public void Handle(RouteResultsRequestMessage message)
        {
            GetResults();
        }

        public void Handle(TrainingMessage message)
        {
            // On restart the finished flags, finish times and delays are cleared.
            if (message.MessageType == MessageType.RestartTraining)
            {
                // Rows keep their speed, distance and lead; only finish state is reset.
                foreach (var p in _partners)
                {
                    p.Finished = false;
                    p.FinishTime = TimeSpan.Zero;
                    p.Delay = TimeSpan.Zero;
                }
                NotifyOfPropertyChange("Members");
            }
        }
    }

    /// <summary>
    /// One row of the panel: copies the member's identity data once at construction and holds the
    /// live values written by the view model.
    /// </summary>
    public class PartnersPanelItem
    {
        public PartnersPanelItem(dravivioITrainingProfileMember member, bool isUser, int index)
        {
            Ancestor = member;
            Index = index;
            RaceNumber = member.RaceNumber;
            Name = member.MemberName;
            IsUser = isUser;
            AvatarUrl = member.MemberAvatarUrl;
            CountryCode = member.MemberCountryCode;
            _memberWeight = member.MemberWeight;
            // The pin image is chosen by the index argument, which callers fill with the race
            // number.
            Pin = RouteImageHelper.UserImageSource(index);

            // Time-gap display starts on only for virtual partners, and only when the partner
            // difference setting is Time.
            ShowTimeLoss = Properties.RideSettings.Default.PartnerDifference == Difference.Time && member is dravivioTrainingProfileVirtualPartner;
            CheckPowerKg();
        }

        public int Index { get; set; }
        public double HeartRate { get; set; }
        public double Speed { get; set; }

        private float _memberWeight;
        private double _power;

        public double Power
        {
            get { return _power; }
            set
            {
                _power = value;
                // Without a positive weight PowerPerKg keeps its last value. Example: power 250 at
                // weight 70 gives about 3.57.
                if (_memberWeight > 0)
                {
                    PowerPerKg = _power / _memberWeight;
                }
            }
        }

        public double PowerPerKg { get; set; }
        public double Distance { get; set; }
        public double Lead { get; set; }
        public string LeadString { get; set; }
        public TimeSpan TimeLoss { get; set; }
        public string TimeLossString { get; set; }
        public bool Finished { get; set; }
        public TimeSpan FinishTime { get; set; }
        public TimeSpan Delay { get; set; }
        public int RaceNumber { get; private set; }
        public dravivioITrainingMember Ancestor { get; private set; }
        public string Name { get; private set; }
        public string AvatarUrl { get; private set; }
        public string CountryCode { get; private set; }
        public ImageSource Pin { get; private set; }
        public bool IsUser { get; private set; }
        public bool ShowTimeLoss { get; set; }
        public bool ShowPartnerPowerKg { get; set; }

        internal void CheckPowerKg()
        {
            // Without a positive weight ShowPartnerPowerKg is left unchanged, which is false
            // unless something set it earlier.
            if (_memberWeight <= 0) return;
            ShowPartnerPowerKg = Properties.RideSettings.Default.PartnerPower;
        }

        public RouteResult GetRouteResult(int place, bool finished)
        {
            // An unfinished row reports live lead and metrics, and Convert.ToInt32 rounds heart
            // rate and power to the nearest integer with halves going to even. A finished row
            // reports its finish time and its delay behind the earliest finisher.
            if (!finished)
                return new RouteResult(place, AvatarUrl, CountryCode, Name, Lead, LeadString, Convert.ToInt32(HeartRate), Convert.ToInt32(Power), (float)Speed, true);
            else
                return new RouteResult(place, AvatarUrl, CountryCode, Name, FinishTime, Delay);
        }
    }
}
