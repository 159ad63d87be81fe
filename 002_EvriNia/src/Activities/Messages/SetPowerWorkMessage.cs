/*
 * Immutable bundle of power statistics, mixing float and double fields, whose private setters are
 * filled only by the constructor.
 */
using System;

namespace EvriNia.Activities.Messages
{
    public class SetPowerWorkMessage
    {
        public float AveragePower { get; private set; }
        public float MaximumPower { get; private set; }

        public double NormalizedPower { get; private set; }

        public float UserWeight { get; private set; }

        /// <summary>
        /// The zero-watt share appears twice: as a TimeSpan here and as a float in
        /// ZeroWattsPercent.
        /// </summary>
        public TimeSpan ZeroWattsTime { get; private set; }

        public float ZeroWattsPercent { get; private set; }

        public double Work { get; private set; }

        public double IF { get; private set; }

        public double TSS { get; private set; }

        /// <summary>
        /// Each argument maps one-to-one onto a property in declaration order, with no validation
        /// or unit conversion.
        /// </summary>
        public SetPowerWorkMessage(float avgPower, float maxPower, double normPower, float userWeight,
            TimeSpan zeroWtime, float zeroWpercent, double work, double iF, double tss)
        {
            AveragePower = avgPower;
            MaximumPower = maxPower;
            NormalizedPower = normPower;
            UserWeight = userWeight;
            ZeroWattsTime = zeroWtime;
            ZeroWattsPercent = zeroWpercent;
            Work = work;
            IF = iF;
            TSS = tss;
        }
    }
}
