/*
 * Builds the Deals page from its XAML, then gives it a view model that holds a reference to the
 * page.
 */
using Universal.Models;
using Universal.Services;
using Universal.Services.Helpers;
using Universal.ViewModels;
using ZXing.Net.Maui;

namespace Universal.Pages
{
    [QueryProperty(nameof(GoToRewardsTab), nameof(goToRewardsTab))]
    public partial class Deals : ContentPage
    {

        public Deals()
        {
            InitializeComponent();
            this.BindingContext = new DealsViewModel(this);
        }



    }
}
