/*
 * Temporarily makes one window topmost, then sets Topmost again on the window that was topmost
 * before it. SetTopmost first undoes any earlier transition, records that earlier window and hooks
 * the new window's Closed event, which runs Unregister.
 */
using System;
using System.Linq;
using System.Windows;

namespace EvriNia.Controls
{
    public class TemporaryTopmostTransition
    {
        private Window previous;
        private Window current;

        public TemporaryTopmostTransition() { }

        public TemporaryTopmostTransition(Window current)
        {
            SetTopmost(current);
        }       

        public void SetTopmost(Window window)
        {
            Unregister();

            // get the current hightest z-Order window
            previous = GetCurrentTopmostWindow();
            current = window;
            current.Topmost = true;
            window.Closed += this.Window_Closed;
        }

        public void Unregister()
        {
            // put the old window topmost again
            if (previous != null)
            {
                previous.Topmost = true;
                previous = null;
            }

            // remove handler
            if (current != null)
            {
                // Detaching stops a replaced window's later close from undoing a newer transition.
                current.Closed -= this.Window_Closed;
                current = null;
            }
        }

        private Window GetCurrentTopmostWindow()
        {
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.Topmost);
        }

        // put the previous window topmost again after closing the active window
        void Window_Closed(object sender, EventArgs e)
        {
            Unregister();
        }
    }
}
