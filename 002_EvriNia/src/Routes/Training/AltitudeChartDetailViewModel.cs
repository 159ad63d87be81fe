/*
 * Feeds the detail altitude chart of one rider. The constructor works out in advance the distances
 * where the route's slope jumps. DoLoad subscribes to the rider's value changes and, when the
 * trainer supports gearing, to the selected bike's gear changes; DoUnload removes both. The
 * handlers may run off the UI thread, so their updates go through Execute.OnUIThread.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User.Bike;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The scrolling altitude chart of one rider: the profile around the rider's distance, the
    /// slope there, and the gear when the trainer has gears.
    /// </summary>
    public class AltitudeChartDetailViewModel : AltitudeChartBaseViewModel
    {
        private readonly dravivioTrainingProfileLocalUser _member;
        private readonly List<double> _slopeChanges = new List<double>();
        private readonly CurrentGearsViewModel _gears = new CurrentGearsViewModel();
        private dravivioGearList _bikeGears;

        /// <param name="partner">The rider is a partner riding beside the user on this computer.</param>
        public AltitudeChartDetailViewModel(dravivioRoute route, dravivioTrainingProfileLocalUser member, bool showUserName, bool partner)
            : base(route)
        {
            _member = member;
            ShowUserName = showUserName;
            // Starting at index 2 compares each point's slope with the slope before it, from point
            // 1 on. A change of 1 or more in either direction records the earlier point's
            // distance: slopes 2.0 then 3.5 add a mark, while 2.0 then 2.8 do not.
            for (int i = 2; i < Count; i++)
            {
                if (Math.Abs(GetSlope(GetSlopeDistance(i)) - GetSlope(GetSlopeDistance(i - 1))) >= 1)
                    _slopeChanges.Add(GetDistance(i - 1));
            }
        }

        public bool ShowUserName { get; private set; }

        public dravivioTrainingProfileLocalUser LocalUser => _member;

        public double LocalUserDistance => _member.Distance;

        public double LocalUserAltitude => GetAltitudeInDistance(_member.Distance);

        public double LocalUserSlope => _member.Slope;

        /// <summary>Distances where the slope changes by a percent or more.</summary>
        public IList<double> SlopeChanges => _slopeChanges;

        public CurrentGearsViewModel GearsData => _gears;

        protected override void DoLoad()
        {
            base.DoLoad();
            _member.ValueChanged += Member_ValueChanged;
            _gears.Visible = _member.User.DeviceManager.Trainer.SupportGearing;
            if (_gears.Visible)
            {
                // The gear list is kept so that DoUnload detaches from this same list, even if
                // another bike is selected in the meantime.
                _bikeGears = _member.User.Bikes.SelectedBike.Gears;
                _bikeGears.SelectedGearChanged += Gears_SelectedGearChanged;
                _gears.Update(_bikeGears);
            }
        }

        protected override void DoUnload()
        {
            _member.ValueChanged -= Member_ValueChanged;
            if (_bikeGears != null)
                _bikeGears.SelectedGearChanged -= Gears_SelectedGearChanged;
            // Clearing the list makes a second unload, or an unload after a load without gearing,
            // skip the detach.
            _bikeGears = null;
            base.DoUnload();
        }

        private void Gears_SelectedGearChanged(dravivioGear gear)
        {
            Execute.OnUIThread(() => _gears.Update(_bikeGears));
        }

        private void Member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue value)
        {
            // Only distance (Dest) updates raise a change, and they raise it only for
            // LocalUserDistance.
            if (value.Attribute == dravivioAttribute.Dest)
                Execute.OnUIThread(() => NotifyOfPropertyChange(nameof(LocalUserDistance)));
        }
    }
}
