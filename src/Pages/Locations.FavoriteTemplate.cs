/*
 * Builds the item template for the page's favorite-location list entirely in code, without XAML.
 * Each item is a rounded, shadowed white card holding a three-column grid: corporate logo, then
 * name, address and distance, then a remove-favorite button over the brand logo. The compiled
 * bindings expect each item's binding context to be a SyrenoAppLocation. Taps on the logos go to
 * Location_Tapped, taps on the text and empty space go to Location_TappedGesture, and the favorite
 * icon goes to BtnRemoveFavorite_Clicked. Colors come from GetTemplateResource, which checks the
 * page's resources before the application's.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Universal.ViewModels;
using Universal.Enums;
using Universal.Models;
using System.Runtime.InteropServices.JavaScript;
using Plugin.Maui.ScreenBrightness;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Shapes;
using PatronPoints.Net;

namespace Universal.Pages
{
    [QueryProperty(nameof(DefaultTab), "DefaultTab")]
    public partial class Locations : ContentPage
    {
        private DataTemplate CreateFavoriteLocationTemplate()
        {
            // The factory runs once for each card the list creates, so every card gets its own
            // views, handlers and gesture recognizers.
            return new DataTemplate(() =>
            {
                var card = new Border
                {
                    BackgroundColor = Colors.White,
                    Margin = new Thickness(8, 0),
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) },
                };

                // An offset of (5, 10) puts the shadow right of and below the card; its brush
                // comes from the DealShadowColor resource.
                var shadow = new Shadow
                {
                    Offset = new Point(5, 10),
                    Radius = 10f,
                    Opacity = 0.9f,
                };
                shadow.SetValue(Shadow.BrushProperty, GetTemplateResource("DealShadowColor"));
                card.Shadow = shadow;

                // The two star columns split what the fixed 50-unit action column leaves in a 1:2
                // ratio. For example, a 350-unit grid leaves 300, giving 100 to the logo and 200
                // to the details.
                var grid = new Grid
                {
                    Margin = new Thickness(5),
                    RowSpacing = 10,
                    MaximumHeightRequest = 100,
                    RowDefinitions = { new RowDefinition() },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(50)),
                    },
                };

                // This nearly invisible border spans the logo and details columns and is added
                // first, so it sits beneath the other views. It catches taps on the blank parts of
                // those columns.
                var tapArea = new Border
                {
                    BackgroundColor = Colors.Transparent,
                    Opacity = 0.02,
                };
                Grid.SetColumn(tapArea, 0);
                Grid.SetColumnSpan(tapArea, 2);
                tapArea.GestureRecognizers.Add(CreateLocationTap());
                grid.Children.Add(tapArea);

                var corporateLogo2 = new ImageButton
                {
                    StyleId = "corporateLogo2",
                    Margin = new Thickness(10, 10, 15, 10),
                    MaximumHeightRequest = 80,
                    MaximumWidthRequest = 80,
                    HorizontalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(corporateLogo2, 0);

                // The indicator's binding context is the logo button, not the location, so
                // IsLoading here is read from the button while its image loads. It shares column 0
                // with the logo and is added first, so the logo draws over it.
                var corporateLogoIndicator = new ActivityIndicator
                {
                    BindingContext = corporateLogo2,
                    Margin = new Thickness(10),
                    MaximumHeightRequest = 100,
                };
                corporateLogoIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                corporateLogoIndicator.SetBinding(VisualElement.IsEnabledProperty, "IsLoading");
                corporateLogoIndicator.SetValue(ActivityIndicator.ColorProperty, GetTemplateResource("PPDark"));
                grid.Children.Add(corporateLogoIndicator);

                // The typed lambda binding resolves CorporateLogoFileNameUrl from the card's
                // SyrenoAppLocation context, which the indicator does not share.
                corporateLogo2.SetBinding(ImageButton.SourceProperty, static (SyrenoAppLocation location) => location.CorporateLogoFileNameUrl);
                corporateLogo2.Clicked += Location_Tapped;
                grid.Children.Add(corporateLogo2);

                var details = new VerticalStackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    MaximumHeightRequest = 100,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                Grid.SetColumn(details, 1);

                // Tail truncation together with the 300-unit width cap keeps long names on one
                // line, ending in an ellipsis.
                var nameLabel = new Label
                {
                    TextColor = Colors.Black,
                    FontSize = 18,
                    FontFamily = "",
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold,
                    FontAutoScalingEnabled = false,
                    MaximumWidthRequest = 300,
                };
                nameLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.Name);
                // The labels sit above the tap area, so each one gets its own recognizer to keep
                // taps on text opening the location.
                nameLabel.GestureRecognizers.Add(CreateLocationTap());
                details.Children.Add(nameLabel);

                var addressLabel = new Label
                {
                    TextColor = Colors.Black,
                    FontAutoScalingEnabled = false,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 12,
                };
                addressLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.Address1);
                addressLabel.GestureRecognizers.Add(CreateLocationTap());
                details.Children.Add(addressLabel);

                // City, state and zip are separate bound labels with literal ", " and " " labels
                // between them, so they read as "City, ST 12345".
                var cityLine = new HorizontalStackLayout();

                var cityLabel = new Label
                {
                    TextColor = Colors.Black,
                    FontAutoScalingEnabled = false,
                    FontSize = 12,
                };
                cityLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.City);
                cityLabel.GestureRecognizers.Add(CreateLocationTap());
                cityLine.Children.Add(cityLabel);

                cityLine.Children.Add(new Label
                {
                    Text = ", ",
                    FontSize = 12,
                    FontAutoScalingEnabled = false,
                });

                var stateLabel = new Label
                {
                    FontAutoScalingEnabled = false,
                    TextColor = Colors.Black,
                    FontSize = 12,
                };
                stateLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.State);
                stateLabel.GestureRecognizers.Add(CreateLocationTap());
                cityLine.Children.Add(stateLabel);

                cityLine.Children.Add(new Label
                {
                    Text = " ",
                    FontAutoScalingEnabled = false,
                });

                var zipCodeLabel = new Label
                {
                    TextColor = Colors.Black,
                    FontAutoScalingEnabled = false,
                    FontSize = 12,
                };
                zipCodeLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.ZipCode);
                zipCodeLabel.GestureRecognizers.Add(CreateLocationTap());
                cityLine.Children.Add(zipCodeLabel);

                details.Children.Add(cityLine);

                var distanceLabel = new Label
                {
                    TextColor = Colors.Black,
                    FontSize = 10,
                    FontAutoScalingEnabled = false,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.End,
                };
                // The format shows two decimals, so a Distance of 3.456 displays as "3.46 miles
                // away".
                distanceLabel.SetBinding(Label.TextProperty, static (SyrenoAppLocation location) => location.Distance, stringFormat: "{0:F2} miles away");
                distanceLabel.GestureRecognizers.Add(CreateLocationTap());

                // The trigger hides the distance label when the bound Distance matches the -1
                // given as the trigger's Value.
                var hideUnknownDistance = new DataTrigger(typeof(Label))
                {
                    Binding = Binding.Create(static (SyrenoAppLocation location) => location.Distance),
                    Value = "-1",
                };
                hideUnknownDistance.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                distanceLabel.Triggers.Add(hideUnknownDistance);
                details.Children.Add(distanceLabel);

                grid.Children.Add(details);

                var actions = new VerticalStackLayout
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Spacing = 5,
                };
                Grid.SetColumn(actions, 2);

                // The icon is always the active-favorite image because every card in this list is
                // already a favorite. Its click handler is the only route to removing one from the
                // card.
                var removeFavoriteButton = new ImageButton
                {
                    Source = ImageSource.FromFile("favorite_active"),
                    MaximumHeightRequest = 30,
                    HeightRequest = 30,
                    MaximumWidthRequest = 30,
                    WidthRequest = 30,
                };
                removeFavoriteButton.Clicked += BtnRemoveFavorite_Clicked;
                actions.Children.Add(removeFavoriteButton);

                // This single-cell grid stacks the brand logo's loading indicator and the logo in
                // the same space.
                var brandLogoGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                };

                var brandLogo2 = new ImageButton
                {
                    StyleId = "brandLogo2",
                    MaximumHeightRequest = 30,
                    HeightRequest = 30,
                    MaximumWidthRequest = 30,
                    WidthRequest = 30,
                };

                // This indicator also binds to its logo button's IsLoading. It binds IsVisible as
                // well, so it takes no room once the brand logo has loaded.
                var brandLogoIndicator = new ActivityIndicator
                {
                    BindingContext = brandLogo2,
                    MaximumHeightRequest = 40,
                    MaximumWidthRequest = 40,
                };
                brandLogoIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                brandLogoIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
                brandLogoIndicator.SetValue(ActivityIndicator.ColorProperty, GetTemplateResource("PPDark"));
                brandLogoGrid.Children.Add(brandLogoIndicator);

                brandLogo2.SetBinding(ImageButton.SourceProperty, static (SyrenoAppLocation location) => location.BrandLogoFileNameUrl);
                brandLogo2.Clicked += Location_Tapped;
                brandLogoGrid.Children.Add(brandLogo2);

                actions.Children.Add(brandLogoGrid);
                grid.Children.Add(actions);

                card.Content = grid;
                return card;
            });
        }

        /// <summary>
        /// Returns a new recognizer on every call, each wired to Location_TappedGesture, so no two
        /// views share one instance.
        /// </summary>
        private TapGestureRecognizer CreateLocationTap()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += Location_TappedGesture;
            return tap;
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's, and
        /// returns null if neither has it. A null result goes straight into the SetValue calls for
        /// the shadow brush and indicator colors.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            // Application.Current is checked for null before its resources are read, so the lookup
            // does not throw when no application instance is available.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
