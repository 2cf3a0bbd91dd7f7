namespace Universal.Models
{
    // One line of a transaction, from SharedClient.GetTransactionDetails. No caller reads a field of it yet
    // (the TransactionDetails page that shows it is still missing).
    public class TransactionDetail
    {
    }
}
