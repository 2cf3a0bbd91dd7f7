/*
 * Carries the registration or profile form fields as entered, every one a string, for
 * InputValidator to check.
 */
namespace Universal.Models
{
    // Registration / profile form data checked by InputValidator.
    public class ProfileInput
    {
        public string CardNumber { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Gender { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// The birthday comes as separate day and month strings, with no year.
        /// </summary>
        public string BirthDay { get; set; }

        public string BirthMonth { get; set; }

        public string Password { get; set; }

        public string PasswordConfirm { get; set; }
    }
}
