/*
 * Numbers generic tabs zero through eight in single steps, marked as flags.
 */
using System;

namespace Universal.Enums.TabTypes
{
    [Flags]
    public enum GenericTabs
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8
    }
}
