/*
 * Builds the saved-deals list of the Wallet page in code and connects it to WalletVM through the
 * messenger. The constructor binds the view model, sets the item template and registers five
 * message handlers that forward to view-model methods. The page does not change the list itself:
 * the remove button sends a RemoveDealFromSavedDealsMessage, which this page's handler receives
 * and passes to WalletVM. Each navigation to the page clears IsWorking and reloads the data. Taps
 * on a deal open DealDetails unless the view model is busy.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;
using Universal.Pages.Popups;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class Wallet : ContentPage
{
/// <summary>
/// The same instance is the BindingContext, so the XAML bindings and the code-behind handlers act
/// on one view model.
/// </summary>
public WalletVM WalletVM { get; private set; }

public Wallet(WalletVM vm)
{
InitializeComponent();

BindingContext = WalletVM = vm;
// This must follow InitializeComponent, which creates vslSavedDeals.
BindableLayout.SetItemTemplate(vslSavedDeals, CreateDealTemplate());

WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, HandleAddToSavedDealsMessage);
WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, HandleRemoveFromSavedDealsMessage);
WeakReferenceMessenger.Default.Register<UpdatePointsMessage>(this, HandleUpdatePointsMessage);
// Sign-in and sign-out both use one handler, because either one means the wallet belongs to a
// different member.
WeakReferenceMessenger.Default.Register<SignInMessage>(this, HandleSignInOrOutMessage);
WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignInOrOutMessage);
}

protected override async void OnNavigatedTo(NavigatedToEventArgs args)
{
base.OnNavigatedTo(args);

// The tap handlers ignore taps while IsWorking is true, so a flag left set by an earlier
// navigation would block every tap.
WalletVM.IsWorking = false;

// Data loads again on every visit, not only on the first one.
await WalletVM.LoadData();
}

void LoyaltyCardButton_Clicked(object sender, EventArgs e)
{
// The popup gets the MAUI context from the page's handler, which is set once the page is attached.
this.ShowPopup(new LoyaltyCard(Handler.MauiContext));
}

void HandleAddToSavedDealsMessage(object recipient, AddDealToSavedDealsMessage message) => WalletVM.AddSavedDeal(message.Deal);

void HandleRemoveFromSavedDealsMessage(object recipient, RemoveDealFromSavedDealsMessage message) => WalletVM.RemoveSavedDeal(message.Id, message.DealType);

/// <summary>
/// The message carries nothing this handler uses, so the view model works out the points itself.
/// </summary>
void HandleUpdatePointsMessage(object recipient, UpdatePointsMessage message) => WalletVM.UpdateCurrentPoints();

// Another member's wallet: emptied now, loaded again from AppShell.WalletDeals when the tab shows.
void HandleSignInOrOutMessage(object recipient, object message) => WalletVM.ClearWallet();

/// <summary>
/// The sender must be an ImageButton bound to a BaseDeal; any other sender is ignored.
/// </summary>
void RemoveDeal_Tap(object s, EventArgs e)
{
if (s is not ImageButton { BindingContext : BaseDeal deal })
return;

// The removal goes out as a message rather than a direct call, so every registered recipient,
// including this page, is told of it.
WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.Id, deal.DealType));
}


async void Deal_Tapped(object s, EventArgs e)
{
// Checking IsWorking stops a second tap from starting another navigation while one is under way.
if (s is not ImageButton { BindingContext : BaseDeal deal } || WalletVM.IsWorking)
return;

await WalletVM.NavigateAsync(new DealDetails(deal));
}

async void Deal_TappedGesture(object s, EventArgs e)
{
// The check accepts any Element because the tap recognizers sit on borders, labels and layouts,
// not on image buttons.
if (s is not Element { BindingContext : BaseDeal deal } || WalletVM.IsWorking)
return;

await WalletVM.NavigateAsync(new DealDetails(deal));
}

/// <summary>
/// Page resources are searched first and application resources second; the result is null when
/// there is no current application.
/// </summary>
object FindResource(string key) =>
Resources.TryGetValue(key, out var value) ? value : Application.Current?.Resources[key];

DataTemplate CreateDealTemplate() => new DataTemplate(() =>
{
// Each call makes a new recognizer, so every view in a card gets its own.
TapGestureRecognizer DealTap()
{
var tap = new TapGestureRecognizer();
tap.Tapped += Deal_TappedGesture;
return tap;
}

var border = new Border
{
BackgroundColor = Colors.Gray,
Margin = new Thickness(0, 0, 0, 5),
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) }
};

// The border is gray by default and turns white while the deal's IsEnabled is true.
var enabledTrigger = new DataTrigger(typeof(Border)) { Binding = new Binding("IsEnabled"), Value = true };
enabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.White });
border.Triggers.Add(enabledTrigger);

// Queued deals get a 2-unit outline in the "Primary" resource color.
var queuedTrigger = new DataTrigger(typeof(Border)) { Binding = new Binding("DealType"), Value = Enums.DealTypes.QueuedDeal };
queuedTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = FindResource("Primary") });
queuedTrigger.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 2d });
border.Triggers.Add(queuedTrigger);

var shadow = new Shadow { Offset = new Point(10, 10), Radius = 10f, Opacity = 0.9f };
shadow.SetValue(Shadow.BrushProperty, FindResource("DealShadowColor"));
border.Shadow = shadow;

var grid = new Grid
{
Padding = new Thickness(5),
RowSpacing = 10,
MaximumHeightRequest = 110,
HeightRequest = 100,
RowDefinitions = { new RowDefinition() },
ColumnDefinitions =
{
new ColumnDefinition { Width = GridLength.Star },
new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
}
};

// The nearly transparent overlay covers the image and text columns, so a tap anywhere there opens
// the deal. It is added first, so it lies under the later children.
var tapOverlay = new Border { BackgroundColor = Colors.Transparent, Opacity = 0.02 };
Grid.SetColumn(tapOverlay, 0);
Grid.SetColumnSpan(tapOverlay, 2);
tapOverlay.GestureRecognizers.Add(DealTap());
grid.Children.Add(tapOverlay);

var dealImage = new ImageButton
{
StyleId = "dealImage",
HorizontalOptions = LayoutOptions.Center,
MaximumHeightRequest = 100,
MaximumWidthRequest = 100
};
dealImage.SetBinding(ImageButton.SourceProperty, "ImageSource");
Grid.SetColumn(dealImage, 0);
dealImage.Clicked += Deal_Tapped;

// The indicator's BindingContext is the image button, so "IsLoading" follows the image's loading
// state, not a property of the deal.
var loadingIndicator = new ActivityIndicator
{
BindingContext = dealImage,
Margin = new Thickness(10),
MaximumHeightRequest = 100,
Color = Colors.Black
};
loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
grid.Children.Add(loadingIndicator);
// The image is added after the indicator, so it is drawn on top.
grid.Children.Add(dealImage);

var details = new VerticalStackLayout
{
Margin = new Thickness(10),
Padding = new Thickness(10, 5, 5, 5),
VerticalOptions = LayoutOptions.Center,
HorizontalOptions = LayoutOptions.Start
};
Grid.SetColumn(details, 1);

var titleLabel = new Label
{
TextColor = Colors.Black,
FontSize = 15,
FontFamily = "",
FontAttributes = FontAttributes.Bold,
MaximumWidthRequest = 300,
MaxLines = 1,
LineBreakMode = LineBreakMode.TailTruncation,
FontAutoScalingEnabled = false
};
titleLabel.SetBinding(Label.TextProperty, "Title");
titleLabel.GestureRecognizers.Add(DealTap());
details.Children.Add(titleLabel);

var descriptionLabel = new Label
{
TextColor = Colors.Black,
FontSize = 10,
MaxLines = 2,
LineBreakMode = LineBreakMode.TailTruncation,
FontAutoScalingEnabled = false
};
descriptionLabel.SetBinding(Label.TextProperty, "Description");
descriptionLabel.GestureRecognizers.Add(DealTap());
// An empty Description hides the label. If Description is null, the binding resolves to nothing
// and the label stays visible.
var emptyDescriptionTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("Description.Length"), Value = 0 };
emptyDescriptionTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
descriptionLabel.Triggers.Add(emptyDescriptionTrigger);
details.Children.Add(descriptionLabel);

var progressGrid = new Grid
{
Margin = new Thickness(0, 8, 0, 0),
MinimumHeightRequest = 15,
HeightRequest = 15,
HorizontalOptions = LayoutOptions.Start
};
progressGrid.SetBinding(VisualElement.IsVisibleProperty, "HasProgressBar");

var progressBar = new HorizontalStackLayout();
// Each item in the deal's ProgressBar collection becomes one tic.
progressBar.SetBinding(BindableLayout.ItemsSourceProperty, "ProgressBar");
BindableLayout.SetItemTemplate(progressBar, CreateProgressTemplate());
progressBar.GestureRecognizers.Add(DealTap());
progressGrid.Children.Add(progressBar);
details.Children.Add(progressGrid);

var subtextLabel = new Label
{
TextColor = Colors.Black,
FontSize = 8
};
subtextLabel.SetBinding(Label.TextProperty, "Subtext");
subtextLabel.GestureRecognizers.Add(DealTap());
var emptySubtextTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("Subtext.Length"), Value = 0 };
emptySubtextTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
subtextLabel.Triggers.Add(emptySubtextTrigger);
details.Children.Add(subtextLabel);

grid.Children.Add(details);

var removeButton = new ImageButton
{
Source = ImageSource.FromFile("in_wallet"),
HeightRequest = 60,
WidthRequest = 60,
MaximumWidthRequest = 60,
Aspect = Aspect.AspectFit,
HorizontalOptions = LayoutOptions.Center
};
Grid.SetColumn(removeButton, 2);
removeButton.Clicked += RemoveDeal_Tap;
// Queued deals have no remove button.
var queuedRemoveTrigger = new DataTrigger(typeof(ImageButton)) { Binding = new Binding("DealType"), Value = Enums.DealTypes.QueuedDeal };
queuedRemoveTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
removeButton.Triggers.Add(queuedRemoveTrigger);
grid.Children.Add(removeButton);

border.Content = grid;
return border;
});

// One tic of a deal's progress bar (ProgressBar holds a bool a step).
DataTemplate CreateProgressTemplate() => new DataTemplate(() =>
{
var tic = new ProgressBar { Margin = new Thickness(2), WidthRequest = 25 };
// "." binds the item itself, so each tic shows its own step.
tic.SetBinding(ProgressBar.ProgressProperty, ".");
// The color is looked up each time a tic is created.
tic.SetValue(ProgressBar.ProgressColorProperty, FindResource("PPDark"));
return tic;
});
}
