// Stand-in for Mopups (Mopups.Pages, .Services, .Animations, .Enums, .Hosting).
// Popup pages pushed onto a stack: each push prints one line with what the popup says and makes it appear, each pop
// makes it disappear.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Mopups.Enums;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Mopups.Interfaces
{
    public interface IPopupAnimation { }
}

namespace Mopups.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get => Get<IPopupAnimation>(); set => Set(value); }
        public bool CloseWhenBackgroundIsClicked { get => Get(true); set => Set(value); }
    }
}

namespace Mopups.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    public static class MopupService
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        sealed class PopupNavigation : IPopupNavigation
        {
            readonly List<PopupPage> _stack = new();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (_stack)
                        return _stack.ToList();
                }
            }

            /// <summary>
            /// The animate argument is ignored, so no animation plays and the returned task is
            /// already complete; Mopups itself animates the popup in when animate is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                    _stack.Add(page);
                StandIn.Log.Write($"[popup] {page.GetType().Name}: {StandIn.Popups.Describe(page)}");
                page.SendAppearing();
                return Task.CompletedTask;
            }

            /// <summary>
            /// The animate argument is ignored here too, so no exit animation plays; Mopups
            /// animates the popup out when animate is true.
            /// </summary>
            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        throw new InvalidOperationException("No Page in PopupStack");
                    page = _stack[^1];
                    _stack.RemoveAt(_stack.Count - 1);
                }
                StandIn.Log.Write($"[popup] close {page.GetType().Name}");
                page.SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Mopups needs nothing registered here.</summary>
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}
