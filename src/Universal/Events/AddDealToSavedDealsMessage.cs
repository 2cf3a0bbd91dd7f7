/*
 * Sent through WeakReferenceMessenger to put Deal into the wallet.
 */
using Universal.Models;

namespace Universal.Events
{
    public class AddDealToSavedDealsMessage(BaseDeal deal)
    {
        public BaseDeal Deal { get; private set; } = deal;
    }
}
