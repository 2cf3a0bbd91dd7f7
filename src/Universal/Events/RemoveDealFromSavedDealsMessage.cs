using Universal.Enums;

namespace Universal.Events
{
    /// <summary>
    /// Names the wallet deal to remove by Id plus DealType rather than by the deal object.
    /// </summary>
    public class RemoveDealFromSavedDealsMessage(int id, DealTypes dealType)
    {
        public int Id { get; private set; } = id;
        public DealTypes DealType { get; private set; } = dealType;
    }
}
