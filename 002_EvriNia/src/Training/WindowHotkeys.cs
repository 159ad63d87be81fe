/*
 * Maps keys to actions for one window by watching its PreviewKeyDown. A matching key runs its
 * action and marks the event handled, so controls do not also receive it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using EvriNia.Properties;
using Keys = System.Windows.Forms.Keys;

namespace EvriNia.Training
{
    /// <summary>
    /// Keys that run an action while the window has focus (unless the ini disables hot keys);
    /// disposing stops them.
    /// </summary>
    public class WindowHotkeys : IDisposable
    {
        private readonly Window _window;
        private readonly Dictionary<Keys, Action> _actions = new Dictionary<Keys, Action>();

        public WindowHotkeys(Window window)
        {
            _window = window;
            _window.PreviewKeyDown += Window_PreviewKeyDown;
        }

        public void Register(Keys key, Action action)
        {
            if (!EvriNiaIni.HotKeysDisabled)
                _actions[key] = action;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box are left to the text box.
            if (e.OriginalSource is System.Windows.Controls.TextBox)
                return;
            Action action;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The lookup uses the bare virtual-key code, so only actions registered without
            // modifier flags can match.
            if (_actions.TryGetValue((Keys)KeyInterop.VirtualKeyFromKey(key), out action))
            {
                action();
                e.Handled = true;
            }
        }

        public void Dispose()
        {
            _window.PreviewKeyDown -= Window_PreviewKeyDown;
            _actions.Clear();
        }
    }
}
