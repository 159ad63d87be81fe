using System.Linq;

namespace alroVel.Device.Trainer
{
    /// <summary>
    /// Kind of trainer the web service names in "trainerclass"; the class decides which manager
    /// and which device driver handle a trainer. One instance per name. Names this program does
    /// not know get an instance that is not available and has no interfaces.
    /// </summary>
    public class dravivioTrainerTypeClass
    {
        private static readonly dravivioTrainerTypeClassCache cache = new dravivioTrainerTypeClassCache();

        public static readonly dravivioTrainerTypeClass CLASSIC_GENERAL = Known("CLASSIC_GENERAL", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass POWERMETER_GENERAL = Known("POWERMETER_GENERAL", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass BRARELIO_SMART1 = Known("BRARELIO_SMART1", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass ELITE_SMART1 = Known("ELITE_SMART1", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass ELITE_POWER1 = Known("ELITE_POWER1", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass TALRODOR_POWERBEAM = Known("TALRODOR_POWERBEAM", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass TALRODOR_HAMMERMAGNUS = Known("TALRODOR_HAMMERMAGNUS", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass TALRODOR_PHANTOM5 = Known("TALRODOR_PHANTOM5", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass WAHOO_SMART1 = Known("WAHOO_SMART1", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass KINETIC_INRIDE = Known("KINETIC_INRIDE", dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass KINETIC_SMART = Known("KINETIC_SMART", dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass SRM_TRAINER = Known("SRM_TRAINER", dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass KETTLER_BLE = Known("KETTLER_BLE", dravivioDeviceConnectionInterface.WinBLE);
        public static readonly dravivioTrainerTypeClass KETTLER_GENERAL = Known("KETTLER_GENERAL", dravivioDeviceConnectionInterface.USB);
        public static readonly dravivioTrainerTypeClass CYCLUS2_GENERAL = Known("CYCLUS2_GENERAL", dravivioDeviceConnectionInterface.IP);
        public static readonly dravivioTrainerTypeClass MOCK = Known("MOCK", dravivioDeviceConnectionInterface.Unspecified);

        private dravivioTrainerTypeClass(string name, bool isAvailable, dravivioDeviceConnectionInterface[] interfaces)
        {
            Name = name;
            IsAvailable = isAvailable;
            Interfaces = interfaces;
        }

        public string Name { get; private set; }

        /// <summary>
        /// False for a class this program has no driver for; such trainers are not offered.
        /// </summary>
        public bool IsAvailable { get; private set; }

        public dravivioDeviceConnectionInterface[] Interfaces { get; private set; }

        private static dravivioTrainerTypeClass Known(string name, params dravivioDeviceConnectionInterface[] interfaces)
        {
            return cache.GetOrAdd(name, n => new dravivioTrainerTypeClass(n, true, interfaces));
        }

        public static dravivioTrainerTypeClass GetOrAdd(string name)
        {
            if (name == null)
                return null;
            return cache.GetOrAdd(name, n => new dravivioTrainerTypeClass(n, false, new dravivioDeviceConnectionInterface[0]));
        }

        /// <summary>
        /// Trainers without a controllable unit: the rider picks speed or power sensors instead of
        /// one trainer device.
        /// </summary>
        public static bool IsSensorsBasedTrainerClass(dravivioTrainerTypeClass trainerClass)
        {
            return new[] { CLASSIC_GENERAL, POWERMETER_GENERAL }.Contains(trainerClass);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
