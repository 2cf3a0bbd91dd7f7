// Stand-in for CommunityToolkit.Maui's Toast (CommunityToolkit.Maui.Alerts; ToastDuration in .Core).
// A toast prints one line when shown.
namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }

    public class Toast : IToast
    {
        string _text;

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { _text = message };

        public Task Show(CancellationToken token = default)
        {
            StandIn.Log.Write($"[toast] {_text}");
            return Task.CompletedTask;
        }
    }
}
