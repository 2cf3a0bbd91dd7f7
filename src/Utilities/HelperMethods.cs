/*
 * Extension helpers for string checks and date reformatting, deal classification, reading the
 * first row of a DataTable, and bulk-adding to an ObservableCollection. The two date helpers
 * rebuild an eight-digit string as year-month-day text joined by hyphens and return an empty
 * string when the length is wrong or DateTime.TryParse rejects the result. The DataTable readers
 * look only at the first row and return 0, an empty string or null when there are no rows or no
 * key.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Universal.Models;

namespace Universal.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Matches 3 to 7 ASCII letters or digits, a comma, then 4 to 8 digits, with nothing before
        /// or after.
        /// </summary>
        private static readonly Regex _irregularDealsPattern = new Regex("^[a-zA-Z0-9]{3,7},\\d{4,8}$");

        public static string ToTitleCase(this string title) => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(title.ToLower());

        public static bool IsSpecialLimit1(this SyrenoAppDeal deal)
        {
            // Coupon type ids above 6 count as special.
            if (Convert.ToInt32(deal.CouponTypeId) > 6) return true;
            return false;
        }

        public static string StandardizeYYYYMMDD(this string s)
        {
            if (s.Length != 8) return string.Empty;
            // Digits 0–3 become the year, 4–5 the month and 6–7 the day.
            var rebuiltString = $"{s.AsSpan(0, 4)}-{s.AsSpan(4, 2)}-{s.AsSpan(6, 2)}";
            return DateTime.TryParse(rebuiltString, out _) ? rebuiltString : string.Empty;

        }

        public static bool IsRebate(this SyrenoAppDeal baseDeal)
        {
            // A deal counts as a rebate only when both the link and the top-deal image name are
            // non-empty.
            if (string.IsNullOrEmpty(baseDeal.UrlLink) || string.IsNullOrEmpty(baseDeal.ImageFileNameTopDeal)) return false;
            return true;
        }

        public static string StandardizeMMDDYYYY(this string s)
        {
            if (s.Length != 8) return string.Empty;
            // Digits 4–7 become the year, 0–1 the month and 2–3 the day, giving the same output
            // shape as StandardizeYYYYMMDD.
            var rebuiltString = $"{s.AsSpan(4, 4)}-{s.AsSpan(0, 2)}-{s.AsSpan(2, 2)}";
            return DateTime.TryParse(rebuiltString, out _) ? rebuiltString : string.Empty;
        }

        public static string GetNumbers(this string input)
        {
            return new string(input.Where(c => char.IsDigit(c)).ToArray());
        }

        public static bool IsEmailValid(this string email)
        {
            // Accepts word characters, dots and hyphens before the at sign, one domain label, then
            // one or more suffixes each a dot and at least two word characters.
            var pattern = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$";

            var result = Regex.Match(email, pattern);
            return result.Success;
        }

        #region DataObject Helpers
        public static int GetInteger(this DataTable dt, string key)
        {
            if (dt.Rows.Count == 0 || string.IsNullOrEmpty(key)) return 0;
            // A stored value that does not parse also yields 0, so 0 cannot be told apart from a
            // real zero.
            return int.TryParse(dt.Rows[0][key].ToString(), out int value) ? value : 0;
        }

        public static string GetString(this DataTable dt, string key)
        {
            if (dt.Rows.Count == 0 || string.IsNullOrEmpty(key)) return string.Empty ;
            return dt.Rows[0][key].ToString();
        }

        public static DateTime? GetDateTime(this DataTable dt, string key)
        {
            if (dt.Rows.Count == 0 || string.IsNullOrEmpty(key)) return null;
            return DateTime.TryParse(dt.Rows[0][key].ToString(), out DateTime value) ? value : null;
        }

        public static TEnum? GetEnum<TEnum>(this DataTable dt, string key) where TEnum : struct, Enum
        {
            if (dt.Rows.Count == 0 || string.IsNullOrEmpty(key)) return null;
            // Enum.TryParse accepts either a member name or a numeric string.
            return Enum.TryParse(dt.Rows[0][key].ToString(), out TEnum value) ? value : null;
        }
        #endregion

        public static bool IsSpecialMobileRedemption(this string promoName)
        {
            if (_irregularDealsPattern.IsMatch(promoName)) return true;
            return false;
        }

        /// <summary>
        /// Items are added one at a time, so each raises its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
