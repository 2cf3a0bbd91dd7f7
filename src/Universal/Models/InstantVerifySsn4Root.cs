namespace Universal.Models
{
    // Root of a LexisNexis InstantVerify response with the last four SSN digits
    // (SharedLexisNexisClient.InstantVerifyLast4Ssn / InstantVerifyLast4SsnSandbox).
    public class InstantVerifySsn4Root
    {
        public InstantVerifySsn4HubResults integration_hub_results { get; set; }
    }
}
