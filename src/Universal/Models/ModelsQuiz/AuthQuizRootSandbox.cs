namespace Universal.ModelsQuiz
{
    // Root of a sandbox identity-quiz response.
    public class AuthQuizRootSandbox
    {
        public string request_id { get; set; }

        public AuthQuizHubResultsSandbox integration_hub_results { get; set; }
    }
}
