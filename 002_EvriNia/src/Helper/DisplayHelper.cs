using System.Runtime.InteropServices;

namespace EvriNia.Helper
{
    public static class DisplayHelper
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>
        /// Keeps the display on (no screen saver, no sleep) during a training; true lets it go.
        /// </summary>
        public static void ScreenSaverEnable(bool enable)
        {
            try
            {
                SetThreadExecutionState(enable ? ES_CONTINUOUS : ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED);
            }
            catch (System.DllNotFoundException)
            {
            }
            catch (System.EntryPointNotFoundException)
            {
            }
        }
    }
}
