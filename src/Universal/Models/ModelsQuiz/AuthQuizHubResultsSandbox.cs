/*
 * Maps the sandbox quiz workflow result from the hub's keyed JSON property.
 */
using Newtonsoft.Json;

namespace Universal.ModelsQuiz
{
    public class AuthQuizHubResultsSandbox
    {
        [JsonProperty("5dv3b3g5Authquiz")]
        public AuthQuizWorkflow _5dv3b3g5Authquiz { get; set; }
    }
}
