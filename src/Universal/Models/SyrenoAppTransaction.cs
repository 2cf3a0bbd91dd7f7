/*
 * Carries one transaction's totals and store from the API; Transaction holds the same fields but
 * uses the transactions pages' Location.
 */
namespace Universal.Models
{
    // Loyalty transaction as the API returns it.
    public class SyrenoAppTransaction
    {
        public int TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal TransactionAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public int TotalItems { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// The full API location, logo bytes included.
        /// </summary>
        public SyrenoAppLocation Store { get; set; }
    }
}
