using System;

namespace alroVel
{
    /// <summary>
    /// Base of classes that raise weak events.
    /// </summary>
    public class dravivioEventRaiser
    {
        /// <summary>
        /// Raises the event with the given arguments; an event without subscribers (null) is
        /// skipped. A missing trailing argument is passed as null, so CallEvent(ev, this) fits a
        /// handler of (sender, EventArgs).
        /// </summary>
        protected void CallEvent<T>(dravivioWeakEvent<T> ev, params object[] args) where T : class
        {
            if (ev == null) return;
            int count = typeof(T).GetMethod("Invoke").GetParameters().Length;
            if (args == null) args = new object[] { null };
            if (args.Length != count)
                Array.Resize(ref args, count);
            ev.Call(args);
        }
    }
}
