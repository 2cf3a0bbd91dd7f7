/*
 * Defines the two verification states for Cyrotor EAIV checks.
 */
namespace Universal.Enums
{
    public enum CyrotorEaivStatuses
    {
        NeedsVerification,
        Verified
    }
}
