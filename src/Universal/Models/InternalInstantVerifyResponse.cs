namespace Universal.Models
{
    // The app's summary of a LexisNexis InstantVerify response (AgeVerifyStageOne).
    public class InternalInstantVerifyResponse
    {
        public string LexId { get; set; }

        public bool DiscoveryPassed { get; set; }

        public bool IdentityOccupancyVerified { get; set; }

        public bool Ssn4FullNameMatch { get; set; }

        public bool PrimaryFiveVerified { get; set; }
    }
}
