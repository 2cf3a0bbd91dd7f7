/*
 * The CYROTOR age-verification customer record, with field names kept in snake_case. The empty
 * constructor leaves every field at its default. The other fills only the ids, card number and
 * name from a member, leaving the rest unset.
 */
namespace Universal.Models
{
    public class CyrotorAgeVerificationCust
    {
        public int cyrotor_age_verification_cust_id { get; set; }

        public int card_id { get; set; }

        public int cust_id { get; set; }

        public string card_num { get; set; }

        public string lex_id { get; set; }

        public int age_verification_status { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }

        public string address { get; set; }

        public string city { get; set; }

        public string state { get; set; }

        public string zip { get; set; }

        public string email_addr { get; set; }

        public string birth_date { get; set; }

        public string phone { get; set; }

        public string rbds_code { get; set; }

        public string insert_user { get; set; }

        public string last_modified_user { get; set; }

        public int account_id { get; set; }

        public CyrotorAgeVerificationCust()
        {
        }

        // The lookup key of a signed-in member (as CYROTORSelectLocation builds it by hand).
        public CyrotorAgeVerificationCust(CardMemberUser user)
        {
            // TryParse sets the out value to 0 on failure, so a null or non-numeric CardID such as
            // "abc" gives card_id 0.
            int.TryParse(user?.CardID, out int cardId);
            int.TryParse(user?.CustID, out int custId);

            cyrotor_age_verification_cust_id = 0;
            card_id = cardId;
            cust_id = custId;
            // A null user gives null text fields and zero ids instead of throwing.
            card_num = user?.CardNumber;
            first_name = user?.FirstName;
            last_name = user?.LastName;
        }
    }
}
