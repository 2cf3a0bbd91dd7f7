/*
 * Describes one popup button: its caption, the callback it runs, and its background and text
 * colors, all set together by the constructor.
 */
namespace Universal.Models
{
    public class ButtonBehavior
    {
        public string Text { get; set; }

        // null: the button only closes the popup (UniPopup).
        public ButtonCallBack Behavior { get; set; }

        public Color BtnBg { get; set; }

        public Color BtnFg { get; set; }

        public ButtonBehavior(string text, ButtonCallBack action, Color backgroundColor, Color textColor)
        {
            Text = text;
            Behavior = action;
            BtnBg = backgroundColor;
            BtnFg = textColor;
        }
    }
}
