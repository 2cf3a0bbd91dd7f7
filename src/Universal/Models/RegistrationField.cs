/*
 * Whether one registration field must be filled in.
 */
namespace Universal.Models
{
    public class RegistrationField
    {
        public bool IsRequired { get; set; }
    }
}
