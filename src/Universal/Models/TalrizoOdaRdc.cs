/*
 * Holds an oda_key with its production OAuth token and that token's expiry.
 */
namespace Universal.Models
{
    public class TalrizoOdaRdc
    {
        public string oda_key { get; set; }

        public string oauth_token_prod { get; set; }

        public DateTime oauth_token_prod_expiration { get; set; }
    }
}
