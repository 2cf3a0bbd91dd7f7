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

        public PersonalInfoVM(CardMemberUser c)
        {
            if (c == null)
            { return; }

            Name = c.FirstName.ToTitleCase() + " " + c.LastName.ToTitleCase();

            if (c.PhoneNumber.Length == 10 && c.PhoneNumber.All(char.IsDigit))
            { PhoneNumber = $"({c.PhoneNumber.Substring(0, 3)}) {c.PhoneNumber.Substring(3, 3)}-{c.PhoneNumber.Substring(6)}"; }
            else
            { PhoneNumber = c.PhoneNumber; }

            Email = c.Email;
            Birthday = "";

            if (!string.IsNullOrEmpty(c.Birthdate))
            {
                var bday = DateTime.MinValue;

                if (c.Birthdate.Length <= 5)
                {
                    bday = Convert.ToDateTime(c.Birthdate + "/1904", CultureInfo.InvariantCulture);
                }
                else
                {
                    bday = Convert.ToDateTime(c.Birthdate, CultureInfo.InvariantCulture);
                }

                if (bday.Year != 1001)
                {
                    Birthday = bday.ToString("MMMM d");
                }
            }
        }
    }
}
