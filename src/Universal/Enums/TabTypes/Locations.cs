/*
 * Bit flags for the location views: map, list, details and favorites.
 */
using System;
using System.Collections.Generic;

namespace Universal.Enums.TabTypes
{
    [Flags]
    public enum Locations
    {
        None = 0,
        Map = 1,
        List = 2,
        Details = 4,
        Favorites = 8
    }
}
