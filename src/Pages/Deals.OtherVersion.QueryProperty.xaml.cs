using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Services;
using Universal.Layouts;
using Universal.Models;
using Universal.Models.Response;
using Universal.Services.Database;
using Universal.Services.Web;
using Universal.State;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

[QueryProperty(nameof(GoToRewardsTab), "goToRewardsTab")]
public partial class Deals : ContentPage
{
}
