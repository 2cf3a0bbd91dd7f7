namespace Universal.Models
{
    // The person found (Status) and the checks made: Products[0] is the discovery, Products[1] the verification with its Items.
    public class InstantVerifyRawResponse
    {
        public InstantVerifyStatus Status { get; set; }

        public List<InstantVerifyProduct> Products { get; set; }
    }
}
