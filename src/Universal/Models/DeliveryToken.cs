namespace Universal.Models
{
    /// <summary>
    /// Wraps a single user token string.
    /// </summary>
    public class DeliveryToken
    {
        public string UserToken { get; set; }
    }
}
