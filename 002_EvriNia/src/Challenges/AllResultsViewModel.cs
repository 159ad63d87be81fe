/*
 * Shows every rider's results for a challenge once the challenge's detail download has finished.
 */
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// All riders' results of a challenge.
    /// </summary>
    public class AllResultsViewModel : BaseResultsViewModel
    {
        public AllResultsViewModel(dravivioChallengeInfo challenge)
            : base(challenge)
        {
        }

        protected override void DownloadFinished(dravivioChallenge challenge)
        {
            base.DownloadFinished(challenge);
            // When no challenge is available after the download, no results are loaded.
            if (Challenge == null)
                return;
            LoadResults(Challenge.Results);
        }
    }
}
