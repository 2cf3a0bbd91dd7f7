namespace Universal.Pages;

// The in-app browser: shows one web address under a title. Callers push it as new WebView(uri, title)
// (in Universal.Pages this name is this page; MAUI's control is Microsoft.Maui.Controls.WebView).
public partial class WebView : ContentPage
{
    public WebView(Uri uri, string title)
    {
        InitializeComponent();

        Title = title;
        lblTitle.Text = title;
        wvBrowser.Source = new UrlWebViewSource { Url = uri.AbsoluteUri };
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
