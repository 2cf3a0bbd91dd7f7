namespace Universal.Models
{
    /// <summary>
    /// Pairs the card password rule as a regex with its readable description.
    /// </summary>
    public class CardPasswordRequirements
    {
        public string CardPasswordRegex { get; set; }
        public string CardPasswordDescription { get; set; }
    }
}
