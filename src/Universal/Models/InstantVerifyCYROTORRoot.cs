namespace Universal.Models
{
    // Root of a LexisNexis InstantVerify response for CYROTOR (SharedLexisNexisClient.InstantVerifyCYROTORProduction).
    public class InstantVerifyCYROTORRoot
    {
        public InstantVerifyCYROTORHubResults integration_hub_results { get; set; }
    }
}
