using System;
using System.Windows.Threading;

namespace EvriNia.Controls
{
    public static class DispatcherObjectExtensions
    {
        /// <summary>Runs the action now on the object's thread: directly there, else waiting for it.</summary>
        public static void InvokeImmediately(this DispatcherObject obj, Action action)
        {
            if (obj.CheckAccess())
                action();
            else
                obj.Dispatcher.Invoke(action);
        }
    }
}
