using System;

namespace alroVel
{
    /// <summary>
    /// Base of the exceptions the backend throws to its callers; carries the error behind it.
    /// </summary>
    public class alroVelException : Exception
    {
        public dravivioError Error { get; private set; }

        public alroVelException(dravivioError error) : base(error?.ToString())
        {
            Error = error;
        }
    }
}
