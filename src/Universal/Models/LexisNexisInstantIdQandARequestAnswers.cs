namespace Universal.Models
{
    // The answers to an identity quiz.
    public class LexisNexisInstantIdQandARequestAnswers
    {
        public IidqaAnswers IidqaAnswers { get; set; }
    }
}
