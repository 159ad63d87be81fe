/*
 * Resamples a pedal data packet into 24 evenly spaced crank angles for the polar plot, one array
 * for tangential power and one for radial power. A null or invalid packet clears both arrays,
 * which makes IsEmpty true. A single TangentialPower notification announces each update.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Collections;
using alroVel.Device.PedalData;
using System;

namespace EvriNia.Training.PedalData
{
    public class AdvancedPedalDataPlotViewModel : PropertyChangedBase
    {
        public double[] TangentialPower { get; private set; }
        public double[] RadialPower { get; private set; }
        public bool IsEmpty
        {
            get { return TangentialPower == null; }
        }
        private const int COUNT = 24;
        private const double VECTOR_SCALE = 0.05;

        public int Count { get; } = COUNT;
        public double AngleStep { get; } = 2 * Math.PI / COUNT;

        public void SetData(dravivioPedalDataPacket packet)
        {
            if (packet == null || !packet.IsValid)
            {
                TangentialPower = null;
                RadialPower = null;
            }
            else
            {
                // The packet's start angle is reduced modulo 360 and converted to radians. It
                // shifts where the packet data falls on the 24 output angles.
                var startAngleRad = MathHelper.DegToRad(packet.Info.CrankAngleStart % 360);
                TangentialPower = Interpolate(packet.TangentialPower.TransformCoeffs(32), startAngleRad);
                RadialPower = Interpolate(packet.RadialPower.TransformCoeffs(32), startAngleRad);
            }

            NotifyOfPropertyChange(() => TangentialPower);
        }

        /// <summary>
        /// Example with 32 input samples and a start of 0: stepRad is 11.25°, and output i = 2 at
        /// 30° uses samples 2 and 3 with an offset of 7.5°. When the start angle exceeds i ×
        /// AngleStep, ang is negative and so is the index given to GetCircular.
        /// </summary>
        private double[] Interpolate(double[] data, double dataStartAngle)
        {
            var res = new double[Count];

            var count = data.Length;
            var stepRad = (2 * Math.PI) / count;
            for (var i = 0; i < Count; i++)
            {
                var ang = i * AngleStep - dataStartAngle;
                var originalIdx = (int)Math.Floor(ang / stepRad);
                var origRange = ang - originalIdx * stepRad;

                res[i] = MathHelper.LinearInterpolate(0,
                    ArrayHelper.GetCircular(data, originalIdx), stepRad,
                    ArrayHelper.GetCircular(data, originalIdx + 1),
                    origRange);
            }

            return res;
        }
    }
}
