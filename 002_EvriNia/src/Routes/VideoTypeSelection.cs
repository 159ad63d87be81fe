/*
 * Independent flags. For example, Hd combined with Local gives 6.
 */
using System;

namespace EvriNia.Routes
{
    [Flags]
    public enum VideoTypeSelection
    {
        None = 0,
        Selected = 1,
        Hd = 1 << 1,
        Local = 1 << 2
    }
}
