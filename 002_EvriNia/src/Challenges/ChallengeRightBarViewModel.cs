/*
 * Backs a side panel for one challenge: the friends list with invitations, registration and a link
 * to the challenge web page. The constructor takes the full challenge from the manager or
 * downloads it; once it is available the model attaches to its sync event and copies its Friends,
 * and each successful sync refreshes them. Invite and Register await manager calls and publish an
 * error notification when these fail. DoUnsubscribe detaches the sync handler.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    public class ChallengeRightBarViewModel : SubscribedViewModelBase
    {
        private readonly dravivioChallengeManager _manager;
        private readonly dravivioChallengeInfo _challengeInfo;
        private readonly dravivioUser _user;
        private dravivioChallengeFriendInfo[] _friends;
        private dravivioChallenge _challenge;

        public ChallengeRightBarViewModel(dravivioChallengeInfo challengeInfo)
        {
            // The ID of this info is used in every lookup, filter, invitation and URL below.
            if (challengeInfo == null)
                throw new System.ArgumentNullException("challengeInfo");
            _challengeInfo = challengeInfo;
            _manager = IoC.Get<dravivioChallengeManager>();
            // The logged user is read once here; ShowWebSite later uses its UserName.
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            var c = _manager.GetChallengeByID(challengeInfo.ID);
            // The manager event is subscribed only when a download is needed; a cached challenge
            // goes straight to the handler.
            if (c == null)
            {
                _manager.ChallengeDownloadFinished += new GenericValueAction<dravivioChallenge>(manager_ChallengeDownloadFinished);
                _manager.BeginDownloadChallengeDetail(challengeInfo.ID);
            }
            else
                manager_ChallengeDownloadFinished(c);
        }

        public dravivioChallengeInfo Challenge { get { return _challengeInfo; } }

        public dravivioChallengeFriendInfo[] Friends
        {
            get { return _friends; }
            private set
            {
                _friends = value;
                NotifyOfPropertyChange(() => Friends);
                // NoFriends is derived from _friends, so its bindings are told to re-read along
                // with Friends.
                NotifyOfPropertyChange(() => NoFriends);
            }
        }

        public bool NoFriends
        {
            // True for both a null array and an empty one.
            get { return _friends == null || _friends.Length == 0; }
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            if (_challenge != null)
                _challenge.SynchronizationFinished -= challenge_SynchronizationFinished;
        }

        private void manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            // Skips failed downloads and downloads of other challenges.
            if (value == null || value.Id != _challengeInfo.ID)
                return;
            _challenge = value;
            _challenge.SynchronizationFinished += challenge_SynchronizationFinished;
            // Called directly with success true so Friends is filled at once, without waiting for
            // the next sync.
            challenge_SynchronizationFinished(value, true);
        }

        private void challenge_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (!success) return;

            // The sender is always the dravivioChallenge, since the handler is attached only to
            // _challenge and called directly with that object.
            dravivioChallenge c = (dravivioChallenge)syncObject;
            Friends = c.Friends;
        }

        public async void Invite(dravivioChallengeFriendInfo friend)
        {
            // Friends already invited or signed up are skipped without calling the manager.
            if (friend.IsInvited || friend.IsSigned)
                return;

            var res = await _manager.SendChallengeInvitation(_challengeInfo.ID, friend);
            if (res == true)
                ModelNotifyOfFriendsProperyChange();
            else
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtInvitationError, this));
        }

        public async void Register()
        {
            var res = await _manager.RegisterToChallenge(Challenge);
            // Bindings on Challenge are told to re-read the info object after a successful
            // registration.
            if (res)
                NotifyOfPropertyChange(() => Challenge);
            else
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtChallengeRegistrationError, this));
        }

        public void ShowWebSite()
        {
            // The URL is built from the logged user's name and this challenge's ID.
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForChallengeDetail(_user.UserName, _challengeInfo.ID));
        }

        private void ModelNotifyOfFriendsProperyChange()
        {
            // Briefly setting null and raising a change makes controls bound to Friends drop the
            // list; restoring the same array then makes them rebuild it, so each friend's changed
            // invitation state is drawn.
            var friends = _friends;
            _friends = null;
            NotifyOfPropertyChange(() => Friends);
            _friends = friends;
            NotifyOfPropertyChange(() => Friends);
        }
    }
}
