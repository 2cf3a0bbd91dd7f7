namespace Universal.ModelsQuiz
{
    // The answer to a submitted quiz: auth_status "authentication_success", "authentication_failure" or
    // "authentication_in_progress" (then with a follow-up question set).
    public class AuthQuizAnswersResult
    {
        public string auth_status { get; set; }

        public QuestionSet IidqaQuestionSet { get; set; }
    }
}
