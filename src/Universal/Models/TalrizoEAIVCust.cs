/*
 * Holds one age-verification customer record, either filled field by field or read from the first
 * row of a query result, with the status supplied by the caller.
 */
using System.Data;

namespace Universal.Models
{
    public class TalrizoEAIVCust
    {
        public int talrizo_eaiv_cust_id { get; set; }

        public int card_id { get; set; }

        public int cust_id { get; set; }

        public string card_num { get; set; }

        public string lex_id { get; set; }

        public int eaiv_status { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }

        public string address { get; set; }

        public string city { get; set; }

        public string state { get; set; }

        public string zip { get; set; }

        public string email { get; set; }

        public string dob { get; set; }

        public string phone { get; set; }

        public string tobaccoResponses { get; set; }

        public string channel { get; set; }

        public string insert_user { get; set; }

        public string last_modified_user { get; set; }

        public int account_id { get; set; }

        /// <summary>
        /// Leaves every field at its default, for callers that set them one by one.
        /// </summary>
        public TalrizoEAIVCust()
        {
        }

        // Built from the first row of a SelectTalrizoEAIVCustByModel result; the status is the caller's.
        public TalrizoEAIVCust(DataTable dt, int eaivStatus)
        {
            // Rows[0] throws when the table is empty, so callers must pass at least one row; any
            // further rows are ignored.
            DataRow row = dt.Rows[0];

            // An unparsable id leaves 0 rather than throwing, because TryParse sets its out value
            // to 0 on failure; a DBNull cell reads as an empty string and so also gives 0.
            int.TryParse(row["talrizo_eaiv_cust_id"].ToString(), out int talrizoEaivCustId);
            int.TryParse(row["card_id"].ToString(), out int cardId);
            int.TryParse(row["cust_id"].ToString(), out int custId);
            int.TryParse(row["account_id"].ToString(), out int accountId);

            talrizo_eaiv_cust_id = talrizoEaivCustId;
            card_id = cardId;
            cust_id = custId;
            // Text columns become strings through ToString, so a DBNull cell gives an empty
            // string, not null.
            card_num = row["card_num"].ToString();
            lex_id = row["lex_id"].ToString();
            eaiv_status = eaivStatus;
            first_name = row["first_name"].ToString();
            last_name = row["last_name"].ToString();
            address = row["address"].ToString();
            city = row["city"].ToString();
            state = row["state"].ToString();
            zip = row["zip"].ToString();
            // The column read is email_addr, not email.
            email = row["email_addr"].ToString();
            // Stored as yyyy-MM-dd, as the verification pages write it (TalrizoIdentityQuiz strips the dashes).
            dob = DateTime.TryParse(row["birth_date"].ToString(), out DateTime birthDate) ? birthDate.ToString("yyyy-MM-dd") : "";
            phone = row["phone"].ToString();
            tobaccoResponses = row["tobacco_responses"].ToString();
            account_id = accountId;
        }
    }
}
