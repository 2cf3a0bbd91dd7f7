// Stand-in for Plugin.Maui.ScreenBrightness.
// The screen's brightness (0 to 1) keeps the value last set.
namespace Plugin.Maui.ScreenBrightness;

public interface IScreenBrightness
{
    float Brightness { get; set; }
}

public static class ScreenBrightness
{
    public static IScreenBrightness Default { get; } = new ScreenBrightnessImplementation();

    sealed class ScreenBrightnessImplementation : IScreenBrightness
    {
        /// <summary>The user's brightness until the app sets one.</summary>
        public float Brightness { get; set; } = 0.5f;
    }
}
