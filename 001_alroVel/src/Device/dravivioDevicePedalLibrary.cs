/*
 * Maps legacy trainer enum values to trainer-type records, and wraps a trainer type together with
 * the device manager's devices to drive resistance and judge readiness. dravivioDeviceTrainer
 * picks its role in InitFromManager: a classic trainer gets a speed-to-power model, a power-meter
 * trainer uses neither that model nor a resistance device, and any other class takes the first
 * device that represents a trainer as its resistance controller. Slope, power and control-mode
 * commands are built through the command factory and run synchronously on that device, and callers
 * get false when the result is null or unsuccessful. The trainer type can be assigned once,
 * through the constructor or the setter.
 */
using System;
using System.Linq;
using alroVel.Device;
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using System.Timers;

namespace alroVel.Device
{
    /// <summary>
    /// Converts a legacy enum value in two steps: first to a numeric id, then to the trainer type
    /// with that id in the list it was given.
    /// </summary>
    [OldCode("4.2.1")]
    public class dravivioDeviceTrainerTypeConverter
    {
        dravivioTrainerType[] trainerTypes;
        /// <summary>
        /// Without an explicit list it reads all available trainer types from the backend's last
        /// instance, so that instance and its trainer manager must exist when this runs.
        /// </summary>
        public dravivioDeviceTrainerTypeConverter(dravivioTrainerType[] trainerTypes = null)
        {
            if (trainerTypes == null)
            {
                trainerTypes = dravivioApplicationBackend.LastInstance.TrainerManager.AllAvailableTrainerTypes.ToArray();
            }
            this.trainerTypes = trainerTypes;
        }
        static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        public dravivioTrainerType Convert(dravivioDeviceTrainerType oldType)
        {           
           dravivioTrainerType trainerType = null;
           int trainerId = this.ConvertToId(oldType);
            
            // Ids of 0 or less mean there is no mapping: unlisted values and several listed ones
            // give 0 and Mock gives -1, so each of these logs a warning and returns null.
            if (trainerId <= 0)
            {
                log.Warn(String.Format("Cannot convert old type: {0}", oldType));
                return null;
            }
           
           // A mapped id missing from the list logs an error and returns null; if ids are
           // duplicated, the first match wins.
           trainerType = this.trainerTypes.Where(t => t.Id == trainerId).FirstOrDefault();       
           if (trainerType == null)
            {
                log.Error(String.Format("Cannot find TrainerType by id: {0}", trainerId));
                return null;
            }
            log.Info(String.Format("Converted old type: {0} to trainer id: {1}",oldType, trainerType?.Id));
            return trainerType;
        }
        private int ConvertToId(dravivioDeviceTrainerType oldType)
        {
            // Each case returns a fixed id, and any enum value not listed falls through to 0.
            switch (oldType)
            {
                case dravivioDeviceTrainerType.PowerBeamPro: return 22;
                case dravivioDeviceTrainerType.PowerSync: return 75;
                case dravivioDeviceTrainerType.Phantom5: return 70;
                case dravivioDeviceTrainerType.Phantom3: return 72;
                case dravivioDeviceTrainerType.Hammer: return 73;
                case dravivioDeviceTrainerType.Magnus: return 74;
                case dravivioDeviceTrainerType.IC400: return 23;
                case dravivioDeviceTrainerType.IC300: return 71;
                case dravivioDeviceTrainerType.WahooKickr: return 76;
                case dravivioDeviceTrainerType.Kickr_SNAP: return 77;
                case dravivioDeviceTrainerType.PowerMeter: return 0;
                case dravivioDeviceTrainerType.ANT_FE_C: return 0;
                case dravivioDeviceTrainerType.ANT_FE_C_BRARELIO: return 0;
                case dravivioDeviceTrainerType.ANT_FE_C_ELITE: return 0;
                case dravivioDeviceTrainerType.ANT_FE_C_BCOOL: return 139;
                case dravivioDeviceTrainerType.KETTLER: return 80;
                case dravivioDeviceTrainerType.SRM_TRAINER: return 78;
                case dravivioDeviceTrainerType.Cyclus2: return 15;
                case dravivioDeviceTrainerType.TalroDor_Magneto: return 50;
                case dravivioDeviceTrainerType.TalroDor_Fluid2: return 49;
                case dravivioDeviceTrainerType.TalroDor_Wind: return 48;
                case dravivioDeviceTrainerType.Talrodor_MAG_L1: return 59;
                case dravivioDeviceTrainerType.Talrodor_MAG_L2: return 60;
                case dravivioDeviceTrainerType.Talrodor_MAG_L3: return 61;
                case dravivioDeviceTrainerType.Talrodor_MAG_L4: return 62;
                case dravivioDeviceTrainerType.Talrodor_MAG_L5: return 63;
                case dravivioDeviceTrainerType.Talrodor_JetFluid: return 64;
                case dravivioDeviceTrainerType.Talrodor_SuperMagneto_Spin: return 69;
                case dravivioDeviceTrainerType.Talrodor_SuperMagneto_Road: return 68;
                case dravivioDeviceTrainerType.Talrodor_SuperMagneto_Interval: return 66;
                case dravivioDeviceTrainerType.Talrodor_SuperMagneto_Mountain: return 67;
                case dravivioDeviceTrainerType.Kinetic_Cyclone: return 21;
                case dravivioDeviceTrainerType.Kinetic_Road_Machine: return 29;
                case dravivioDeviceTrainerType.Kinetic_RockAndRoll: return 30;
                case dravivioDeviceTrainerType.Kinetic_Magnetic_Resistance_5: return 47;
                case dravivioDeviceTrainerType.Kinetic_InRide: return 128;
                case dravivioDeviceTrainerType.UP_1_USA: return 46;
                case dravivioDeviceTrainerType.Travel_Track_Mag: return 45;
                case dravivioDeviceTrainerType.Travel_Track_Comp_Fluid: return 44;
                case dravivioDeviceTrainerType.Brarelio_Sirius_4_10: return 42;
                case dravivioDeviceTrainerType.Brarelio_Sirius_8_10: return 43;
                case dravivioDeviceTrainerType.Brarelio_Satory_4_10: return 40;
                case dravivioDeviceTrainerType.Brarelio_Satory_8_10: return 41;
                case dravivioDeviceTrainerType.Brarelio_Mag_CycleTrack_4_7: return 38;
                case dravivioDeviceTrainerType.Brarelio_Mag_CycleTrack_7_7: return 39;
                case dravivioDeviceTrainerType.Brarelio_Flow_Level_3: return 34;
                case dravivioDeviceTrainerType.Brarelio_Flow_Level_7: return 35;
                case dravivioDeviceTrainerType.Brarelio_Mag_blue_twist_3_7: return 36;
                case dravivioDeviceTrainerType.Brarelio_Mag_blue_twist_6_7: return 37;
                case dravivioDeviceTrainerType.Brarelio_Blue_Matic_4_10: return 85;
                case dravivioDeviceTrainerType.Brarelio_Blue_Matic_8_10: return 89;
                case dravivioDeviceTrainerType.Beta_Air_Flow_Turbo_Trainer: return 10;
                case dravivioDeviceTrainerType.Elite_Travel_Fluid_yellow: return 16;
                case dravivioDeviceTrainerType.Elite_Power_Fluid: return 17;
                case dravivioDeviceTrainerType.Elite_Real_Trainer: return 0;
                case dravivioDeviceTrainerType.Elite_Qubo_Fluid: return 14;
                case dravivioDeviceTrainerType.Elite_fluid_elastogel: return 13;
                case dravivioDeviceTrainerType.Elite_fluid_crono_mag_elastogel: return 12;
                case dravivioDeviceTrainerType.Ascent_Fluid: return 8;
                case dravivioDeviceTrainerType.Ascent_Magnetic_3_3: return 9;
                case dravivioDeviceTrainerType.Lemond_Pro_Wind: return 26;
                case dravivioDeviceTrainerType.Giant_Cycletron_fluid_comp: return 18;
                case dravivioDeviceTrainerType.Minoura_B60_Non_remote_2_3: return 27;
                case dravivioDeviceTrainerType.Minoura_B60_Non_remote_3_3: return 28;
                case dravivioDeviceTrainerType.Blackbourne_trackStand_3_3: return 11;
                case dravivioDeviceTrainerType.JetBlack_Mag_Turbo_3_3: return 20;
                case dravivioDeviceTrainerType.Graber_Mag_5_5: return 19;
                case dravivioDeviceTrainerType.Schwinn_Mag_5_5: return 31;
                case dravivioDeviceTrainerType.Mock: return -1;
            }
            return 0;
        }
    }
    public class dravivioDeviceTrainer  
    {
        /// <summary>
        /// Created only for classic trainers; GetPowerFromSpeed returns false while it is null.
        /// </summary>
        dravivioDeviceSpeedToPowerModel transformModel = null;
        dravivioTrainerType trainerType;
        /// <summary>
        /// Becomes true once the trainer type is assigned, after which the TrainerType setter
        /// throws.
        /// </summary>
        bool trnSet = false;    
        dravivioDeviceManager devManager;
        dravivioDevice resistanceDevice;
        /// <summary>
        /// Caches gearing support: 0 means not yet asked, 1 supported, 2 not supported.
        /// </summary>
        int gearSupportStatus = 0;
        public dravivioDeviceTrainer()
        {
        }

        public bool IsConnected
        {
            get 
            {
                return true;             
            }        
        }

        public dravivioDevice ResistanceContorollerDevice
        {
            get
            {
                return resistanceDevice;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool SupportGearing
        {
            get
            {
                // The device is queried only on the first read; later reads return the cached
                // answer, including a failure, which is never retried, and support is decided by
                // Success alone.
                if (gearSupportStatus != 0) return gearSupportStatus == 1;               
                dravivioDeviceCommand command = new dravivioDeviceCommand(dravivioDeviceCommandType.SupportGearing);
                dravivioDeviceCommandResult<bool> ret = (dravivioDeviceCommandResult<bool>)command.StartOnDeviceSynchronously(resistanceDevice, TimeSpan.Zero);                
                if (ret == null || ret.Success == false)
                {
                    gearSupportStatus = 2;
                    return false;
                }
                gearSupportStatus = 1;
                return true;
            }
        }       

        public bool GetSelectedResistanceMode(out dravivioDeviceTrainerControlMode mode)
        {
            // Set to PowerControl before the query, so callers see that value whenever false is
            // returned.
            mode = dravivioDeviceTrainerControlMode.PowerControl;
            dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode> ret = (dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>)dravivioDeviceCommandFactory.GetResistaceControlType().StartOnDeviceSynchronously(resistanceDevice,TimeSpan.Zero);
            if (ret == null || ret.Success == false) return false;
            mode = ret.ReturnedValue;
            return true;
        }

        public dravivioDeviceTrainingReadyStatus IsReadyForTraining() 
        { 
            // Having a resistance device is enough; otherwise readiness depends on the speed and
            // power devices the manager currently lists.
            if (resistanceDevice != null) return dravivioDeviceTrainingReadyStatus.OK;
            var spdDevs = this.devManager.Devices.Where(x => x.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Speed)).ToArray();
            var powDevs = this.devManager.Devices.Where(x => x.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power)).ToArray();
            // The checks run in order: a power-meter trainer with no power device reports
            // MissingPower, a trainer id in the pedal-check list with fewer than two power devices
            // reports MissingSecondPedal, any power device then gives OK, and a classic trainer
            // with no speed device reports MissingSpeed.
            if (this.trainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL && powDevs.Length == 0) return dravivioDeviceTrainingReadyStatus.MissingPower;
            if (dravivioTrainerType.PEDALS_CHECK_TRAINER_IDS.Contains(this.trainerType.Id) && powDevs.Length < 2) return dravivioDeviceTrainingReadyStatus.MissingSecondPedal;
            if (powDevs.Length > 0) return dravivioDeviceTrainingReadyStatus.OK;
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL && spdDevs.Length == 0) return dravivioDeviceTrainingReadyStatus.MissingSpeed;
            return dravivioDeviceTrainingReadyStatus.OK;
        }

        public bool SetSelectedResistanceMode(dravivioDeviceTrainerControlMode mode)
        {
            if (resistanceDevice == null) return false;
            dravivioDeviceCommandResult ret = dravivioDeviceCommandFactory.SetResistaceControlType(mode).StartOnDeviceSynchronously(resistanceDevice, TimeSpan.Zero);
            if (ret == null || ret.Success == false) return false;

            return true;
        }

        public bool GetPowerFromSpeed(double spd, out double power)
        {
            power = 0;
            if (this.transformModel == null) return false;
            power = this.transformModel.GetPowerForSpeed(spd);
            return true;
        }

        public bool SetSlope(float slope, dravivioDeviceAttributeValue speed, dravivioDeviceAttributeValue cadence)
        {
            if (resistanceDevice == null) return false;

            dravivioDeviceCommandResult ret = null;
            // Devices that accept slope commands receive the slope directly; others receive a
            // power target computed from speed, rider weight and grade.
            if (this.SupportSlopeControl)
            {
                ret = dravivioDeviceCommandFactory.SetSlope(slope).StartOnDeviceSynchronously(resistanceDevice, TimeSpan.Zero);
                if (ret == null || ret.Success == false) return false;

                return true;
            }
            float speedFL = 0;
            if (speed != null)
            {
                speedFL = (float)speed.Value;
            }
            else
            {
                // Without a speed value, a missing or invalid cadence is replaced by the device's
                // current cadence; speed is then cadence per second times circumference times gear
                // ratio, so 90 rpm with 2.1 and 2 gives 1.5 × 2.1 × 2 = 6.3.
                if (cadence == null || cadence.IsValid == false) cadence = resistanceDevice.GetCurrectValueByAttribute(dravivioAttribute.Cadence);
                if (cadence == null || cadence.IsValid == false) return false;
                speedFL = (float)((cadence.Value / 60.0) * resistanceDevice.Settings.Circumference * resistanceDevice.Settings.GearRatio);
            }
            // The slope is divided by 100 so a fraction is passed, turning 5 into 0.05; the watt
            // result is truncated to an int.
            float power = (float)alroVel.Route.dravivioRouteMath.GetWattFromSpeed(speedFL, resistanceDevice.Settings.Weight, slope / 100);
            return this.SetPower((int)power);
        }
        public bool SetPower(int power)
        {
            dravivioDeviceCommandResult ret = dravivioDeviceCommandFactory.SetPower(power).StartOnDeviceSynchronously(resistanceDevice, TimeSpan.Zero);
            if (ret == null || ret.Success == false ) return false;
            return true;
        }

        /// <summary>
        /// True only when a resistance device exists and reports support for SetSlope.
        /// </summary>
        public bool SupportSlopeControl
        {
            get
            {
                if (resistanceDevice == null) return false;
                return resistanceDevice.SupportCommandType(dravivioDeviceCommandType.SetSlope);
            }
        }
                
        /// <summary>
        /// Marks the trainer type as set before initialising, so the TrainerType setter throws on
        /// objects built this way; the parameterless constructor leaves the type assignable once.
        /// </summary>
        public dravivioDeviceTrainer(dravivioTrainerType trainerType, dravivioDeviceManager devManager)
        {
            this.trainerType = trainerType;
            this.trnSet = true;
            this.InitFromManager(devManager);
        }

        /// <summary>
        /// Reads trainerType, so the type must be set first; it clears the resistance device and
        /// chooses again from a snapshot of the manager's devices, keeping the first device that
        /// has trainer info.
        /// </summary>
        internal void InitFromManager(dravivioDeviceManager manager) 
        {
            this.devManager = manager;
            resistanceDevice = null;
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL)
            {
                this.transformModel = new dravivioDeviceSpeedToPowerModel(this.trainerType);
                return;
            }
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL) return;
            foreach (dravivioDevice d in manager.Devices.ToArray())
            {
                if (d.DeviceInfo.RepresentedTrainerInfo != null)
                {
                    resistanceDevice = d;
                    return;
                }
            }
            return;        
        }

        public dravivioTrainerType TrainerType
        {
            get { return trainerType; }
            set
            {
                if (this.trnSet) throw new InvalidOperationException("cannot rewrite Trainer Type !!!");
                this.trnSet = true;
                trainerType = value;
            }
           
        }
        [System.Xml.Serialization.XmlIgnore()]
        public bool IsMock 
        {
            get
            {
                // True only for a MOCK-class trainer while the backend config does not ask for
                // mock devices to be treated as real.
                return ((dravivioApplicationBackendConfig.MockDeviceAsReal == false) && this.trainerType.TrainerClass == dravivioTrainerTypeClass.MOCK);
            }            
        }

        public dravivioDeviceTrainerMode ControlType
        {
            get
            {
                // A resistance device that accepts power targets makes the trainer Controllable;
                // otherwise any device reporting power gives PowerToSpeed, and with neither it
                // falls back to SpeedToPower.
                if (this.resistanceDevice != null && this.resistanceDevice.SupportCommandType(dravivioDeviceCommandType.SetPower)) return dravivioDeviceTrainerMode.Controllable;
                foreach (dravivioDevice d in this.devManager.Devices)
                {
                    if (d.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power)) return dravivioDeviceTrainerMode.PowerToSpeed;
                }
                return dravivioDeviceTrainerMode.SpeedToPower;
            }
        }        
    }
}
