namespace Universal.ModelsQuiz
{
    // Root of a production identity-quiz response.
    public class AuthQuizRootProduction
    {
        public string request_id { get; set; }

        public AuthQuizHubResultsProduction integration_hub_results { get; set; }
    }
}
