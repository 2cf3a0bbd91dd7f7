namespace Universal.Models
{
    // One line of a transaction, from SharedClient.GetTransactionDetails; the TransactionDetails page lists them.
    public class TransactionDetail
    {
        public int LineNumber { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
    }
}
