// Stand-in for Essentials' Email and PhoneDialer (Microsoft.Maui.ApplicationModel.Communication).
// The e-mail composer and the phone dialer print what they were asked.
namespace Microsoft.Maui.ApplicationModel.Communication;

public enum EmailBodyFormat { PlainText, Html }

public class EmailMessage
{
    public string Subject { get; set; }
    public string Body { get; set; }
    public EmailBodyFormat BodyFormat { get; set; }
    public List<string> To { get; set; } = new();
}

public interface IEmail
{
    bool IsComposeSupported { get; }
    Task ComposeAsync(EmailMessage message);
}

public static class Email
{
    public static IEmail Default { get; } = new EmailImplementation();

    sealed class EmailImplementation : IEmail
    {
        /// <summary>
        /// Always true here. Essentials reports whether the device can compose mail.
        /// </summary>
        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage message)
        {
            StandIn.Log.Write($"[email] to {string.Join(", ", message.To ?? new List<string>())}: {message.Subject} | {message.Body}");
            return Task.CompletedTask;
        }
    }
}

public interface IPhoneDialer
{
    bool IsSupported { get; }
    void Open(string number);
}

public static class PhoneDialer
{
    public static IPhoneDialer Default { get; } = new PhoneDialerImplementation();

    sealed class PhoneDialerImplementation : IPhoneDialer
    {
        public bool IsSupported => true;

        public void Open(string number) => StandIn.Log.Write($"[phone dialer] {number}");
    }
}
