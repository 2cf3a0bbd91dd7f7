namespace Universal.Models
{
    /// <summary>
    /// An email request: the device and the user's contact details, an EmailType and CompanyId
    /// code, and the addresses, subject line and body text.
    /// </summary>
    public class Email
    {
        public string DeviceId { get; set; }

        public string UserName { get; set; }

        public string UserPhone { get; set; }

        public string UserEmail { get; set; }

        public int EmailType { get; set; }

        public int CompanyId { get; set; }

        public string RecipientAddress { get; set; }

        public string SenderAddress { get; set; }

        public string SubjectLine { get; set; }

        public string BodyText { get; set; }
    }
}
