/*
 * Runs a workout as a chain of timed segments on top of the base training clock. On each tick,
 * TrainingProgress moves to the next segment once elapsed time passes the running end time, ends
 * the training after the last segment, and shows the next due instruction. SkipSegment cuts the
 * current segment short and shifts three offsets (lastSkipMediaTime, lastSkipTime, totalSkipTime),
 * so MediaTime and instruction times stay aligned with what was skipped. SkipMediaTime announces a
 * media seek when a segment carries its own media position, when a segment is skipped, and when
 * training starts past position zero.
 */
using System;
using alroVel.IO;
using alroVel.Workout;
using System.Linq;
using alroVel.Training.Member;
using alroVel.User;

namespace alroVel.Training.Workout
{
    public class dravivioTrainingWorkout : dravivioTraining
    {
        dravivioWorkoutSegment currentSegment;
        /// <summary>
        /// End of the current segment on the training clock; ChangeSegment adds each new segment's
        /// duration to it and SkipSegment pulls it back to now.
        /// </summary>
        double currentSegmentEndTime;
        dravivioWorkout workout;

	    private dravivioWeakEvent<GenericValueAction<double>> _SkipMediaTime;
	    public event GenericValueAction<double> SkipMediaTime
	    {
		    add { _SkipMediaTime += value; }
		    remove { _SkipMediaTime -= value; }
	    }

	    private dravivioWeakEvent<GenericValueAction<dravivioWorkoutInstruction>> _ShowInstruction;
	    public event GenericValueAction<dravivioWorkoutInstruction> ShowInstruction
	    {
		    add { _ShowInstruction += value; }
		    remove { _ShowInstruction -= value; }
	    }

	    /// <summary>
	    /// Media position is piecewise linear: MediaTime = lastSkipMediaTime + ElapsedTime -
	    /// lastSkipTime, re-anchored at each skip or segment media jump; totalSkipTime holds the
	    /// skipped seconds, which are subtracted from instruction times.
	    /// </summary>
	    double lastSkipTime;
        double lastSkipMediaTime;
        double totalSkipTime;


        public delegate void SegmentSkipped();
        public event SegmentSkipped OnSegmentSkipped;

        private dravivioWorkoutInstruction[] sortedInstruction;
        private int lastInstructionIndex;

        public dravivioTrainingWorkout(dravivioWorkout workout) 
        {
            // A null workout leaves the object uninitialized, and CurrentSegment and Workout stay
            // null.
            if (workout == null)
                return;
           // Works on the object read back from the XML string, not on the argument, so
           // SkipSegment's duration edits land on that object.
           dravivioWorkout w = dravivioIOUtils.SaveXmlToString(workout).LoadXmlFromString<dravivioWorkout>();
           InitializeFromWorkout(w);
        }

	    protected void InitializeFromWorkout(dravivioWorkout workout)
        {
            this.workout = workout;
            sortedInstruction = this.workout.Instructions.OrderBy(obj => obj.TimeFromStart).ToArray();
            lastInstructionIndex = 0;
            ChangeSegment(workout.Segments[0]);
        }

        public override bool AddMember(dravivioTrainingMember memberToAdd)
        {
            // Unlike the base, this adds the member and skips the activity-duration adjustment;
            // duplicates return false and other member types throw.
            if (members.Contains(memberToAdd))
                return false;
            if (!(memberToAdd is dravivioTrainingWorkoutLocalUser))
                throw new InvalidOperationException("workout ride member has to be dravivioTrainingWorkoutLocalUser class");
            members.Add(memberToAdd);
            return true;
        }

        public virtual void SkipSegment()
        {
            if (finished || !IsStarted || IsPaused)
                return;
            var segment = CurrentSegment;
            // Example: a segment ending at 60 s is skipped at 30 s with media anchored at 0/0; the
            // remainder is 30, lastSkipMediaTime becomes 0+30-0+30 = 60 and lastSkipTime becomes
            // 30, so MediaTime reads 60 at the skip and runs on from there.
            var segmentTimeToEnd = (float)(currentSegmentEndTime - ElapsedTime);
            segment.Duration -= segmentTimeToEnd;
            // Setting the end to now makes the next tick, once elapsed time exceeds it, move to
            // the next segment.
            currentSegmentEndTime = ElapsedTime;
            lastSkipMediaTime = lastSkipMediaTime + ElapsedTime - lastSkipTime + segmentTimeToEnd;
            lastSkipTime = ElapsedTime;
            totalSkipTime += segmentTimeToEnd;

            // Instructions whose shifted time is already past are dropped without being shown.
            while (lastInstructionIndex < sortedInstruction.Length && sortedInstruction[lastInstructionIndex].TimeFromStart - totalSkipTime < ElapsedTime)   
                lastInstructionIndex++;
            
            CallEvent(_SkipMediaTime, lastSkipMediaTime);
            var handler = OnSegmentSkipped;
            if (handler != null)
                handler();
        }

        public override bool Start()
        {
          bool ret = base.Start();
          // Re-announces a non-zero starting media position once the clock runs.
          if (ret && MediaTime > 0)
          {
            CallEvent(_SkipMediaTime, MediaTime);
          }
          return ret;
        }

        public double MediaTime
        {
            get { return lastSkipMediaTime + ElapsedTime - lastSkipTime; }
        }

        private void ChangeSegment(dravivioWorkoutSegment s)
        {
            currentSegment = s;
            currentSegmentEndTime += currentSegment.Duration;

            if (s.MediaTime > 0)
            {
	            lastSkipMediaTime = s.MediaTime;
                lastSkipTime = ElapsedTime;
	            CallEvent(_SkipMediaTime, lastSkipMediaTime);
            }
        }

        protected override void TrainingProgress(double elapsedTimeDiff)
        {
            base.TrainingProgress(elapsedTimeDiff);
            if (elapsedTime > currentSegmentEndTime)
            {
                // Advances at most one segment per tick, and the last segment ends the training.
                int index = workout.Segments.IndexOf(currentSegment);
                if (index == workout.Segments.Count - 1)
                    End();
                else
                {
                    index++;
                    ChangeSegment(workout.Segments[index]);
                }
            }
			//Instructions
			if (lastInstructionIndex < sortedInstruction.Length && sortedInstruction[lastInstructionIndex].TimeFromStart - totalSkipTime < ElapsedTime)
			{
				// At most one instruction is handled per tick; it is shown only while still inside
				// its ShowTimeDuration window, otherwise it is just consumed.
				if (sortedInstruction[lastInstructionIndex].TimeFromStart - totalSkipTime + sortedInstruction[lastInstructionIndex].ShowTimeDuration > ElapsedTime)
				{
					CallEvent(_ShowInstruction, sortedInstruction[lastInstructionIndex]);
				}
				lastInstructionIndex++;
			}
        }

        public dravivioWorkout Workout
        {
            get { return workout; }
        }

        public dravivioWorkoutSegment CurrentSegment
        {
            get { return currentSegment; }
        }


        public double CurrentSegmentEndTime
        {
            get { return currentSegmentEndTime; }
        }

	    public override dravivioTrainingType TrainingType
	    {
		    get { return dravivioTrainingType.Workout; }
	    }
    }
}
