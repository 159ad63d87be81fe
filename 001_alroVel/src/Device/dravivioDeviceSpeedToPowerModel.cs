/*
 * Turns speed into power by using the trainer type's PowerCurve as polynomial coefficients, where
 * entry i multiplies (speed × 3.6)^i. Without a curve it returns 0. Example: curve {10, 2} at
 * speed 5 gives 10 + 2·18 = 46.
 */
using System;
using alroVel.Device.Trainer;

namespace alroVel.Device
{
    public class dravivioDeviceSpeedToPowerModel
    {
        private dravivioTrainerType trainerType = null;

        public dravivioTrainerType TrainerModel { get { return trainerType; } }

        public double GetPowerForSpeed(double speed)
        {
            if (trainerType.PowerCurve == null)
                return 0;
            double res = 0;
            for (int i = 0; i< trainerType.PowerCurve.Length; i++)
                res += Math.Pow(speed * 3.6f, i) * trainerType.PowerCurve[i];
            return res;
        }

        public dravivioDeviceSpeedToPowerModel(dravivioTrainerType trainerType)
        {
            this.trainerType = trainerType;
        }

    }
}
