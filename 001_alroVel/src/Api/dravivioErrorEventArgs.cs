using System;

namespace alroVel
{
    /// <summary>
    /// Passes a failed operation's error to the handlers of a failure event.
    /// </summary>
    public class dravivioErrorEventArgs : EventArgs
    {
        public dravivioError Error { get; private set; }

        public dravivioErrorEventArgs(dravivioError error)
        {
            Error = error;
        }

        public override string ToString()
        {
            return Error?.ToString() ?? base.ToString();
        }
    }
}
