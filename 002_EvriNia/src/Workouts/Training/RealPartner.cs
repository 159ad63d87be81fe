/*
 * Wraps one partner rider of a shared ride for binding. The constructor subscribes to the member's
 * ValueChanged, and each power, cadence or heart-rate reading becomes a property that raises a
 * change notification. Segment and workout times come in through UpdateSegmentWorkout, and load
 * changes go out through ChangeLoad. Until Dispose removes the handler, the member holds a
 * reference to this object and keeps updating it.
 */
using System;
using alroVel;
using alroVel.Training.Member;
using alroVel.Training.Workout;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// The second rider of a shared workout ride: his live values, his segment and workout time
    /// and his own load offset.
    /// </summary>
    public class RealPartner : PropertyChangedBase, IDisposable
    {
        private readonly dravivioTrainingWorkoutLocalUser _partner;
        private readonly CurrentSegmentWorkoutViewModel _segmentWorkout = new CurrentSegmentWorkoutViewModel();
        private double _power, _cadence, _heartRate;

        public RealPartner(dravivioTrainingWorkoutLocalUser partner, dravivioWorkoutType loadType)
        {
            // There is no null check; a null partner throws at the subscription below.
            _partner = partner;
            LoadType = loadType;
            _partner.ValueChanged += Partner_ValueChanged;
        }

        public string Name { get { return _partner.User.FullName; } }
        public dravivioWorkoutType LoadType { get; private set; }
        public CurrentSegmentWorkoutViewModel SegmentWorkout { get { return _segmentWorkout; } }
        /// <summary>
        /// Read straight from the member. Only ChangeLoad raises its notification, so a change made
        /// anywhere else does not refresh a binding.
        /// </summary>
        public float ResistanceOffset { get { return _partner.ResistanceOffset; } }
        public double Power { get { return _power; } private set { _power = value; NotifyOfPropertyChange(() => Power); } }
        public double Cadence { get { return _cadence; } private set { _cadence = value; NotifyOfPropertyChange(() => Cadence); } }
        public double HeartRate { get { return _heartRate; } private set { _heartRate = value; NotifyOfPropertyChange(() => HeartRate); } }

        private void Partner_ValueChanged(dravivioTrainingMember sender, dravivioAttributeValue value)
        {
            // Any other attribute is ignored. A repeated value still raises a notification.
            switch (value.Attribute)
            {
                case dravivioAttribute.Power: Power = value.Value; break;
                case dravivioAttribute.Cadence: Cadence = value.Value; break;
                case dravivioAttribute.HeartRate: HeartRate = value.Value; break;
            }
        }

        public void UpdateSegmentWorkout(TimeSpan segment, TimeSpan workout)
        {
            // The same view model instance is kept and only its two times are replaced, so
            // bindings to SegmentWorkout stay attached.
            _segmentWorkout.Segment = segment;
            _segmentWorkout.Workout = workout;
        }

        public void ChangeLoad(float offset)
        {
            _partner.ChangeResistanceOffset(offset);
            NotifyOfPropertyChange(() => ResistanceOffset);
        }

        public void Dispose()
        {
            _partner.ValueChanged -= Partner_ValueChanged;
        }
    }
}
