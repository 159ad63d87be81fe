/*
 * Shows a race split's best times for fifteen seconds after the local rider reaches it. The splits
 * are sorted by distance, and _next points to the first split not yet reached. Each distance
 * update may advance _next by one, which shows that split and restarts the hide timer. The timer's
 * tick clears the shown split, and the Shown setter notifies the three bound properties.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.SplitResult;
using alroVel.Training.Member;
using alroVel.Training.Profile;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// In a race, shows the best times of a split point for a while after the rider passes it.
    /// Without a training (null) it shows nothing.
    /// </summary>
    public class SplitViewModel : PropertyChangedBase
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(15);

        private readonly dravivioRouteSplitResult[] _splits;
        private readonly DispatcherTimer _hideTimer = new DispatcherTimer { Interval = ShowTime };
        private int _next;
        private dravivioRouteSplitResult _shown;

        public SplitViewModel(dravivioTrainingProfile training, dravivioTrainingProfileLocalUser member)
        {
            _splits = training == null ? new dravivioRouteSplitResult[0] : training.Route.Splits.OrderBy(s => s.Distance).ToArray();
            _hideTimer.Tick += (s, e) => { _hideTimer.Stop(); Shown = null; };
            // No subscription is made without a rider or without splits, so the view stays hidden.
            if (member != null && _splits.Length > 0)
                member.ValueChanged += Member_ValueChanged;
        }

        public bool IsVisible => _shown != null;

        public string SplitName => _shown?.SplitName;

        public dravivioUserSplitResult[] Results => _shown?.UserResults;

        private dravivioRouteSplitResult Shown
        {
            set
            {
                _shown = value;
                NotifyOfPropertyChange(() => IsVisible);
                NotifyOfPropertyChange(() => SplitName);
                NotifyOfPropertyChange(() => Results);
            }
        }

        private void Member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue value)
        {
            if (value.Attribute != dravivioAttribute.Dest || _next >= _splits.Length || value.Value < _splits[_next].Distance)
                return;
            // Only one split advances per update. If a jump in distance passes two splits, the
            // second one shows on the next distance update.
            var split = _splits[_next++];
            Execute.OnUIThread(() =>
            {
                Shown = split;
                // Stopping before starting restarts the 15-second count when a new split appears
                // while another is still shown.
                _hideTimer.Stop();
                _hideTimer.Start();
            });
        }
    }
}
