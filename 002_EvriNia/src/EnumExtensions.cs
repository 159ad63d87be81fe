using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriNia
{
    public static class EnumExtensions
    {
        /// <summary>True for a value of a [Flags] enum.</summary>
        public static bool HasFlags(Enum value)
        {
            return value.GetType().IsDefined(typeof(FlagsAttribute), false);
        }

        /// <summary>The attributes of type T on the enum member.</summary>
        public static IEnumerable<T> GetAttributes<T>(this Enum enumItem) where T : Attribute
        {
            var member = enumItem.GetType().GetField(enumItem.ToString());
            return member == null ? Enumerable.Empty<T>() : member.GetCustomAttributes<T>(false);
        }
    }
}
