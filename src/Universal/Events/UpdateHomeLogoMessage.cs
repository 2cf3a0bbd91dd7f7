namespace Universal.Events
{
    /// <summary>
    /// Carries no data; receivers act on its type alone.
    /// </summary>
    public class UpdateHomeLogoMessage
    { }
}
