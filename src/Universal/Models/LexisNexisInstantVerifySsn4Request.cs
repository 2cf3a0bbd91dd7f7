namespace Universal.Models
{
    // LexisNexis InstantVerify request with the last four SSN digits; the member names are the JSON field names.
    public class LexisNexisInstantVerifySsn4Request
    {
        public string national_id_number { get; set; }

        public string national_id_type { get; set; }

        public string account_first_name { get; set; }

        public string account_last_name { get; set; }

        public string account_address_street1 { get; set; }

        public string account_address_street2 { get; set; }

        public string account_address_city { get; set; }

        public string account_address_state { get; set; }

        public string account_address_zip { get; set; }

        public string account_telephone { get; set; }

        // yyyyMMdd
        public string account_date_of_birth { get; set; }

        public string account_email { get; set; }
    }
}
