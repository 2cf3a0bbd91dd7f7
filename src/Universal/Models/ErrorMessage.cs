namespace Universal.Models
{
    /// <summary>
    /// A log entry held in text fields: application, thread, level, logger and message.
    /// </summary>
    public class ErrorMessage
    {
        public string Application { get; set; }

        public string Thread { get; set; }

        public string Level { get; set; }

        public string Logger { get; set; }

        public string Message { get; set; }
    }
}
