/*
 * Adds the result step of an FTP test to the workout rider. Once the warm-up is over, the main
 * activity is marked as an FTP test. When the training finishes, a recording activity gets the
 * result: its power series is sliced after the first segment. The test succeeds only if the slice
 * is full length and holds at least one valid value.
 */
using System;
using System.Linq;
using alroVel.Activity;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Training.Workout;

namespace alroVel.Training.FTPTest
{
    /// <summary>
    /// Rider of an FTP test. When the test ends, the main activity gets its result: 95 % of the mean
    /// power of the 20 minute measuring segment; the test fails when that segment was not ridden
    /// to its end.
    /// </summary>
    public class dravivioTrainingFTPTestLocalUser : dravivioTrainingWorkoutLocalUser
    {
        public const double FTP_FACTOR = 0.95;

        public dravivioTrainingFTPTestLocalUser(dravivioTrainingFTPTest training, dravivioUser user, dravivioBike bike, dravivioActivityManager activityManager)
            : base(training, user, bike, activityManager)
        {
        }

        protected override void training_TrainingStarted(dravivioTraining training)
        {
            base.training_TrainingStarted(training);
            // The type is set only once the warm-up is no longer active, and only when there is a
            // main activity.
            if (mainActivity != null && !training.WarmUpActive)
                mainActivity.TrainingType = dravivioTrainingType.FTPTest;
        }

        protected override void training_TrainingFinished(dravivioTraining training)
        {
            // The result is computed only while the activity is still recording, so this check
            // comes before the base handler runs.
            if (mainActivity != null && mainActivity.State == dravivioActivityState.Recording)
                mainActivity.FTPResult = ComputeResult();
            base.training_TrainingFinished(training);
        }

        private dravivioActivityFTPResult ComputeResult()
        {
            // NewValue starts equal to the user's current FTP, so a failed test reports no change.
            var result = new dravivioActivityFTPResult { OldValue = user.FTP, NewValue = user.FTP };
            var power = mainActivity.GetTimeseries(dravivioAttribute.Power);
            // The measured window begins where the first segment ends. The duration is cast to
            // int, so any fraction is dropped.
            int start = (int)WorkoutTraining.Workout.Segments[0].Duration;
            // A missing power series gives an empty array. Take returns fewer values when the
            // series ends early, so a short ride fails the length check below.
            float[] measured = power == null ? new float[0] : power.SerializeValues
                .Skip(start).Take(dravivioTrainingFTPTest.FTP_MAIN_SEGMENT_DURATION_IN_SEC).ToArray();
            // NaN samples count toward the length but are left out of the mean.
            var valid = measured.Where(v => !float.IsNaN(v)).ToArray();
            result.Success = measured.Length >= dravivioTrainingFTPTest.FTP_MAIN_SEGMENT_DURATION_IN_SEC && valid.Length > 0;
            if (result.Success)
                result.NewValue = (int)Math.Round(valid.Average() * FTP_FACTOR);
            return result;
        }
    }
}
