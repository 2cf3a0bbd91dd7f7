/*
 * Bit flags for the deal tabs, so several tabs combine into one value.
 */
using System;

namespace Universal.Enums.TabTypes
{
    [Flags]
    public enum Deals
    {
        None = 0,
        AllDeals = 1,
        Clubs = 2,
        Redemptions = 4,
        Deals = 8,
        Coupons = 16,
        ForMeDeals = 32
    }
}
