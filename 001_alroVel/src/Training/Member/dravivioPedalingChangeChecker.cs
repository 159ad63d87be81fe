/*
 * Turns timed pedalling and not-pedalling samples into auto resume, pause and stop events. The
 * caller passes each sample's time to CheckPedaling or CheckNotPedaling. The first call after a
 * switch between the two only records when the switch happened and returns null. Later calls in
 * the same phase compare the elapsed time with the three-second pause threshold or the stop
 * timeout. CreateChange records the last event so that each kind fires once per phase. While
 * pedalling, that gives one AutoResume; while stopped, an AutoPause and later an AutoStop.
 */
using System;

namespace alroVel.Training.Member
{
    public class dravivioPedalingChangeChecker
    {
        private static readonly TimeSpan AUTOPAUSE_TIME = TimeSpan.FromSeconds(3);

        /// <summary>
        /// IsPedaling starts false, so a first CheckNotPedaling call measures from construction
        /// time instead of taking the switch branch.
        /// </summary>
        private DateTime notPedalingStartTime = DateTime.Now;
        private dravivioPedalingChangeType lastChangeType;
        private DateTime pedalingStartTime = DateTime.Now;
        private TimeSpan autoStopTime = TimeSpan.FromHours(2);

        public dravivioPedalingChangeChecker()
        {
            int autoStopSec = dravivioApplicationBackendConfig.TrainingAutoStopTime;
            // A zero or negative configured value keeps the two-hour default.
            if (autoStopSec > 0)
                autoStopTime = TimeSpan.FromSeconds(autoStopSec);
        }

        public bool IsPedaling
        {
            get;
            private set;
        }

        public dravivioPedalingChange CheckPedaling(DateTime time)
        {
            //now pedaling
            if (!IsPedaling)
            {
                IsPedaling = true;
                // Clearing the last event at each switch lets the new phase fire its own event
                // again.
                lastChangeType = dravivioPedalingChangeType.None;
                pedalingStartTime = time;
                return null;
            }

            //pedaling without changed
            if (lastChangeType == dravivioPedalingChangeType.AutoResume)
                return null;

            //resume training
            TimeSpan timeSpan = time - pedalingStartTime;
            // Example: pedalling resumes at 10:00:00. Calls before 10:00:03 return null, the first
            // call at or after it returns AutoResume, and later calls return null through the
            // guard above.
            if (timeSpan >= AUTOPAUSE_TIME)
                return CreateChange(dravivioPedalingChangeType.AutoResume);

            return null;
        }

        /// <summary>
        /// Measured in wall time from when pedalling stopped, so the stop comes while the ride is
        /// paused too. E.g. stopping at 10:00:00 gives a pause at 10:00:03 and a stop at 10:00:00
        /// plus autoStopTime.
        /// </summary>
        public dravivioPedalingChange CheckNotPedaling(DateTime time)
        {
            //now not pedaling
            if (IsPedaling)
            {
                IsPedaling = false;
                lastChangeType = dravivioPedalingChangeType.None;
                notPedalingStartTime = time;
                return null;
            }

            //notPedaling - without changed
            if (lastChangeType == dravivioPedalingChangeType.AutoStop)
                return null;

            //stop training
            TimeSpan timeSpan = time - notPedalingStartTime;
            // Stop is checked before the AutoPause guard, so a phase that has already paused can
            // still reach AutoStop.
            if (timeSpan >= autoStopTime)
                return CreateChange(dravivioPedalingChangeType.AutoStop);

            //pause training
            if (lastChangeType == dravivioPedalingChangeType.AutoPause)
                return null;

            if (timeSpan >= AUTOPAUSE_TIME)
                return CreateChange(dravivioPedalingChangeType.AutoPause);

            return null;
        }

        private dravivioPedalingChange CreateChange(dravivioPedalingChangeType changeType)
        {
            lastChangeType = changeType;
            // IsPedaling here is the current phase, so it is true for AutoResume and false for
            // pause and stop.
            return new dravivioPedalingChange(changeType, IsPedaling);
        }
    }
}
