namespace Universal.Models
{
    // The chosen answer: a ModelsQuiz.Choice's ChoiceId.
    public class Choice
    {
        public string Answer { get; set; }
    }
}
