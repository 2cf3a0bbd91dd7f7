/*
 * Displays a caller-supplied HTML string in a web view; the back handler removes this page from
 * the navigation stack.
 */
namespace Universal.Pages;

using System;
using Universal.Services;
using Universal.Views;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PPlusDetails : ContentPage
{
	#region Helper Properties/Methods
	AppShell _currentShell => Shell.Current as AppShell;
	#endregion

	public PPlusDetails(string html)
	{
        InitializeComponent();
        var htmlSource = new HtmlWebViewSource();

        // The HTML is rendered as given, with no base URL set.
        htmlSource.Html = html;

        pPlusWebView.Source = htmlSource;
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }


}
