using System;

namespace EvriNia
{
    public static class EnumExtensions
    {
        /// <summary>True for a value of a [Flags] enum.</summary>
        public static bool HasFlags(Enum value)
        {
            return value.GetType().IsDefined(typeof(FlagsAttribute), false);
        }
    }
}
