namespace Universal.Models
{
    // Signed-in loyalty member as the API returns it. Every field is text: ids and points are parsed where
    // they are used, Birthdate is "MM/DD" (or the API's "1/1/1001 12:00:00 AM" for none).
    public class CardMemberUser
    {
        public string CardID { get; set; }
        public string CardNumber { get; set; }
        public string CustID { get; set; }
        public string CurrentPoints { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string Gender { get; set; }
        public string Birthdate { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string AcceptsTexts { get; set; }
        public string AcceptsEmails { get; set; }
        public string CarWashPromoLevel { get; set; }
    }
}
