/*
 * Exposes application settings as static properties read from three ini layers: the release file,
 * then EvriNia_debug.ini and EvriNia.ini beside the entry assembly. The static constructor opens
 * all three readers once. Each property reads its value again on every access, using its own name
 * as the key.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using EvriNia.Helper;

namespace EvriNia.Properties
{
    public class EvriNiaIni
    {
        private const string CONF_RELEASE_FILENAME = "EvriNia.Properties.EvriNia_release.ini";
        private const string CONF_DEBUG_FILENAME = "EvriNia_debug.ini";
        private const string CONF_FILENAME = "EvriNia.ini";

        private static ConfigReader _confRelease;
        private static ConfigReader _confDebug;
        private static ConfigReader _conf;
        /// <summary>
        /// The full path of EvriNia.ini in the entry assembly directory, set once in the static
        /// constructor.
        /// </summary>
        public static string ConfPath { get; private set; }

        public static string DataDir => GetValue();

        /// <summary>
        /// new Uri throws if the merged value is null or is not an absolute URI.
        /// </summary>
        public static Uri ApiUrl => new Uri(GetValue());

        public static Uri VTWeb => new Uri(GetValue());
        
        public static Uri VTMyWeb => new Uri(GetValue());

        public static string VTMap => GetValue();

        public static string UpdaterUrl => GetValue();

        public static string FirmwareServiceUrl => GetValue();

        public static string GAId => GetValue();

        public static bool UpdaterDisableStartupCheck => GetBoolValue();

        public static bool NoSplash => GetBoolValue();

        public static bool MockDeviceAsReal => GetBoolValue();

        public static string DebugHotCalibration => GetValue();

        public static bool HotKeysDisabled => GetBoolValue();

        public static int TrainingAutoStopTime => GetIntValue(defaultValue: 0);

        public static bool RouteTrainingWebDevTools => GetBoolValue();


        static EvriNiaIni()
        {
            _confRelease = new ConfigReader(CONF_RELEASE_FILENAME, true);

            string entryDir = AssemblyInfoHelper.GetEntryAssemblyDir();
            
            _confDebug = new ConfigReader(Path.Combine(entryDir, CONF_DEBUG_FILENAME), false);

            ConfPath = Path.Combine(entryDir, CONF_FILENAME);
            _conf = new ConfigReader(ConfPath, false);
        }

        /// <summary>
        /// CallerMemberName fills key with the calling property's name, so DataDir reads the key
        /// DataDir. Each layer gets the previous layer's value as its default, so a key set in
        /// EvriNia.ini wins over the debug file, which in turn wins over the release file.
        /// </summary>
        private static string GetValue([CallerMemberName] string key = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            string releaseValue = _confRelease.GetValue(key, null);
            string debugValue = _confDebug.GetValue(key, releaseValue);
            return _conf.GetValue(key, debugValue);
        }

        private static bool GetBoolValue([CallerMemberName] string key = null)
        {
            string val = GetValue(key);
            // Only the text true, in any letter case, gives true. A missing key, 1 or yes all give
            // false.
            return "true".Equals(val, StringComparison.InvariantCultureIgnoreCase);
        }

        private static int GetIntValue([CallerMemberName] string key = null, int defaultValue = 0)
        {
            string val = GetValue(key);

            int ret = defaultValue;
            int.TryParse(val, out ret);
            return ret;
        }
    }
}
