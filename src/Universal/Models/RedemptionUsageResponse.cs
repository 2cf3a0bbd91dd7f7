/*
 * Whether using a redemption succeeded, with the server's message.
 */
namespace Universal.Models
{
    public class RedemptionUsageResponse
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
