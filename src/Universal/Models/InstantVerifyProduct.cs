namespace Universal.Models
{
    // One product of an InstantVerify response: "pass" or "fail", and its checks.
    public class InstantVerifyProduct
    {
        public string ProductStatus { get; set; }

        public List<Item> Items { get; set; }
    }
}
