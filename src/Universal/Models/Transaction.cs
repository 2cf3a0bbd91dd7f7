/*
 * Holds a transaction as the transactions pages show it; the alias makes Store the transactions
 * Location rather than MAUI's.
 */
using Location = Universal.Models.Transactions.Location;

namespace Universal.Models
{
    // A loyalty transaction as the transactions pages show it.
    public class Transaction
    {
        public int TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal TransactionAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public int TotalItems { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// Unlike SyrenoAppTransaction, Store is the transactions Location, not SyrenoAppLocation.
        /// </summary>
        public Location Store { get; set; }
    }
}
