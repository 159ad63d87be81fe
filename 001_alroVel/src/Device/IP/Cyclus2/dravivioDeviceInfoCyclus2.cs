/*
 * Holds the settings of a Cyclus2 trainer: the real front and rear counts and the crank length, on
 * top of the IP device settings. CreateNewDevice returns a remote-control device that reports
 * cadence, heart rate, power and speed. Its default crank and counts match those of
 * dravivioCyclus2RealSet. The Cyclus2 device copies these values into its real set on every
 * routine tick.
 */
using alroVel.Device.Trainer;
using System.Collections.Generic;

namespace alroVel.Device.IP.Cyclus2
{
    public class dravivioDeviceInfoCyclus2 : dravivioDeviceIPInfo
    {
        public int RealFrontCount { get; set; }

        public int RealRearCount { get; set; }

        public double Crank { get; set; }
        public static dravivioDeviceInfoCyclus2 CreateNewDevice()
        {
            dravivioDeviceInfoCyclus2 ret = new dravivioDeviceInfoCyclus2();
            ret.IPAddress = "192.168.0.1";
            ret.IsRemoteControl = true;
            ret.SupportedAttributes.AddRange(new dravivioAttribute[] 
            {
                dravivioAttribute.Cadence,
                dravivioAttribute.HeartRate,
                dravivioAttribute.Power,
                dravivioAttribute.Speed
            });
            ret.Crank = 0.1725;
            ret.RealFrontCount = 53;
            // Also sets the real sprocket to 12. These defaults match the initial values in
            // dravivioCyclus2RealSet.
            ret.representedTrainerInfo = new dravivioTrainerType() { TrainerClass = dravivioTrainerTypeClass.CYCLUS2_GENERAL, Name = "Cyclus2", Brand = "Cyclus2", Id = 15}; ret.RealRearCount = 12;
            return ret;
        }
    }
}
