/*
 * Builds a power workout for an FTP test from a target FTP and the warm-up and cool-down lengths,
 * then hands it to the base workout training through InitializeFromWorkout. Pausing and skipping
 * are refused while the measuring segment is running.
 */
using alroVel.Properties;
using alroVel.Workout;
using System;

namespace alroVel.Training.FTPTest
{
    public class dravivioTrainingFTPTest : Workout.dravivioTrainingWorkout
    {
        public const int FTP_MAIN_SEGMENT_DURATION_IN_SEC = 20 * 60;

        public dravivioTrainingFTPTest(int targetFTP, TimeSpan warmUpDuration, TimeSpan coolDownDuration)
            : base(null)
        {
            dravivioWorkout workout = new dravivioWorkout();
            workout.Type = dravivioWorkoutType.Power;

            // Warm-up and cool-down both hold half the target. A target of 200 gives 100 W.
            workout.Segments.Add(new dravivioWorkoutSegment() { Duration = (int)warmUpDuration.TotalSeconds, Text = "FTP warmup", Value = (float)(0.5 * targetFTP) });
            // The measuring segment runs for 20 minutes at 105 % of the target, so a target of 200
            // gives 210 W.
            workout.Segments.Add(new dravivioWorkoutSegment() { Duration = FTP_MAIN_SEGMENT_DURATION_IN_SEC, Text = "FTP measuring", Value = targetFTP * 1.05f });
            workout.Segments.Add(new dravivioWorkoutSegment() { Duration = (int)coolDownDuration.TotalSeconds, Text = "FTP cooldown", Value = (float)(0.5 * targetFTP) });

            // The instruction appears when the warm-up ends and stays on screen for the length of
            // the measuring segment.
            workout.Instructions.Add(new dravivioWorkoutInstruction() { ShowTimeDuration = FTP_MAIN_SEGMENT_DURATION_IN_SEC, TimeFromStart = (int)warmUpDuration.TotalSeconds, Text = alroVel.Properties.Resources.FtpTestInstruction });

            InitializeFromWorkout(workout);
        }

        public override bool Pause()
        {
            // Segments[1] is the measuring segment, the second one added in the constructor. A
            // pause request during it returns false.
            if (this.CurrentSegment == Workout.Segments[1])
            {
                return false;
            }
            return base.Pause();
        }

        public override void SkipSegment()
        {
            // During the measuring segment the skip request is ignored.
            if (this.CurrentSegment == Workout.Segments[1])
            {
                return;
            }
            base.SkipSegment();
        }

        public override dravivioTrainingType TrainingType => dravivioTrainingType.FTPTest;
    }
}
