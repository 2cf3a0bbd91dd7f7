/*
 * One answer option of a quiz question, with its id and wording.
 */
namespace Universal.ModelsQuiz
{
    public class Choice
    {
        public string ChoiceId { get; set; }

        public Text Text { get; set; }
    }
}
