/*
 * Identifies the program and card for a forgot-password email request.
 */
namespace Universal.Models
{
    public class SendForgotPasswordEmail
    {
        public int ProgramId { get; set; }

        public string CardNumber { get; set; }
    }
}
