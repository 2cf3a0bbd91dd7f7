/*
 * Builds the InstantVerify request body, either empty for the caller to fill or from the
 * age-verification form with each copied field trimmed and upper-cased.
 */
using Universal.ViewModels;

namespace Universal.Models
{
    // LexisNexis InstantVerify request; the member names are the JSON field names.
    public class LexisNexisInstantVerifyRequest
    {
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

        /// <summary>
        /// Leaves every field null, for callers that set the fields themselves.
        /// </summary>
        public LexisNexisInstantVerifyRequest()
        {
        }

        // The form fields as AgeVerifyStageOne.DoTalrizoVerify sends them; the caller sets the date of birth.
        public LexisNexisInstantVerifyRequest(AgeVerifyVM vm)
        {
            // A null form field stays null through ?., so Trim never runs on it; " 12 main st "
            // becomes "12 MAIN ST".
            account_first_name = vm.FirstName?.Trim().ToUpper();
            account_last_name = vm.LastName?.Trim().ToUpper();
            account_address_street1 = vm.Address?.Trim().ToUpper();
            // The form has no second street line, so this constructor sets it to an empty string
            // rather than leaving it null.
            account_address_street2 = "";
            account_address_city = vm.City?.Trim().ToUpper();
            account_address_state = vm.State?.Trim().ToUpper();
            account_address_zip = vm.ZipCode?.Trim().ToUpper();
            account_telephone = vm.PhoneNumber?.Trim().ToUpper();
            account_email = vm.Email?.Trim().ToUpper();
        }
    }
}
