/*
 * A question asked in the quiz, with its text and answer choices.
 */
namespace Universal.ModelsQuiz
{
    public class Question
    {
        public string QuestionId { get; set; }

        public Text Text { get; set; }

        public List<Choice> Choices { get; set; }
    }
}
