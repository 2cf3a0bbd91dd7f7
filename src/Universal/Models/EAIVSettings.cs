/*
 * Eight independent booleans, all false until set. Six name a specific programme, while HasTobacco
 * and HasAlcohol stand for the two product categories.
 */
namespace Universal.Models
{
    // Which age-verification programmes the account offers (filled by DataLoader.PopulateEAIVSettings).
    public class EAIVSettings
    {
        public bool HasTalrizo { get; set; }

        public bool HasCYROTOR { get; set; }

        public bool HasITG { get; set; }

        public bool HasZyn { get; set; }

        public bool HasJuul { get; set; }

        public bool HasJTI { get; set; }

        public bool HasTobacco { get; set; }

        public bool HasAlcohol { get; set; }
    }
}
