namespace Universal.Models
{
    // The vendor's answer inside a workflow result.
    public class InstantVerifyVendorResult
    {
        public InstantVerifyRawResponse tps_vendor_raw_response { get; set; }
    }
}
