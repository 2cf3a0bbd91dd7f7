namespace Universal.Models
{
    // An InstantVerify workflow result.
    public class InstantVerifyWorkflow
    {
        public InstantVerifyVendorResult InstantVerify { get; set; }
    }
}
