// Stand-in for Essentials' Share (Microsoft.Maui.ApplicationModel.DataTransfer).
// The share sheet prints what it was asked.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public abstract class ShareRequestBase
{
    public string Title { get; set; }
}

public class ShareTextRequest : ShareRequestBase
{
    public string Text { get; set; }
}

public static class Share
{
    public static Task RequestAsync(ShareTextRequest request)
    {
        // Only logs and finishes at once; MAUI opens the system share sheet.
        StandIn.Log.Write($"[share] {request.Title}: {request.Text}");
        return Task.CompletedTask;
    }
}
