namespace mivalix.RenmeNex.App.Platforms.Android;

public class MainActivity : MauiAppCompatActivity
{
    // The running activity: MSAL's parent for interactive sign-in.
    public static MainActivity Instance { get; private set; }

    // Android creates the activity when the app starts.
    public MainActivity()
    {
        Instance = this;
        // App.ParentWindow and Instance always refer to the newest activity.
        App.ParentWindow = this;
    }
}
