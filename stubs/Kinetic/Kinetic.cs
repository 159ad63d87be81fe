// Stand-in for the Kinetic trainer SDK, which the registry does not serve. Written from the backend's
// callers: only the members they call. It encodes and decodes a simple packet layout of its own
// (little-endian fields); packets are XOR-ed with the trainer's system id, which the SDK needs.
using System;

namespace Kinetic
{
    internal static class Packet
    {
        public static byte[] Unmask(byte[] data, byte[] systemId)
        {
            var result = (byte[])data.Clone();
            if (systemId != null && systemId.Length > 0)
                for (int i = 0; i < result.Length; i++)
                    result[i] ^= systemId[i % systemId.Length];
            return result;
        }

        public static ushort U16(byte[] d, int pos)
        {
            return d.Length > pos + 1 ? (ushort)(d[pos] | d[pos + 1] << 8) : (ushort)0;
        }

        public static byte U8(byte[] d, int pos)
        {
            return d.Length > pos ? d[pos] : (byte)0;
        }
    }

    /// <summary>
    /// inRide power sensor. Power packet: power W (u16), speed in 0.01 km/h (u16), cadence (u8),
    /// state (u8), calibration result (u8), last spindown in ms (u16), pro flywheel (u8).
    /// </summary>
    public static class InRide
    {
        public enum SensorState
        {
            Indeterminate,
            Calibrating_Init,
            Calibrating_WaitingForCoast,
            Calibrating,
            Normal
        }

        public enum SensorCalibrationResult
        {
            Unknown,
            Success,
            TimeOut,
            RollDownTimeTooLow,
            RollDownTimeTooHigh,
            NoDataFromTrainer
        }

        public class PowerData
        {
            public int power;
            public double speedKPH;
            public int cadenceRPM;
            public SensorState state;
            public SensorCalibrationResult calibrationResult;
            public double lastSpindownResultTime;
            public bool proFlywheel;
        }

        public static PowerData ProcessPowerData(byte[] data, byte[] systemId)
        {
            var d = Packet.Unmask(data, systemId);
            return new PowerData
            {
                power = Packet.U16(d, 0),
                speedKPH = Packet.U16(d, 2) / 100.0,
                cadenceRPM = Packet.U8(d, 4),
                state = (SensorState)Packet.U8(d, 5),
                calibrationResult = (SensorCalibrationResult)Packet.U8(d, 6),
                lastSpindownResultTime = Packet.U16(d, 7) / 1000.0,
                proFlywheel = Packet.U8(d, 9) != 0
            };
        }

        public static byte[] StartCalibrationCommandData(byte[] systemId)
        {
            return Packet.Unmask(new byte[] { 0x01 }, systemId);
        }

        public static byte[] StopCalibrationCommandData(byte[] systemId)
        {
            return Packet.Unmask(new byte[] { 0x02 }, systemId);
        }
    }

    /// <summary>
    /// Smart control trainer. Power packet as InRide's first three fields; config packet: spindown
    /// in ms (u16), calibration state (u8), calibration threshold in 0.1 km/h (u16).
    /// </summary>
    public static class SmartControl
    {
        public enum ControlMode
        {
            ErgMode,
            FluidMode,
            BrakeMode,
            SimMode
        }

        public enum CalibrationState
        {
            NotStarted,
            WaitingForBoost,
            Calibrating,
            WaitingForReset,
            CalibrationSuccessful,
            CalibrationFailed
        }

        public class PowerData
        {
            public int power;
            public double speedKPH;
            public int cadenceRPM;
        }

        public class ConfigData
        {
            public double spindownTime;
            public CalibrationState calibrationState;
            public double calibrationThresholdKPH;
        }

        public static PowerData ProcessPowerData(byte[] data, byte[] systemId)
        {
            var d = Packet.Unmask(data, systemId);
            return new PowerData { power = Packet.U16(d, 0), speedKPH = Packet.U16(d, 2) / 100.0, cadenceRPM = Packet.U8(d, 4) };
        }

        public static ConfigData ProcessConfigData(byte[] data)
        {
            return new ConfigData
            {
                spindownTime = Packet.U16(data, 0) / 1000.0,
                calibrationState = (CalibrationState)Packet.U8(data, 2),
                calibrationThresholdKPH = Packet.U16(data, 3) / 10.0
            };
        }

        public static byte[] SetErgModeCommandData(ushort targetWatts)
        {
            return new byte[] { 0x10, (byte)targetWatts, (byte)(targetWatts >> 8) };
        }

        public static byte[] SetSimulationModeCommandData(float weightKG, float rollingCoeff, float windCoeff, float grade)
        {
            var result = new byte[] { 0x11, 0, 0, 0, 0 };
            Array.Copy(BitConverter.GetBytes(grade), 0, result, 1, 4);
            return result;
        }

        public static byte[] StartCalibrationCommandData()
        {
            return new byte[] { 0x12 };
        }

        public static byte[] StopCalibrationCommandData()
        {
            return new byte[] { 0x13 };
        }
    }
}
