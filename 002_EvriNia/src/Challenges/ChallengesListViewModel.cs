/*
 * Shows challenges of one status in month groups for the three challenge tabs. On load it
 * subscribes to sync events, shows the cached challenges at once and starts a sync. After each
 * successful sync the months are rebuilt on the UI thread. Unloading removes the handler so a
 * hidden view stops reacting.
 */
using System.Linq;
using System.Windows;
using alroVel.Challenge;
using alroVel.Synchronization;
using Caliburn.Micro;

namespace EvriNia.Challenges
{
    /// <summary>
    /// The monthly challenges of one state (current, upcoming or ended), grouped by the month they
    /// start in; the list is synchronized when shown and rebuilt after each successful sync.
    /// </summary>
    public abstract class ChallengesListViewModel : ViewModelBase
    {
        /// <summary>
        /// Only challenges with this status are shown.
        /// </summary>
        private readonly dravivioChallengeStatus _status;
        /// <summary>
        /// Decides the month order: true puts the latest month first, as the ended tab does.
        /// </summary>
        private readonly bool _newestFirst;
        private FrameworkElement[] _months;

        protected ChallengesListViewModel(dravivioChallengeStatus status, bool newestFirst)
        {
            _status = status;
            _newestFirst = newestFirst;
        }

        private dravivioChallengeInfoList ChallengeInfos
        {
            // Resolved from the IoC container on every access, not stored.
            get { return IoC.Get<dravivioChallengeManager>().ChallengeInfos; }
        }

        public FrameworkElement[] Months
        {
            get { return _months; }
            private set
            {
                _months = value;
                // Raises a change notification so the bound view redraws the month groups.
                NotifyOfPropertyChange(() => Months);
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // The handler is attached before Synchronize, so a finish that happens during that
            // call is still received.
            ChallengeInfos.SynchronizationFinished += ChallengeInfos_SynchronizationFinished;
            // Cached challenges are shown before any sync result arrives.
            LoadMonths();
            ProgressVisible(true);
            // A false return means no sync was started, so no finish event will come to hide the
            // progress indicator.
            if (!ChallengeInfos.Synchronize())
                ProgressVisible(false);
        }

        protected override void DoUnload()
        {
            ChallengeInfos.SynchronizationFinished -= ChallengeInfos_SynchronizationFinished;
            base.DoUnload();
        }

        private void ChallengeInfos_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // The finish event may arrive on another thread, so the progress indicator and the
            // month groups are updated on the UI thread.
            Execute.OnUIThread(() =>
            {
                ProgressVisible(false);
                if (success)
                    LoadMonths();
            });
        }

        private void LoadMonths()
        {
            // Challenges are grouped by the year and month of DateFrom, so each challenge lands in
            // the month it starts.
            var months = ChallengeInfos.ToArray().Where(c => c.Status == _status)
                .GroupBy(c => new { c.DateFrom.Year, c.DateFrom.Month });
            // Year × 12 + Month orders months across years: March 2021 gives 24255 and January
            // 2022 gives 24265.
            months = _newestFirst ? months.OrderByDescending(g => g.Key.Year * 12 + g.Key.Month) : months.OrderBy(g => g.Key.Year * 12 + g.Key.Month);
            // Within one month, challenges are sorted by start date, earliest first.
            Months = months.Select(g => (FrameworkElement)new MonthlyChallengesView(g.OrderBy(c => c.DateFrom).ToArray(), g.Key.Month, g.Key.Year)).ToArray();
        }
    }

    /// <summary>
    /// Current challenges, listed with the oldest month first.
    /// </summary>
    public class CurrentChallengesViewModel : ChallengesListViewModel
    {
        public CurrentChallengesViewModel() : base(dravivioChallengeStatus.actual, false) { }
    }

    public class UpcomingChallengesViewModel : ChallengesListViewModel
    {
        /// <summary>
        /// Planned challenges, listed with the oldest month first.
        /// </summary>
        public UpcomingChallengesViewModel() : base(dravivioChallengeStatus.planned, false) { }
    }

    public class EndedChallengesViewModel : ChallengesListViewModel
    {
        /// <summary>
        /// Finished challenges are listed newest month first.
        /// </summary>
        public EndedChallengesViewModel() : base(dravivioChallengeStatus.finished, true) { }
    }
}
