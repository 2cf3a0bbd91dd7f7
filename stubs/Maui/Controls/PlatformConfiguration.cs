// Stand-in for Microsoft.Maui.Controls.PlatformConfiguration: src/ imports the namespace and calls nothing from it.
namespace Microsoft.Maui.Controls.PlatformConfiguration;

public sealed class iOS { }
