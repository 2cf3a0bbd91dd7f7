/*
 * Wraps the vendor's raw identity-quiz answer inside a workflow result.
 */
namespace Universal.ModelsQuiz
{
    public class AuthQuizAuthentication
    {
        public AuthQuizRawResponse tps_vendor_raw_response { get; set; }
    }
}
