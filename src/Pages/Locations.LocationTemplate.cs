/*
 * Builds, in code, the card that the Locations page shows for each location. The card binds to a
 * location item's name, address, city, state, zip, distance, favorite flag and two logo URLs.
 * Inside a rounded, shadowed border, a three-column grid holds a corporate logo, a stack of text
 * details, and an action column with a favorite toggle and a brand logo. Taps on the logos and the
 * overlay go to Location_Tapped, taps on the text labels go to Location_TappedGesture, and the
 * favorite button goes to BtnToggleFavorite_Clicked. Shadow and spinner colors come from
 * GetResource, which checks the page's resources before the application's.
 */
using Mopups.Services;
using Universal.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Universal.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;


namespace Universal.Pages;

[QueryProperty(nameof(DefaultTab), "DefaultTab")]
public partial class Locations : ContentPage
{
    /// <summary>
    /// Looks in the page's own dictionary first, so a page entry overrides an application entry
    /// with the same key. Returns null when neither dictionary has the key or there is no current
    /// Application, and callers hand the result to SetValue without checking it.
    /// </summary>
    private object GetResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            return appValue;

        return null;
    }

    private DataTemplate CreateLocationItemTemplate()
    {
        // The factory runs once for each realized item, so every card gets fresh controls and
        // gesture recognizers. Only the page's handlers and resource lookups are shared between
        // cards.
        return new DataTemplate(() =>
        {
            var card = new Border
            {
                BackgroundColor = Colors.White,
                Margin = new Thickness(8, 0),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) }
            };

            var shadow = new Shadow
            {
                Offset = new Point(5, 10),
                Radius = 10f,
                Opacity = 0.9f
            };
            // The brush is set through SetValue because GetResource returns object, so whatever
            // the resource holds is applied as the shadow brush.
            shadow.SetValue(Shadow.BrushProperty, GetResource("DealShadowColor"));
            card.Shadow = shadow;

            var grid = new Grid
            {
                Margin = new Thickness(5),
                RowSpacing = 10,
                MaximumHeightRequest = 100
            };
            // A single row holds everything, and MaximumHeightRequest caps it at 100.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            // The action column is a fixed 50 units and the other two share what is left 1:2. For
            // example, a 350-wide grid leaves 300, giving the logo column 100 and the details
            // column 200 (before margins).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // Nearly invisible overlay so the whole left side of the card reacts to taps
            var overlay = new Border
            {
                BackgroundColor = Colors.Transparent,
                Opacity = 0.02
            };
            Grid.SetColumn(overlay, 0);
            // The overlay covers the logo and details columns. Because it is added before the
            // other children, controls added later sit on top of it and handle their own taps, and
            // the overlay catches taps on the empty space between them.
            Grid.SetColumnSpan(overlay, 2);
            var overlayTap = new TapGestureRecognizer();
            overlayTap.Tapped += Location_Tapped;
            overlay.GestureRecognizers.Add(overlayTap);
            grid.Children.Add(overlay);

            var corporateLogo = new ImageButton
            {
                StyleId = "corporateLogo",
                Margin = new Thickness(0, 0, 2, 0),
                MaximumHeightRequest = 80,
                MaximumWidthRequest = 80,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(corporateLogo, 0);
            corporateLogo.SetBinding(ImageButton.SourceProperty, "CorporateLogoFileNameUrl");
            // Location_Tapped serves both this Clicked event and the overlay's Tapped event, so
            // the handler is written against the base EventArgs.
            corporateLogo.Clicked += Location_Tapped;

            // Its BindingContext is the logo button, not the location item. IsLoading therefore
            // tracks the button's image load, and the spinner shows only while the logo is being
            // fetched.
            var corporateLogoLoading = new ActivityIndicator
            {
                BindingContext = corporateLogo,
                Margin = new Thickness(10),
                MaximumHeightRequest = 80
            };
            corporateLogoLoading.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            corporateLogoLoading.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            corporateLogoLoading.SetValue(ActivityIndicator.ColorProperty, GetResource("PPDark"));
            // The spinner has no column set, so it defaults to column 0, the logo's cell. It is
            // added before the logo so the logo draws over it once loaded.
            grid.Children.Add(corporateLogoLoading);

            grid.Children.Add(corporateLogo);

            var details = new VerticalStackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                MaximumHeightRequest = 100,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(details, 1);

            var nameLabel = new Label
            {
                TextColor = Colors.Black,
                FontSize = 18,
                FontFamily = "",
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontAutoScalingEnabled = false,
                MaximumWidthRequest = 300
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            var nameTap = new TapGestureRecognizer();
            // Text labels use Location_TappedGesture rather than Location_Tapped. Each label gets
            // its own recognizer because one recognizer instance belongs to one view.
            nameTap.Tapped += Location_TappedGesture;
            nameLabel.GestureRecognizers.Add(nameTap);
            details.Children.Add(nameLabel);

            var addressLabel = new Label
            {
                TextColor = Colors.Black,
                FontAutoScalingEnabled = false,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12
            };
            addressLabel.SetBinding(Label.TextProperty, "Address1");
            var addressTap = new TapGestureRecognizer();
            addressTap.Tapped += Location_TappedGesture;
            addressLabel.GestureRecognizers.Add(addressTap);
            details.Children.Add(addressLabel);

            var cityLine = new HorizontalStackLayout();

            var cityLabel = new Label
            {
                TextColor = Colors.Black,
                FontAutoScalingEnabled = false,
                FontSize = 12
            };
            cityLabel.SetBinding(Label.TextProperty, "City");
            var cityTap = new TapGestureRecognizer();
            cityTap.Tapped += Location_TappedGesture;
            cityLabel.GestureRecognizers.Add(cityTap);
            cityLine.Children.Add(cityLabel);

            // The comma separator has no tap recognizer and no explicit TextColor, unlike the
            // bound labels around it.
            cityLine.Children.Add(new Label
            {
                Text = ", ",
                FontSize = 12,
                FontAutoScalingEnabled = false
            });

            var stateLabel = new Label
            {
                TextColor = Colors.Black,
                FontAutoScalingEnabled = false,
                FontSize = 12
            };
            stateLabel.SetBinding(Label.TextProperty, "State");
            var stateTap = new TapGestureRecognizer();
            stateTap.Tapped += Location_TappedGesture;
            stateLabel.GestureRecognizers.Add(stateTap);
            cityLine.Children.Add(stateLabel);

            cityLine.Children.Add(new Label
            {
                Text = " ",
                FontAutoScalingEnabled = false
            });

            var zipLabel = new Label
            {
                TextColor = Colors.Black,
                FontAutoScalingEnabled = false,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12
            };
            zipLabel.SetBinding(Label.TextProperty, "ZipCode");
            var zipTap = new TapGestureRecognizer();
            zipTap.Tapped += Location_TappedGesture;
            zipLabel.GestureRecognizers.Add(zipTap);
            cityLine.Children.Add(zipLabel);

            details.Children.Add(cityLine);

            var distanceLabel = new Label
            {
                TextColor = Colors.Black,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                FontAutoScalingEnabled = false,
                VerticalOptions = LayoutOptions.End
            };
            // The string format rounds to two decimals. For example, a Distance of 3.14159
            // displays as "3.14 miles away".
            distanceLabel.SetBinding(Label.TextProperty, new Binding("Distance", stringFormat: "{0:F2} miles away"));
            var distanceTap = new TapGestureRecognizer();
            distanceTap.Tapped += Location_TappedGesture;
            distanceLabel.GestureRecognizers.Add(distanceTap);
            // Hides the distance label when the bound Distance matches the trigger value "-1".
            // Otherwise the label stays visible and shows the formatted text.
            var noDistanceTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Distance"),
                Value = "-1"
            };
            noDistanceTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            distanceLabel.Triggers.Add(noDistanceTrigger);
            details.Children.Add(distanceLabel);

            grid.Children.Add(details);

            var actions = new VerticalStackLayout
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 5
            };
            Grid.SetColumn(actions, 2);

            var favoriteButton = new ImageButton
            {
                MaximumHeightRequest = 30,
                HeightRequest = 30,
                MaximumWidthRequest = 30,
                WidthRequest = 30
            };
            favoriteButton.Clicked += BtnToggleFavorite_Clicked;
            // The favorite icon is driven entirely by these two triggers on IsFavorite. If
            // IsFavorite is neither True nor False, no setter applies and the button has no
            // Source. The click handler does not set the image here.
            var favoriteActiveTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("IsFavorite"),
                Value = "True"
            };
            favoriteActiveTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("favorite_active") });
            favoriteButton.Triggers.Add(favoriteActiveTrigger);
            var favoriteInactiveTrigger = new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("IsFavorite"),
                Value = "False"
            };
            favoriteInactiveTrigger.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("favorite_inactive") });
            favoriteButton.Triggers.Add(favoriteInactiveTrigger);
            actions.Children.Add(favoriteButton);

            // A one-cell grid stacks the brand spinner and the brand logo in the same spot, the
            // same way the corporate logo and its spinner are stacked.
            var brandGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            var brandLogo = new ImageButton
            {
                StyleId = "brandLogo",
                MaximumHeightRequest = 30,
                HeightRequest = 30,
                MaximumWidthRequest = 30,
                WidthRequest = 30
            };
            brandLogo.SetBinding(ImageButton.SourceProperty, "BrandLogoFileNameUrl");
            brandLogo.Clicked += Location_Tapped;

            // As with the corporate logo, the spinner binds to the brand button's own IsLoading,
            // not to the location item.
            var brandLogoLoading = new ActivityIndicator
            {
                BindingContext = brandLogo,
                MaximumHeightRequest = 40,
                MaximumWidthRequest = 40
            };
            brandLogoLoading.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            brandLogoLoading.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            brandLogoLoading.SetValue(ActivityIndicator.ColorProperty, GetResource("PPDark"));
            brandGrid.Children.Add(brandLogoLoading);

            brandGrid.Children.Add(brandLogo);

            actions.Children.Add(brandGrid);
            grid.Children.Add(actions);

            // The border is the template's root. The list hosting the template sets its
            // BindingContext to the item, and every child inherits it except the two spinners,
            // which override it.
            card.Content = grid;
            return card;
        });
    }
}
