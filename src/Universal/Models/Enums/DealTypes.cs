/*
 * Numbers deal kinds from one to eight, with zero meaning Unknown.
 */
namespace Universal.Enums
{
    public enum DealTypes
    {
        Unknown = 0,
        Coupons = 1,
        Redemptions = 2,
        PromoDeal = 3,
        Clubs = 4,
        ForMeDeal = 5,
        QueuedDeal = 6,
        RebateDeal = 7,
        LFPDeal = 8,
    }
}
