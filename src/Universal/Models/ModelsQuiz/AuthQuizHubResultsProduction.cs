/*
 * Maps the production quiz workflow result from the hub's keyed JSON property.
 */
using Newtonsoft.Json;

namespace Universal.ModelsQuiz
{
    public class AuthQuizHubResultsProduction
    {
        [JsonProperty("6x1vt4mkauthquiz")]
        public AuthQuizWorkflow _6x1vt4mkauthquiz { get; set; }
    }
}
