namespace Universal.Models
{
    // The web DTO; the local table row is Universal.SqliteEntities.DeviceLoyaltyMember.
    public class DeviceLoyaltyMember
    {
        public int DeviceId { get; set; }

        public string LoyaltyNumber { get; set; }

        public DateTime SignInDate { get; set; }

        public bool Active { get; set; }
    }
}
