/*
 * Extends the training member contract with route distance, GPS position, race number, finish time
 * and a finish event, and makes members disposable.
 */
using System;
using alroVel.Training.Member;

namespace alroVel.Training.Profile
{
    public interface dravivioITrainingProfileMember : dravivioITrainingMember, IDisposable
    {
        double Distance { get; }
        double ElapsedDistance { get; }
        double Altitude { get; }
        double Longitude { get; }
        double Latitude { get; }

        int RaceNumber { set; get; }

        TimeSpan FinishTime { get; }

        event dravivioTrainingMemberAction onFinish;

        /// <summary>
        /// Returns a bool; IsSkipToDistanceAllowed lets a caller check beforehand whether skipping
        /// applies.
        /// </summary>
        bool SkipToDistance( double distToSkip );
        bool IsSkipToDistanceAllowed();
    }
}
