/*
 * One product of a quiz response: its type, status and any question set.
 */
namespace Universal.ModelsQuiz
{
    public class Product
    {
        public string ProductType { get; set; }

        public string ProductStatus { get; set; }

        public QuestionSet QuestionSet { get; set; }
    }
}
