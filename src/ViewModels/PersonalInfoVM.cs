/*
 * Turns a card member into display strings for name, phone number and birthday; a null user leaves
 * every property null.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;
using Universal.Utilities;

namespace Universal.ViewModels
{
    public class PersonalInfoVM : ObservableObject
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Birthday { get; set; }

        public PersonalInfoVM(CardMemberUser user)
        {
            if (user == null)
            { return; }

            Name = user.FirstName.ToTitleCase() + " " + user.LastName.ToTitleCase();

            // Only a ten-character all-digit string is reformatted, e.g. "3125550100" becomes
            // "(312) 555-0100"; anything else is shown as stored.
            if (user.PhoneNumber.Length == 10 && user.PhoneNumber.All(char.IsDigit))
            { PhoneNumber = $"({user.PhoneNumber.Substring(0, 3)}) {user.PhoneNumber.Substring(3, 3)}-{user.PhoneNumber.Substring(6)}"; }
            else
            { PhoneNumber = user.PhoneNumber; }

            Email = user.Email;
            Birthday = "";

            if (!string.IsNullOrEmpty(user.Birthdate))
            {
                var bday = DateTime.MinValue;

                // A short value such as "07/04" gets "/1904" appended before invariant-culture
                // parsing, and 1904 is a leap year, so "02/29" parses too; a value that cannot be
                // parsed throws.
                if (user.Birthdate.Length <= 5)
                {
                    bday = Convert.ToDateTime(user.Birthdate + "/1904", CultureInfo.InvariantCulture);
                }
                else
                {
                    bday = Convert.ToDateTime(user.Birthdate, CultureInfo.InvariantCulture);
                }

                // A parsed year of 1001 leaves Birthday empty; otherwise only month and day are
                // shown, e.g. "July 4".
                if (bday.Year != 1001)
                {
                    Birthday = bday.ToString("MMMM d");
                }
            }
        }
    }
}
