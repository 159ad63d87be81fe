/*
 * Backs the right-hand bar shown before a route ride: it holds the route, finds a related ongoing
 * challenge, and publishes start requests on the UI thread through the inherited messenger.
 * SetData fills the route, then chooses the challenge and the registered flag. That flag changes
 * the start button text and makes StartTraining ask for confirmation before publishing.
 */
using System.Linq;
using Caliburn.Micro;
using alroVel.Challenge;
using alroVel.Route;
using EvriNia.Challenges;
using EvriNia.Controls;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingRightBarViewModel : PretrainingRightBarViewModelBase
    {
        private readonly dravivioChallengeManager _challengeManager;
        private readonly DialogService _dialogService;
        private dravivioRouteOverview _route;
        private bool _challengeRegistered;
        private dravivioChallengeInfo _challenge;

        public PretrainingRightBarViewModel(dravivioChallengeManager challengeManager, DialogService dialogService)
        {
            _challengeManager = challengeManager;
            _dialogService = dialogService;
        }

        public dravivioRouteOverview Route
        {
            get => _route;
            private set
            {
                _route = value;
                NotifyOfPropertyChange(() => Route);
            }
        }

        /// <summary>
        /// Reads the backing field, so it changes only when the ChallengeRegistered setter raises
        /// its notification.
        /// </summary>
        public string StartRaceText => _challengeRegistered ? Resources.btnStartChallenge : Resources.btnStartRace;

        /// <summary>
        /// Setting the challenge also refreshes ChallengeInfoText, which is derived from it.
        /// </summary>
        public dravivioChallengeInfo Challenge
        {
            get => _challenge;
            private set
            {
                _challenge = value;
                NotifyOfPropertyChange(() => Challenge);
                NotifyOfPropertyChange(() => ChallengeInfoText);
            }
        }

        public string ChallengeInfoText => _challenge == null ? null : string.Format(Resources.txtRouteInChallenge, _challenge.Title);

        private bool ChallengeRegistered
        {
            get => _challengeRegistered;
            set
            {
                // Skips the notification when the value is unchanged; StartRaceText is the only
                // property that depends on it.
                if (_challengeRegistered == value)
                    return;
                _challengeRegistered = value;
                NotifyOfPropertyChange(() => StartRaceText);
            }
        }

        public void StartRace()
        {
            // A race request carries true, and a plain training request carries false.
            _messenger.PublishOnUIThread(new StartRouteTrainingRequest(true));
        }

        public void StartTraining()
        {
            // While registered in a challenge, the user must confirm with Yes before a training
            // request is published; No stops here.
            if (ChallengeRegistered && !_dialogService.ShowYesNoDialog(Resources.txtRouteInChallenge + " " + Challenge.Title + ". " + Resources.txtRouteInMyChallengeTraining, Resources.txtRouteInMyChallengeTrainingTitle))
                return;
            _messenger.PublishOnUIThread(new StartRouteTrainingRequest(false));
        }

        public void ViewChallenge()
        {
            new ChallengeDetailStarter().Start(Challenge);
        }

        internal void SetData(dravivioRouteOverview route)
        {
            Route = route;
            // For local routes, the challenge lookup is skipped, so Challenge and
            // ChallengeRegistered keep whatever values they already had.
            if (route.IsLocal)
                return;
            // Ongoing challenges that have at least one segment on this route.
            var challenges = _challengeManager.ChallengeInfos.Where(c => c.Ongoing && c.Segments.Any(s => s.RouteId == route.ID)).ToArray();
            var challenge = challenges.FirstOrDefault(c => c.IsSigned);
            if (challenge != null)
            {
                ChallengeRegistered = true;
                Challenge = challenge;
            }
            else
            {
                ChallengeRegistered = false;
                // With no signed challenge, the one ending latest is shown. For example, with two
                // unsigned matches ending on different days, the later one is picked; with no
                // matches, Challenge becomes null.
                Challenge = challenges.OrderByDescending(c => c.DateTo).FirstOrDefault();
            }
        }
    }
}
