namespace Universal.Models
{
    /// <summary>
    /// One reporting event: the session and event name, loyalty and account identifiers, brand and
    /// program, referrer and event location, the offer and its type, channel and creation time.
    /// Every field except CreationDateTime is a string.
    /// </summary>
    public class DigitalDataReportingInfo
    {
        public string SessionId { get; set; }

        public string Event { get; set; }

        public string rdcId { get; set; }

        public string odaId { get; set; }

        public string crmAccountId { get; set; }

        public string PatronPointsLoyaltyId { get; set; }

        public string UserLoyaltyId { get; set; }

        public string BrandName { get; set; }

        public string ProgramId { get; set; }

        public string Referrer { get; set; }

        public string EventLocation { get; set; }

        public string OfferId { get; set; }

        public string OfferTypeDescription { get; set; }

        public string Channel { get; set; }

        public DateTime CreationDateTime { get; set; }
    }
}
