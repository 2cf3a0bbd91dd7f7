/*
 * Builds the CYROTOR InstantVerify request body from the age-verification form, trimming and
 * upper-casing every field it copies and leaving the date of birth for the caller to set.
 */
using Universal.ViewModels;

namespace Universal.Models
{
    // LexisNexis InstantVerify request for CYROTOR; the member names are the JSON field names.
    public class LexisNexisInstantVerifyCYROTORRequest
    {
        public string account_first_name { get; set; }

        public string account_last_name { get; set; }

        public string account_address_street1 { get; set; }

        public string account_address_city { get; set; }

        public string account_address_state { get; set; }

        public string account_address_zip { get; set; }

        /// <summary>
        /// This request has no second street line, unlike LexisNexisInstantVerifyRequest.
        /// </summary>
        public string account_telephone { get; set; }

        // yyyyMMdd
        public string account_date_of_birth { get; set; }

        public string account_email { get; set; }

        // The form fields; the caller sets the date of birth.
        public LexisNexisInstantVerifyCYROTORRequest(AgeVerifyVM vm)
        {
            // The ?. keeps a null form field null instead of throwing, and a filled one is
            // cleaned, so " jane " becomes "JANE".
            account_first_name = vm.FirstName?.Trim().ToUpper();
            account_last_name = vm.LastName?.Trim().ToUpper();
            account_address_street1 = vm.Address?.Trim().ToUpper();
            account_address_city = vm.City?.Trim().ToUpper();
            account_address_state = vm.State?.Trim().ToUpper();
            account_address_zip = vm.ZipCode?.Trim().ToUpper();
            account_telephone = vm.PhoneNumber?.Trim().ToUpper();
            account_email = vm.Email?.Trim().ToUpper();
        }
    }
}
