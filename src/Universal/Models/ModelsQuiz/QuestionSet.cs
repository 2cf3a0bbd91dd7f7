/*
 * The questions of one quiz round, under the set's id.
 */
namespace Universal.ModelsQuiz
{
    public class QuestionSet
    {
        public string QuestionSetId { get; set; }

        public List<Question> Questions { get; set; }
    }
}
