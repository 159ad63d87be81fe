/*
 * Immutable activity summary: date and time as strings, duration as a TimeSpan, totals and
 * averages as floats, plus an untyped view extension. Everything is set once in the constructor.
 */
using System;
using alroVel.Activity;
using alroVel.User;

namespace EvriNia.Activities.Messages
{
    public class SetSummaryMessage
    {
        public string Date { get; private set; }

        public string Time { get; private set; }

        public TimeSpan Duration { get; private set; }

        public float Distance { get; private set; }

        public float Work { get; private set; }

        public float AveragePower { get; private set; }

        public float AverageCadence { get; private set; }

        public float AverageSpeed { get; private set; }

        public float AverageHeartRate { get; private set; }

        /// <summary>
        /// Typed as object, so receivers must cast it to whatever type they expect.
        /// </summary>
        public object ViewExtension { get; private set; }

        /// <summary>
        /// Copies all ten arguments straight into properties without validation, so null strings or
        /// a null extension pass through.
        /// </summary>
        public SetSummaryMessage(string date,
            string time,
            TimeSpan duration,
            float distance,
            float work,
            float avgPower,
            float avgCadence,
            float avgSpeed,
            float avgHeartRate,
            object viewExtension)
        {
            Date = date;
            Time = time;
            Duration = duration;
            Distance = distance;
            Work = work;
            AveragePower = avgPower;
            AverageCadence = avgCadence;
            AverageSpeed = avgSpeed;
            AverageHeartRate = avgHeartRate;
            ViewExtension = viewExtension;
        }
    }
}
