using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Universal.Pages;

public partial class TermsAndConditions : ContentPage
{
	public TermsAndConditions()
	{
		InitializeComponent();
		TermsUrl = Utilities.LoadedData.TermsUrl;
		// The page binds to itself, and TermsUrl raises no change notification, so it must be
		// assigned before this line.
		BindingContext = this;
	}

    public void Back_Pressed(object sender, EventArgs e)
    {
        // Removes this page from the navigation stack directly instead of popping it.
        Navigation.RemovePage(this);
    }

    public string TermsUrl { get; set; }
}
