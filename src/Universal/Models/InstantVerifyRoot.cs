namespace Universal.Models
{
    // Root of a LexisNexis InstantVerify response (SharedLexisNexisClient.InstantVerify / InstantVerifySandbox).
    public class InstantVerifyRoot
    {
        public InstantVerifyHubResults integration_hub_results { get; set; }
    }
}
