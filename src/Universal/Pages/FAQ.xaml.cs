/*
 * Binds the page to LoadedData.FaqUrl and removes it from navigation when back is pressed.
 */
using Universal.Utilities;

namespace Universal.Pages;

public partial class FAQ : ContentPage
{
    public string FAQPage { get; set; }
    public FAQ()
    {
        InitializeComponent();
        FAQPage = LoadedData.FaqUrl;
        // FAQPage raises no change notice, so it is set before binding.
        BindingContext = this;
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
