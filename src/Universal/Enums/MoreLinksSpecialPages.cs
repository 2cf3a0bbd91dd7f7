/*
 * Numbers special pages reachable from the more-links menu, starting at one.
 */
namespace Universal.Enums
{
    public enum MoreLinksSpecialPages
    {
        AgeRestrictedOffers = 1,
        ShareApp = 2
    }
}
