/*
 * Sets up the three tabs of a challenge's detail page from one challenge info. The info and
 * all-results tabs are view models; the friends tab is a ready-made view. Going back is passed to
 * an injected action.
 */
using System.Windows;
using alroVel.Challenge;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Detail of a challenge: its info, all results and the friends' results, one tab each.
    /// </summary>
    public class ChallengeDetailViewModel : ViewModelBase, ICanGoBack
    {
        private readonly dravivioChallengeInfo _challengeInfo;
        private readonly InfoViewModel _info;
        private readonly AllResultsViewModel _results;
        private readonly FrameworkElement _friendsResults;

        public ChallengeDetailViewModel(dravivioChallengeInfo challengeInfo)
        {
            _challengeInfo = challengeInfo;
            _info = new InfoViewModel(challengeInfo);
            _results = new AllResultsViewModel(challengeInfo);
            // The friends tab is built directly as a view, not as a view model, and is exposed as
            // a FrameworkElement.
            _friendsResults = new FriendsResultsView(challengeInfo);
        }

        public dravivioChallengeInfo ChallengeInfo { get { return _challengeInfo; } }
        public InfoViewModel Info { get { return _info; } }
        public AllResultsViewModel Results { get { return _results; } }
        public FrameworkElement FriendsResults { get { return _friendsResults; } }

        /// <summary>
        /// Must be set before GoBack is called, because GoBack calls it without a null check.
        /// </summary>
        public GoBackAction GoBackAction { get; set; }

        public void GoBack()
        {
            GoBackAction.GoBack();
        }
    }
}
