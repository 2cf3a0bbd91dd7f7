namespace Universal.Models
{
    /// <summary>
    /// Answers to one question set: its long id plus the answered Questions.
    /// </summary>
    public class IidqaAnswers
    {
        public long QuestionSetId { get; set; }

        public List<Question> Questions { get; set; }
    }
}
