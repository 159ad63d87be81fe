/*
 * Wraps each connected display with a 1-based number for lists and finds the display that holds
 * the main window. Equality and hashing use only the device name, so a wrapper built afresh
 * matches the one from GetAll.
 */
using System.Collections.Generic;
using System.Linq;
using Screen = System.Windows.Forms.Screen;

namespace EvriNia.Helper
{
    /// <summary>
    /// A display a training window can open on; Selected is the one showing the main window.
    /// </summary>
    public class ScreenInfo
    {
        public ScreenInfo(Screen screen, int number)
        {
            Screen = screen;
            Number = number;
        }

        public Screen Screen { get; private set; }

        public int Number { get; private set; }

        public static IEnumerable<ScreenInfo> GetAll()
        {
            // Numbers follow the order of Screen.AllScreens, starting at 1. Every call builds new
            // wrappers.
            return Screen.AllScreens.Select((s, i) => new ScreenInfo(s, i + 1));
        }

        public static ScreenInfo Selected
        {
            get
            {
                var main = System.Windows.Application.Current?.MainWindow;
                var screen = main == null
                    ? Screen.PrimaryScreen
                    : Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(main).Handle);
                // With no main window the primary screen is used. If no listed display has the
                // same device name, a new wrapper numbered 1 is returned.
                return GetAll().FirstOrDefault(s => s.Equals(screen)) ?? new ScreenInfo(screen, 1);
            }
        }

        public static Screen SelectedScreen => Selected.Screen;

        private bool Equals(Screen screen) => screen != null && Screen.DeviceName == screen.DeviceName;

        public override bool Equals(object obj)
        {
            var other = obj as ScreenInfo;
            return other != null && Equals(other.Screen);
        }

        public override int GetHashCode() => Screen.DeviceName.GetHashCode();

        public override string ToString() => string.Format("{0} ({1}x{2})", Number, Screen.Bounds.Width, Screen.Bounds.Height);
    }
}
