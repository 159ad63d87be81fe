/*
 * Reports this machine's screen and language to the usage tracker by reading the current system,
 * culture and main-window values on every access, with nothing cached.
 */
using System.Globalization;
using System.Text;
using System.Windows;
using alroVel.Logging.GA;

namespace EvriNia.Container
{
    /// <summary>
    /// The screen and language of this machine, as the usage tracker reports them.
    /// </summary>
    public class TrackerEnvironment : ITrackerEnvironment
    {
        public string CharacterSet => Encoding.Default.WebName;
        public string LanguageCode => CultureInfo.CurrentUICulture.Name;
        public uint ScreenColorDepth => 32;
        /// <summary>
        /// The cast drops the fraction of the device-independent size.
        /// </summary>
        public uint ScreenHeight => (uint)SystemParameters.PrimaryScreenHeight;
        public uint ScreenWidth => (uint)SystemParameters.PrimaryScreenWidth;
        /// <summary>
        /// Zero while there is no application or main window, such as before the shell is shown.
        /// </summary>
        public uint ViewportHeight => (uint)(Application.Current?.MainWindow?.ActualHeight ?? 0);
        public uint ViewportWidth => (uint)(Application.Current?.MainWindow?.ActualWidth ?? 0);
    }
}
