namespace Universal.ModelsQuiz
{
    // An identity-quiz workflow result.
    public class AuthQuizWorkflow
    {
        public AuthQuizAuthentication Authentication { get; set; }
    }
}
