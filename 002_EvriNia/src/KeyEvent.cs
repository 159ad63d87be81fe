/*
 * Key direction flags. Down is zero, so a default KeyEvent reads as Down.
 */
using System;

namespace EvriNia
{
    [Flags]
    public enum KeyEvent
    {
        Down = 0,
        Up = 1
    }
}
