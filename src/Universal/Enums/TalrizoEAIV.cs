/*
 * Verification states for Talrizo EAIV; Unverified is another name for NeedsVerification.
 */
namespace Universal.Enums
{
    public enum TalrizoEaivStatuses
    {
        NeedsVerification,
        Verified,
        Certified,
        Authenticated,
        /// <summary>
        /// Shares value 0 with NeedsVerification, so the two compare equal.
        /// </summary>
        Unverified = NeedsVerification
    }
}
