/*
 * A card-style view: the constructor wraps the given content in a white, padded Border with
 * rounded corners and a drop shadow, and the class exposes a bindable Point Position.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Universal.Events;
using Universal.Utilities;

namespace Universal.Views.Modals;

public class LocationSelectionPopup : ContentView
{
    public static readonly BindableProperty PositionProperty = BindableProperty.Create(
    nameof(Position),
    typeof(Point),
    typeof(LocationSelectionPopup));

    public LocationSelectionPopup(View content)
    {
        this.Content = new Border
        {
            BackgroundColor = Colors.White,
            StrokeShape = (new RoundRectangle
            {
                CornerRadius = new CornerRadius(10),
            }),
            Padding = 10,
            Content = content,
            Shadow = new Microsoft.Maui.Controls.Shadow
            {
                Offset = new Point(10, 10),
                Opacity = 90f,
                Radius = 10f,
                Brush = new Microsoft.Maui.Controls.SolidColorBrush(StaticUtilities.ppDealShadowColor)
            }
        };

        // With no proportional flags, AbsoluteLayout bounds set on this view are read as absolute
        // units; Position is only stored, and nothing here moves the view.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
    }

    public Point Position
    {
        get { return (Point)(GetValue(PositionProperty)); }
        set { SetValue(PositionProperty, value); }
    }
}
