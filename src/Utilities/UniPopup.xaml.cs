/*
 * Builds a Mopups popup page from a ModalModel: a bordered card whose stack gets an optional
 * colored title, the message, an optional date selector, an optional extra detail view and a grid
 * of buttons. The constructor does all layout once. After that, button clicks and the back button
 * share one closing path, which re-enables the model's Control and pops the popup. Each button
 * with a Behavior runs it first and passes whether the date selector reports verified.
 * AutoSizeLabel shrinks the title font so a single-line title fits its parent.
 */
using Microsoft.Maui.Platform;
using Mopups.Animations;
using Mopups.Enums;
using Mopups.Pages;
using Mopups.Services;
using Universal.Models;
using Universal.Utilities;

namespace Universal;

public partial class UniPopup : PopupPage
{
    /// <summary>
    /// Kept so the close paths can reach Control after construction.
    /// </summary>
    private ModalModel Model;

    public UniPopup(ModalModel model)
    {
        Model = model;

	    // Must run before bd and vsl are touched, because the named elements from the markup are
	    // assigned here.
	    InitializeComponent();
        
        Grid title = new Grid()
        {
            BackgroundColor = model.HeaderBG,
            HorizontalOptions = LayoutOptions.Fill,
            Padding = 15,
            ColumnDefinitions =
            {
                new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            }
        };
        
        AutoSizeLabel lbl = new AutoSizeLabel() 
        {
            Text = model.Title, 
            TextColor = model.HeaderFG, 
            FontSize = 22,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center, 
            Margin = 0, 
            FontAutoScalingEnabled = false, 
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = model.HeaderBG,
            Padding = 0,
            LineBreakMode = LineBreakMode.NoWrap
        };
        
        title.Add(lbl);
        title.SetColumn(lbl, 0);

        Label message = new Label()
        {
            Text = model.Message,
            TextColor = model.MessageFG,
            Margin = 20,
            FontSize = model.MessageFontSize > 0 ? model.MessageFontSize : 18, 
            FontAttributes = FontAttributes.Bold, 
            FontAutoScalingEnabled = false,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        bd.TranslationY = model.OffsetY;
        bd.TranslationX = model.OffsetX;
        bd.WidthRequest = model.Width;

        // Only positive heights are applied here; zero is handled after the content is added.
        if (model.Height > 0)
        {
            bd.HeightRequest = model.Height;
        }
        
        bd.BackgroundColor = model.MessageBG;
        bd.StrokeThickness = 0;
        bd.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
        {
            CornerRadius = new CornerRadius(model.CornerRadius)
        };
        try
        {
            if(!String.IsNullOrEmpty(model.BackgroundImage))
            {
                Image bgImage = new Image()
                {
                    Source = model.BackgroundImage, 
                    Opacity = 0.2, 
                    Aspect = Aspect.AspectFit
                };

            }
        }
        catch (Exception ex) { }

        // With a null or empty title the header grid is still built but never added to the stack.
        if(!String.IsNullOrEmpty(model.Title))
        { vsl.Add(title); }

        vsl.Add(message);
        
        // Declared outside the if so the click lambdas below can capture it. It stays null when
        // the selector is off, and those buttons then use the lambda that passes false.
        DateSelection date = null;
        if (model.IncludeDateSelector)
        {
            date = new DateSelection();
            Grid controlGrid = date.BuildControl(); 
            vsl.Add(controlGrid);
        }
        
        if(model.AdditionalDetail is not null) 
        {
            vsl.Add(model.AdditionalDetail);
        }

        if (model.BB.Length > 0)
        {
            Grid Buttons = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = 10
            };

            // Ceiling division, which assumes ButtonsPerLine is at least 1. Example: 5 buttons at
            // 3 per line gives (5+3-1)/3 = 2 rows.
            int RowCount = (model.BB.Length + model.ButtonsPerLine -1) / model.ButtonsPerLine; 
            for(int i = 0; i < RowCount; i++)
            {
                Buttons.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
            }

            // Columns are capped at the button count, so 2 buttons at 3 per line give 2 equal
            // columns instead of leaving an empty third one.
            for(int i = 0; i < Math.Min(model.ButtonsPerLine, model.BB.Length); i++)
            {
                Buttons.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
            }

            int buttonIndex = 0; 
            foreach(var bb in model.BB)
            {
                Button btn = new Button()
                {
                    Text = bb.Text,
                    BackgroundColor = bb.BtnBg,
                    TextColor = bb.BtnFg,
                    BorderColor = bb.BtnFg,
                    HorizontalOptions = LayoutOptions.Fill,
                    FontAutoScalingEnabled = false,
                    FontAttributes = FontAttributes.Bold,
                    Margin = 5, 
                    BorderWidth = 0
                }; 
                
                // Handlers run in subscription order, so a Behavior always runs before CloseButton
                // pops the page.
                if (bb.Behavior is null)
                {
                    btn.Clicked += CloseButton;
                }
                else
                {
                    if(!model.IncludeDateSelector)
                    {
                        btn.Clicked += (sender, args) =>
                        {
                            bb.Behavior.Invoke(sender, args, false);
                        };
                    }
                    else
                    {
                        btn.Clicked += (sender, args) =>
                        {
                            // Reads Verified when the button is clicked, not when the popup is
                            // built.
                            bb.Behavior.Invoke(sender, args, date.Verified);
                        };
                    }
                    
                    btn.Clicked += CloseButton;
                }

                Buttons.Children.Add(btn);
                // Fills the grid row by row: with 3 per line, index 4 lands at row 1, column 1.
                Buttons.SetRow(btn, buttonIndex / model.ButtonsPerLine);
                Buttons.SetColumn(btn, buttonIndex % model.ButtonsPerLine);
                buttonIndex++; 
            }; 

            vsl.Add(Buttons);
        }

        // Zero means auto-size: NaN clears the size request so the border fits its content.
        if(model.Height == 0)
        {
            bd.HeightRequest = Double.NaN;
        }

        if(model.Width == 0)
        {
            bd.WidthRequest = Double.NaN;
        }

    }
    /// <summary>
    /// Shared by every button. It re-enables the model's Control if one is set, then pops the top
    /// popup. Any exception is only written out through DebugMessage.
    /// </summary>
    private void CloseButton(object sender, EventArgs e)
    {
        try
        {
            if (Model.Control is not null)
            {
                Model.Control.IsEnabled = true;
            }

            MopupService.Instance.PopAsync();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }

    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            if (Model.Control is not null)
            {
                Model.Control.IsEnabled = true;
            }

            MopupService.Instance.PopAsync();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }


        // Returning true marks the back press as handled, so the platform does not navigate back
        // on its own; the call above closes the popup instead.
        return true;
    }

    public class AutoSizeLabel : Label
    {
        protected override void OnSizeAllocated(double width, double height)
        {
            if (width < 0 || height < 0)
            {
                // There seems to be a bug that calls SizeAllocated with -1 as the height.  
                // So we just use a default to calculate, which seems to work OK. 
                width = 300;
                height = 300;
            }

            base.OnSizeAllocated(width, height);
            // We need to have a parent view which is what would constrain the width of the view.  
            if (Parent is View v)
            {
                // We are setting a maximum of 80% width with a starting font of 22; 

                double maxWidth = v.Width * 0.8;
                // Measures with no constraint to get the full single-line width at the current
                // font size.
                Microsoft.Maui.Graphics.Size total = Measure(Double.PositiveInfinity, Double.PositiveInfinity);

                if (maxWidth > 0 && total.Width > maxWidth)
                {
                    // Scales the font by the overflow ratio: a parent width of 400 gives maxWidth
                    // 320, and a title measuring 400 wide at size 22 becomes 22 × 320 / 400 =
                    // 17.6.
                    FontSize = FontSize * (maxWidth / total.Width);
                }
            }
        }
    }
}
