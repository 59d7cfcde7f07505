// Stand-in for MAUI Essentials' Browser and MainThread: no browser here (addresses are recorded and printed), one thread.
namespace Microsoft.Maui.ApplicationModel;

public interface IBrowser
{
    Task<bool> OpenAsync(string uri);
}

public static class Browser
{
    public static List<string> Opened { get; } = new();
    public static IBrowser Default { get; } = new RecordingBrowser();

    sealed class RecordingBrowser : IBrowser
    {
        public Task<bool> OpenAsync(string uri)
        {
            lock (Opened) Opened.Add(uri);
            Console.WriteLine($"Browser: open {uri}");
            return Task.FromResult(true);
        }
    }
}

public static class MainThread
{
    public static void BeginInvokeOnMainThread(Action action) => action();
}
