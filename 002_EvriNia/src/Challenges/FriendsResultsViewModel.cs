using alroVel.Challenge;

namespace EvriNia.Challenges
{
    public class FriendsResultsViewModel : BaseResultsViewModel
    {
        public FriendsResultsViewModel(dravivioChallengeInfo challenge)
            : base(challenge)
        {
        }

        /// <summary>
        /// Runs after the first load and after every successful sync. Each run replaces the list
        /// with the friends' results.
        /// </summary>
        protected override void DownloadFinished(dravivioChallenge challenge)
        {
            base.DownloadFinished(challenge);
            if (Challenge == null)
                return;

            LoadResults(Challenge.FriendsResults);
        }
    }
}
