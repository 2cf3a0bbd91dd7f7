namespace Universal.Models
{
    // One check of a LexisNexis InstantVerify product.
    public class Item
    {
        public string ItemName { get; set; }

        public string ItemStatus { get; set; }
    }
}
