using System;

namespace alroVel.Device.PedalData
{
    public class dravivioPedalDataParseException : Exception
    {
        public dravivioPedalDataParseException(string message) : base(message)
        {
        }
    }
}
