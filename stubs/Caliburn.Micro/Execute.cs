// Stand-in for Caliburn.Micro (not the library's code): runs work on the UI thread, the application's dispatcher.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class Execute
    {
        /// <summary>Runs the action now when on the UI thread or when there is no application; else waits for the dispatcher to run it.</summary>
        public static void OnUIThread(this System.Action action)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
