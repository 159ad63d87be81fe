using System;
using alroVel.Activity;
using alroVel.Training;

namespace EvriNia.Activities
{
    /// <summary>
    /// One row of the activities list: the stored activity info with its duration as a time span
    /// and its distance in km (the info keeps metres; the list and its filter's buckets are in km).
    /// </summary>
    public class dravivioActivityListItem
    {
        public dravivioActivityListItem(dravivioActivityInfo activity)
        {
            Activity = activity;
        }

        public dravivioActivityInfo Activity { get; private set; }
        public string ActivityName { get { return Activity.ActivityName; } }
        public DateTime StartTime { get { return Activity.StartTime; } }
        public TimeSpan DurationPrecise { get { return TimeSpan.FromSeconds(Activity.DurationPrecise); } }
        public float Distance { get { return Activity.Distance / 1000; } }
        public dravivioTrainingType TrainingType { get { return Activity.TrainingType; } }
    }
}
