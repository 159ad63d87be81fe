using System;
using System.IO;

namespace alroVel
{
    /// <summary>
    /// Settings of the backend, set by the application at start.
    /// </summary>
    public static class dravivioApplicationBackendConfig
    {
        private static DirectoryInfo dataDir;

        /// <summary>Data folder; created when first read.</summary>
        public static DirectoryInfo DataDir
        {
            get
            {
                if (dataDir == null)
                    dataDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alroVel"));
                if (!dataDir.Exists)
                    dataDir.Create();
                return dataDir;
            }
            set { dataDir = value; }
        }

        public static Uri ApiUrl { get; set; }

        /// <summary>Address of the firmware service; the service's own address when not set.</summary>
        public static string FirmwareServiceUrl { get; set; }

        public static string AppVersion { get; set; } = "1.0";

        /// <summary>Mock trainers pass the checks of a real trainer.</summary>
        public static bool MockDeviceAsReal { get; set; }

        /// <summary>Seconds without pedalling after which a training stops; 0 is off.</summary>
        public static int TrainingAutoStopTime { get; set; }
    }
}
