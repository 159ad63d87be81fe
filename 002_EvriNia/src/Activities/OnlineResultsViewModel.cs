/*
 * Shows the standings of an online race for an activity. On subscribing, the view model asks for
 * the "onlineResults" content, and a SetOnlineResultsMessage drives Handle. Handle fetches the
 * race from the backend's race manager and splits its riders into finished, DNF and DNS groups. If
 * the logged-in user is among them, it builds a separate row for that user, then sets Results to
 * the ranked list from CreateResultsList. Each property setter raises a change notification so
 * bound views refresh.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.OnlineRace;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Activities.Messages;
using EvriNia.Main;
using EvriNia.Routes.Training;

namespace EvriNia.Activities
{
    public class OnlineResultsViewModel : SubscribedViewModelBase, IHandle<SetOnlineResultsMessage>
    {
        private bool _hasUserResult;
        private RouteResult _userResult;
        private readonly dravivioOnlineRaceManager manager;
        private IEnumerable<RouteResult> _results;
        private readonly dravivioUser loggedUser;

        public bool HasUserResult
        {
            get
            {
                return _hasUserResult;
            }
            set
            {
                _hasUserResult = value;
                NotifyOfPropertyChange(nameof(HasUserResult));
            }
        }

        public RouteResult UserResult
        {
            get
            {
                return _userResult;
            }
            set
            {
                _userResult = value;
                NotifyOfPropertyChange(nameof(UserResult));
            }
        }

        public IEnumerable<RouteResult> Results
        {
            get
            {
                return _results;
            }
            set
            {
                _results = value;

                NotifyOfPropertyChange(nameof(Results));
            }
        }

        /// <summary>
        /// The race manager and logged-in user are read once from the backend at construction, so
        /// later changes to the backend's user are not picked up.
        /// </summary>
        public OnlineResultsViewModel()
        {
            var backend = IoC.Get<dravivioApplicationBackend>();
            manager = backend.OnlineRaceManager;
            loggedUser = backend.LoggedUser;
        }

        protected override void DoSubscribe()
        {
            base.DoSubscribe();
            _messenger.PublishOnUIThread(new RequestContentMessage("onlineResults"));
        }

        /// <summary>
        /// A progress indicator is shown while the race downloads and hidden once the await
        /// returns.
        /// </summary>
        public async void Handle(SetOnlineResultsMessage message)
        {
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            var race = await manager.GetFreshRace(message.Activity.NetRaceID);
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            // On a failed download only an error notification is published; Results and UserResult
            // keep whatever they held before.
            if (race == null)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtFailedToDownloadRace, null, false));
                return;
            }

            // Finishers are ordered fastest first, DNF riders farthest first, and DNS riders stay
            // in race order. These are deferred queries, so each later Any, First or ToList runs
            // them again over race.Riders.
            var finished = race.Riders.Where(r => r.Status == dravivioOnlineRiderStatus.Finished).OrderBy(r => r.RideTime);
            var dnf = race.Riders.Where(r => r.Status == dravivioOnlineRiderStatus.DNF).OrderByDescending(r => r.Distance);
            var dns = race.Riders.Where(r => r.Status == dravivioOnlineRiderStatus.DNS);

            // Riders with any other status appear in neither the list nor the user row.
            HasUserResult = finished.Any(f => f.UserId == loggedUser.Id) || dnf.Any(f => f.UserId == loggedUser.Id) || dns.Any(f => f.UserId == loggedUser.Id);

            var first = finished.FirstOrDefault();
            if (HasUserResult)
            {
                alroVel.OnlineRace.dravivioOnlineRider rider = null;
                if (finished.Any(f => f.UserId == loggedUser.Id))
                {
                    rider = finished.First(f => f.UserId == loggedUser.Id);
                }
                else if (dnf.Any(f => f.UserId == loggedUser.Id))
                {
                    rider = dnf.First(f => f.UserId == loggedUser.Id);
                }
                else if (dns.Any(f => f.UserId == loggedUser.Id))
                {
                    rider = dns.First(f => f.UserId == loggedUser.Id);
                }

                // A finisher's position is their rank among finishers, so the third fastest gets
                // 3. A DNF or DNS user gets 1. The gap is the user's RideTime minus the winner's,
                // so 3725 s against 3600 s gives 00:02:05. The gap is zero when nobody finished.
                UserResult = new RouteResult(rider.Status == dravivioOnlineRiderStatus.Finished ? finished.ToList().IndexOf(rider) + 1 : 1,
                                         rider.UserAvatarURL, rider.UserCountryCode, rider.UserName,
                                         rider.Status == dravivioOnlineRiderStatus.Finished ? TimeSpan.FromSeconds(rider.RideTime) : default(TimeSpan),
                                         first == null ? default(TimeSpan) : TimeSpan.FromSeconds(rider.RideTime - first.RideTime),
                                         rider.Status);
            }
            Results = CreateResultsList(finished, dnf, dns, first);
        }

        /// <summary>
        /// Positions run on across the three groups. Two finishers, one DNF and one DNS are
        /// numbered 1, 2, 3 and 4.
        /// </summary>
        public IEnumerable<RouteResult> CreateResultsList(IEnumerable<alroVel.OnlineRace.dravivioOnlineRider> finished,
            IEnumerable<alroVel.OnlineRace.dravivioOnlineRider> dnf, IEnumerable<alroVel.OnlineRace.dravivioOnlineRider> dns,
            alroVel.OnlineRace.dravivioOnlineRider first)
        {
            var lst = new List<RouteResult>();
            var position = 1;
            // first is null only when nobody finished, and in that case the finished loop would
            // add nothing.
            if (first != null)
            {
                var firstRideTime = first.RideTime;
                foreach (var rider in finished)
                {
                    lst.Add(new RouteResult(position++, rider.UserAvatarURL, rider.UserCountryCode, rider.UserName, TimeSpan.FromSeconds(rider.RideTime),
                        TimeSpan.FromSeconds(rider.RideTime - firstRideTime), rider.Status));
                }
            }
            // Non-finishers get zero ride time and zero gap, because their ride time does not rank
            // them.
            foreach (var rider in dnf)
            {
                lst.Add(new RouteResult(position++, rider.UserAvatarURL, rider.UserCountryCode, rider.UserName, default(TimeSpan),
                    default(TimeSpan), rider.Status));
            }
            foreach (var rider in dns)
            {
                lst.Add(new RouteResult(position++, rider.UserAvatarURL, rider.UserCountryCode, rider.UserName, default(TimeSpan),
                    default(TimeSpan), rider.Status));
            }
            return lst;
        }
    }
}
