using alroVel.Activity;
using System;

namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport todays lap view action.
    /// </summary>
    public class SetLapViewMessage
    {
        public int LapNumber { get; private set; }
        public dravivioActivityLap Lap { get;private set; }


        /// <summary>
        /// LapNumber is stored apart from the lap object as given; nothing here checks that they
        /// agree.
        /// </summary>
        public SetLapViewMessage(int lapNr, dravivioActivityLap lap)
        {
            LapNumber = lapNr;
            Lap = lap;
        }
    }
}
