namespace Universal.Models
{
    // An InstantID workflow result (the SSN-4 and CYROTOR verifications).
    public class InstantIdWorkflow
    {
        public InstantVerifyVendorResult InstantID { get; set; }
    }
}
