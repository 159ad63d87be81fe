/*
 * String keys that name graph axes. Because they are const, their values are compiled into every
 * assembly that references them.
 */
namespace EvriNia.Controls.Graph
{
    public static class AxisKeys
    {
        public const string Time = "time";
        public const string Power = "power";
        public const string Speed = "speed";
        public const string Slope = "slope";
        public const string Rate = "rate";
        public const string Cadence = "cadence";
        public const string PedalBalance = "pedalBalance";
    }
}
