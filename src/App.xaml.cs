using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App;

public partial class App : Application
{
    // MSAL's parent window: the Android activity (set by MainActivity).
    public static object ParentWindow { get; set; }

    public App(LocalDatabaseService db)
    {
        InitializeComponent();

        // The tables must exist before the first page loads; run off the UI thread so that
        // SQLite's continuations cannot deadlock against this wait.
        Task.Run(() => db.InitializeTablesAsync()).Wait();

        // The shell is built only after the tables exist, so its first page can query them.
        MainPage = new AppShell();
    }
}
