/*
 * Shows one challenge's results as a list of ResultItem rows. The constructor subscribes to the
 * manager's download event, then either starts a download or passes an already cached challenge
 * straight to the same handler. That handler ignores other challenges' downloads, attaches to the
 * challenge's sync event and calls the virtual DownloadFinished. Each later successful sync calls
 * DownloadFinished again, so subclasses can rebuild their lists there with LoadResults, which
 * needs Challenge to be set.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using alroVel.Synchronization;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Helper;

namespace EvriNia.Challenges
{
    public class BaseResultsViewModel : SubscribedViewModelBase
    {
        protected dravivioChallenge _challenge;
        protected readonly dravivioChallengeManager manager;
        private readonly dravivioChallengeInfo _challengeInfo;

        public dravivioChallenge Challenge
        {
            get { return _challenge; }
            set
            {
                _challenge = value;
                NotifyOfPropertyChange(() => Challenge);
            }
        }

        public List<ResultItem> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                NotifyOfPropertyChange(() => Results);
            }
        }

        protected List<ResultItem> _results = new List<ResultItem>();

        public BaseResultsViewModel(dravivioChallengeInfo challenge)
        {
            manager = IoC.Get<dravivioChallengeManager>();
            _challengeInfo = challenge;
            // Subscribing before the lookup and the download request makes sure the completion of
            // the download started just below is not missed.
            manager.ChallengeDownloadFinished += new GenericValueAction<dravivioChallenge>(manager_ChallengeDownloadFinished);

            Challenge = manager.GetChallengeByID(challenge.ID);
            // Null means the challenge is not held locally, so its details arrive later through
            // the event; otherwise the handler runs synchronously with the cached object.
            if (Challenge == null)
                manager.BeginDownloadChallengeDetail(challenge.ID);
            else
                manager_ChallengeDownloadFinished(Challenge);
        }

        private void manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            // The event fires for every challenge the manager downloads, so other IDs are dropped;
            // a null value still reaches DownloadFinished, which leaves the current state as it
            // is.
            if (value != null && value.Id != _challengeInfo.ID)
                return;
            if(value != null)
                value.SynchronizationFinished += new dravivioSynchronizableFinishAction(Challenge_SynchronizationFinished);
            DownloadFinished(value);
        }
        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            if (Challenge != null)
                Challenge.SynchronizationFinished -= new dravivioSynchronizableFinishAction(Challenge_SynchronizationFinished);
        }

        protected virtual void DownloadFinished(dravivioChallenge challenge)
        {
            // A null challenge keeps the previous Challenge and its results unchanged.
            if (challenge == null)
                return;
            Challenge = challenge;
        }

        private void Challenge_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // A failed sync leaves the shown results as they were.
            if (!success) return;
            // Passes the current Challenge, which the sync has just updated, so subclasses reload
            // from that same object.
            DownloadFinished(Challenge);
        }

        /// <summary>
        /// Replaces the list with the given results, so a repeated load shows each result once. It
        /// raises a single change notification after all items are added.
        /// </summary>
        protected void LoadResults(dravivioChallengeResult[] results)
        {
            // Select throws ArgumentNullException if results is null.
            Results = results.Select(CreateResultItem).ToList();
        }

        protected ResultItem CreateResultItem(dravivioChallengeResult result)
        {
            // CountryCode becomes an absolute image URI, e.g. code "de" resolves "flags/de.png"
            // through UIImageHelper; Progress and the segment values need Challenge to be
            // non-null.
            var item = new ResultItem()
            {
                ChallengeRank = result.ChallengeRank,
                AvatarURL = result.AvatarURL,
                CountryCode = UIImageHelper.GetImageUri(string.Format("flags/{0}.png", result.CountryCode)).AbsoluteUri,
                UserName = result.UserName,
                Ranking = result.Ranking,
                Progress = _challenge.GetProgressForResult(result),
                DurationTimeSpan = result.DurationTimeSpan,
            };
            // One progress value per segment of this result, kept in the result's segment order.
            var segments = new List<float>();
            foreach(var seg in result.Segments)
                segments.Add(Challenge.GetProgressForResult(seg));
            item.Segments = segments.ToArray();

            return item;
        }
    }

    /// <summary>
    /// Plain data row for one user's result, filled only by CreateResultItem.
    /// </summary>
    public class ResultItem
    {
        public string AvatarURL { get; set; }
        public string UserName { get; set; }
        public string CountryCode { get; set; }
        public int Ranking { get; set; }
        public int ChallengeRank { get; set; }
        public System.TimeSpan DurationTimeSpan { get; set; }
        public float Progress { get; set; }
        public float[] Segments { get; set; }
    }
}
