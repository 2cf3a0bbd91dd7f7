/*
 * Holds the LexID of the person an InstantVerify response found.
 */
namespace Universal.Models
{
    public class InstantVerifyStatus
    {
        public string LexID { get; set; }
    }
}
