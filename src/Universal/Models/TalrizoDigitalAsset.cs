/*
 * Holds a numbered block of non-modal HTML tagged with a category name, with an empty constructor.
 */
using SQLite;
using Universal.Utilities;

namespace Universal.Models
{
    public class TalrizoDigitalAsset
    {
        public int TalrizoDigitalAssetId { get; set; }
        public string NonmodalHtml { get; set; }
        public string CategoryName { get; set; }
        public TalrizoDigitalAsset()
        {
        }
    }
}
