using System.Collections.Generic;
using System.Linq;
using alroVel.Activity;
using alroVel.Workout;
using Caliburn.Micro;

namespace EvriNia.Activities
{
    /// <summary>
    /// One block of a workout profile: when it starts and how long it lasts (seconds) and its
    /// target power in watts.
    /// </summary>
    public class ProfileBlock
    {
        public double Start { get; set; }
        public double Duration { get; set; }
        public double Size { get; set; }
    }

    /// <summary>
    /// The target power blocks of the workout an activity was ridden on, drawn under its graph.
    /// </summary>
    public class Profile
    {
        public dravivioWorkoutType WorkoutType { get; set; }
        public ProfileBlock[] Blocks { get; set; }

        public double MaxSize
        {
            get { return Blocks.Length == 0 ? 0 : Blocks.Max(b => b.Size); }
        }
    }

    /// <summary>
    /// Builds the profile of an activity's workout in watts for the activity's rider.
    /// </summary>
    public class ProfileFactory
    {
        private readonly dravivioWorkout _workout;
        private readonly int _ftp;
        private readonly float _weight;

        private ProfileFactory(dravivioWorkout workout, int ftp, float weight)
        {
            _workout = workout;
            _ftp = ftp;
            _weight = weight;
        }

        /// <summary>Null when the activity's workout is not on this machine.</summary>
        public static ProfileFactory CreateFromActivity(dravivioActivity activity)
        {
            var workout = IoC.Get<dravivioWorkoutManager>().GetWorkoutById(activity.IntervalId);
            if (workout == null)
                return null;
            var user = IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser;
            return new ProfileFactory(workout, user.FTP, activity.UserWeight > 0 ? activity.UserWeight : user.Weight);
        }

        public Profile Build()
        {
            var blocks = new List<ProfileBlock>();
            double start = 0;
            foreach (var segment in _workout.Segments)
            {
                blocks.Add(new ProfileBlock { Start = start, Duration = segment.Duration, Size = ToWatts(segment.Value) });
                start += segment.Duration;
            }
            return new Profile { WorkoutType = _workout.Type, Blocks = blocks.ToArray() };
        }

        private double ToWatts(float value)
        {
            switch (_workout.Type)
            {
                case dravivioWorkoutType.FTP: return value / 100.0 * _ftp;
                case dravivioWorkoutType.PowerWeight: return value * _weight;
                case dravivioWorkoutType.Slope: return 0;
                default: return value;
            }
        }
    }
}
