namespace Universal.Models
{
    // What a UniPopup shows.
    public class ModalModel
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public ButtonBehavior[] BB { get; set; }

        public Color HeaderBG { get; set; }

        public Color HeaderFG { get; set; }

        public Color MessageBG { get; set; }

        public Color MessageFG { get; set; }

        /// <summary>
        /// The constructor does not set this or CornerRadius, so they stay 0 unless the caller
        /// assigns them afterwards, as the store picker does.
        /// </summary>
        public int MessageFontSize { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public int CornerRadius { get; set; }

        public string BackgroundImage { get; set; }

        public bool IncludeDateSelector { get; set; }

        public VisualElement AdditionalDetail { get; set; }

        // UniPopup divides by it.
        public int ButtonsPerLine { get; set; } = 1;

        // Re-enabled by UniPopup when the popup closes.
        public VisualElement Control { get; set; }

        // The four colours: every caller passes them in the order header background, header text, body background,
        // body text (#404040, White, White, Black); left out (Profile),
        // they default to those values. Height 0 = auto. `direction` is Profile's name for the 300 the others pass as
        // `width`; it is not used.
        public ModalModel(string title, string message, ButtonBehavior[] buttons,
            Color headerBackgroundColor = null, Color headerTextColor = null,
            Color messageBackgroundColor = null, Color messageTextColor = null,
            int width = 300, int height = 0, VisualElement target = null, int direction = 0)
        {
            Title = title;
            Message = message;
            BB = buttons;
            // Each null colour falls back on its own, so a caller may pass only some of them.
            HeaderBG = headerBackgroundColor ?? Color.FromArgb("#404040");
            HeaderFG = headerTextColor ?? Colors.White;
            MessageBG = messageBackgroundColor ?? Colors.White;
            MessageFG = messageTextColor ?? Colors.Black;
            Width = width;
            Height = height;
            // The element passed as `target` is kept here so it can be switched back on later.
            Control = target;
        }
    }
}
