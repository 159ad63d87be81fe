/*
 * Presents a recorded route as a virtual partner in a training profile, reading its distance,
 * altitude and position from the base member's data series, which are keyed by attribute. On each
 * training time change, once the base handler has run, it checks whether the current index plus
 * offset has passed the end of the distance series. The first time it has, the partner marks
 * itself finished and raises the finish event. From then on, the finish time reports the partner's
 * recorded duration.
 */
using System;
using System.Linq;
using alroVel.Training.Member;
using alroVel.Route.RouteRecords;
using alroVel.Training.Profile;

namespace alroVel.Training.VirtualPartner
{
    public class dravivioTrainingProfileVirtualPartner : dravivioVirtualPartnerMember, dravivioITrainingProfileMember
    {
        /// <summary>
        /// This is set once and never cleared here, so the finish event fires at most once per
        /// instance.
        /// </summary>
        bool finished=false;
        int _raceNumber = 0;
        public dravivioTrainingProfileVirtualPartner(dravivioTrainingProfile profTraining, dravivioRouteRecord partnerDef) :
            base(profTraining, partnerDef)
        {

        }

        public int RaceNumber
        {
            get { return _raceNumber; }
            set
            {
                _raceNumber = value;
                // Raises a change notification so bound views pick up the new race number.
                OnPropertyChanged("RaceNumber");
            }
        }

        public double Distance
        {
            get { return GetLastAtributeValue(dravivioAttribute.Dest); }
        }

        public double ElapsedDistance
        {
            // Returns the same value as Distance.
            get { return Distance; }
        }

        public double Altitude
        {
            get { return GetLastAtributeValue(dravivioAttribute.Top); }
        }

        public double Longitude
        {
            get { return GetLastAtributeValue(dravivioAttribute.Lon); }
        }

        public double Latitude
        {
            get { return GetLastAtributeValue(dravivioAttribute.Lat); }
        }

        public bool SkipToDistance(double distToSkip)
        {
            // validacion
            if (!IsSkipToDistanceAllowed()) return false;

            float[] arrayDest = data[dravivioAttribute.Dest];

            // calculo del tiempo que tendría el paso por distToSkip
            int iTime = arrayDest.Length - 1;
            // Picks the last sample not above the target. With distances 0, 10 and 20 and a target
            // of 15, index 2 is the first above it, so iTime becomes 1. If no sample exceeds the
            // target, the last index is kept.
            for (int i = 0; i < arrayDest.Length; i++)
            {
                if (arrayDest[i] > distToSkip)
                {
                    iTime = Math.Max(0, i - 1);
                    break;
                }
            }

            // actualizar el desfase con la diferencia entre el tiempo actual y el calculado
            int diff = iTime - (int)(timeOffset + training.ElapsedTime);
            // Shifting by the difference makes timeOffset plus elapsed time equal iTime.
            timeOffset += diff;
            
            return true;
        }

        public bool IsSkipToDistanceAllowed()
        {
            return false;
        }

        protected override void training_TrainingTimeChanged(dravivioTraining training)
        {
            base.training_TrainingTimeChanged(training);
            if (data.ContainsKey(dravivioAttribute.Dest))
            {
                int iNumData = 0;
                float[] arrayData = data[dravivioAttribute.Dest];
                // A null series counts as zero samples.
                if (arrayData != null) 
                    iNumData = arrayData.Length;
                // With 100 samples, indexes 0 to 99 are valid, so reaching 100 means the recording
                // is exhausted.
                if (timeIndex + timeOffset >= iNumData && !finished)
                {
                    finished = true;
                    CallEvent(_onFinish, this);
                }
            }
        }

        public bool InFinish
        {
            get { return finished; }
        }
        /// <summary>
        /// Subscribers are stored in a weak event wrapper rather than a plain delegate field.
        /// </summary>
        private dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish = new dravivioWeakEvent<dravivioTrainingMemberAction>();
        public event dravivioTrainingMemberAction onFinish
        {
            add
            {
                _onFinish += value;
            }
            remove
            {
                _onFinish -= value;
            }
        }

        public TimeSpan FinishTime
        {
            get
            {
                // Before the finish, zero is returned rather than a partial time.
                if (!finished) return TimeSpan.Zero;
                return PartnerInfo.Duration;
            }
        }
    }
}
