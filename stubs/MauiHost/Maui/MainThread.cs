// Stand-in for Microsoft.Maui.ApplicationModel.MainThread of the MAUI host: a server has no UI
// thread, so the work runs on the thread pool; Blazor components marshal through InvokeAsync.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static void BeginInvokeOnMainThread(Action is_) => Task.Run(is_);
}
