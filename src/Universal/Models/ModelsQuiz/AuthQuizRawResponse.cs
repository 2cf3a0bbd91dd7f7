namespace Universal.ModelsQuiz
{
    // The quiz products: "Velocity" (too many attempts when it fails) and "IIDQA" (the question set).
    public class AuthQuizRawResponse
    {
        public List<Product> Products { get; set; }
    }
}
