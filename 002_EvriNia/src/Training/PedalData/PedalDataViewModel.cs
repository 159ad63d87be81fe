/*
 * Drives the pedal panel for one training member: left and right power balance and the two
 * advanced pedal force plots. SetData picks the member, and its events are attached only while the
 * view model is loaded, so SetData, DoLoad and DoUnload all move the subscription. Balance samples
 * come through ValueChanged. Advanced packets come only from local users and are sent to the left
 * or right plot. IsVisible combines the show flag with the two support flags, and each of the
 * three setters announces it.
 */
using System;
using System.Diagnostics;
using alroVel;
using alroVel.Device;
using alroVel.Device.Contoller;
using alroVel.Device.PedalData;
using alroVel.Training.Member;

namespace EvriNia.Training.PedalData
{
    public class PedalDataViewModel : ViewModelBase
    {
        public const double CONTROL_WIDTH = 300d;
        private static readonly TimeSpan NON_ACTIVITY_TIMEOUT = TimeSpan.FromSeconds(5);

        private dravivioITrainingMember _member;
        private double _lastBalanceValue;
        private bool _pedalBalanceSupported;
        private bool _advancedPedalDataSupported;

        public PedalDataViewModel(PedalBalanceViewModel leftPedalBalance,
            PedalBalanceViewModel rightPedalBalance,
            AdvancedPedalDataPlotViewModel leftPedalPlot,
            AdvancedPedalDataPlotViewModel rightPedalPlot)
        {
            LeftPedalBalance = leftPedalBalance;
            RightPedalBalance = rightPedalBalance;
            LeftPedalPlot = leftPedalPlot;
            RightPedalPlot = rightPedalPlot;
        }

        private bool _showPedalData;

        /// <summary>
        /// Unlike the support flags, this setter notifies even when the value does not change.
        /// </summary>
        public bool ShowPedalData
        {
            get { return _showPedalData; }
            set
            {
                _showPedalData = value;
                NotifyOfPropertyChange(() => ShowPedalData);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool PedalBalanceSupported
        {
            get { return _pedalBalanceSupported; }
            set
            {
                if (_pedalBalanceSupported == value) return;
                _pedalBalanceSupported = value;
                NotifyOfPropertyChange(() => PedalBalanceSupported);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool AdvancedPedalDataSupported
        {
            get { return _advancedPedalDataSupported; }
            set
            {
                if (_advancedPedalDataSupported == value) return;
                _advancedPedalDataSupported = value;
                NotifyOfPropertyChange(() => AdvancedPedalDataSupported);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool IsVisible
        {
            get { return ShowPedalData && (PedalBalanceSupported || AdvancedPedalDataSupported); }
        }

        public PedalBalanceViewModel LeftPedalBalance { get; private set; }

        public PedalBalanceViewModel RightPedalBalance { get; private set; }

        public AdvancedPedalDataPlotViewModel LeftPedalPlot { get; private set; }

        public AdvancedPedalDataPlotViewModel RightPedalPlot { get; private set; }

        protected override void DoLoad()
        {
            base.DoLoad();
            MemberSubscribe();
        }

        protected override void DoUnload()
        {
            MemberUnsubscribe();
            base.DoUnload();
        }

        /// <summary>
        /// The old member is detached before the swap and the new one attached afterwards, but only
        /// while loaded. Otherwise DoLoad attaches it later. The member must not be null, because
        /// it is dereferenced to seed PedalBalanceSupported.
        /// </summary>
        public void SetData(dravivioITrainingMember member, bool showPedalData)
        {
            if (IsLoaded)
            {
                MemberUnsubscribe();
            }
            _member = member;
            ShowPedalData = showPedalData;

            PedalBalanceSupported = _member.GetLastActivityValueByAttribute(dravivioAttribute.PowerBalance) != null;
            if (IsLoaded)
            {
                MemberSubscribe();
            }
        }
        
        /// <summary>
        /// Any attribute change refreshes the balance display, using the last PowerBalance value
        /// received, which starts at 0. The support flag is set even while the panel is hidden.
        /// </summary>
        private void OnValueChanged(dravivioITrainingMember member, dravivioAttributeValue attributeValue)
        {
            var attr = attributeValue.Attribute;
            if (attr == dravivioAttribute.PowerBalance)
            {
                _lastBalanceValue = attributeValue.GetValidValue();
                PedalBalanceSupported = true;
            }

            if (!ShowPedalData) return;

            UpdatePedalBalance(_lastBalanceValue);
        }

        /// <summary>
        /// The value belongs to the right pedal and the left pedal gets the rest: 52 gives right 52
        /// and left 48. An invalid value sets both sides to NaN, which shows as "N/A".
        /// </summary>
        private void UpdatePedalBalance(double rightPedalValue)
        {
            if (!dravivioAttributeValue.IsValidValue(rightPedalValue))
            {
                InvalidatePedalBalance();
                return;
            }

            RightPedalBalance.Value = rightPedalValue;
            LeftPedalBalance.Value = 100 - rightPedalValue;
        }

        private void InvalidatePedalBalance()
        {
            LeftPedalBalance.Value = RightPedalBalance.Value = double.NaN;
        }

        private void OnAdvanceDataRecieved(dravivioDevice device, bool isLeft, dravivioPedalDataPacket packet)
        {
            // The first packet marks advanced data as supported. No code in this class sets it
            // back to false.
            AdvancedPedalDataSupported = true;
            (isLeft ? LeftPedalPlot : RightPedalPlot).SetData(packet);
        }

        private void MemberSubscribe()
        {
            if (_member == null) return;
            _member.ValueChanged += OnValueChanged;

            // Only local users raise advanced pedal packets. Other members give balance values
            // only.
            var loclaUser = _member as dravivioITrainingLocalUser;
            if (loclaUser != null)
            {
                loclaUser.OnAdvanceDataRecieved += OnAdvanceDataRecieved;
            }
        }

        private void MemberUnsubscribe()
        {
            if (_member == null) return;
            _member.ValueChanged -= OnValueChanged;

            var loclaUser = _member as dravivioITrainingLocalUser;
            if (loclaUser != null)
            {
                loclaUser.OnAdvanceDataRecieved -= OnAdvanceDataRecieved;
            }
        }

        /// <summary>
        /// Under a lock on the stopwatch, returns false and resets the stopwatch once 5 seconds or
        /// more have passed. Otherwise it returns true.
        /// </summary>
        private bool CheckStopwatch(Stopwatch sw)
        {
            lock (sw)
            {
                if (sw.Elapsed >= NON_ACTIVITY_TIMEOUT)
                {
                    sw.Reset();
                    return false;
                }
            }
            return true;
        }
    }
}
