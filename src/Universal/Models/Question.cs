namespace Universal.Models
{
    // One answered quiz question (the asked question is Universal.ModelsQuiz.Question).
    public class Question
    {
        public long QuestionId { get; set; }

        public List<Choice> Choices { get; set; }
    }
}
