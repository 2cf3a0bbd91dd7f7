/*
 * Wraps the wording shown for a quiz question or choice.
 */
namespace Universal.ModelsQuiz
{
    public class Text
    {
        public string Statement { get; set; }
    }
}
