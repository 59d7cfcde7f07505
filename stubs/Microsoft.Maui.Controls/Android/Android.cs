// Stand-in for the Android base types that the app names (MauiAppCompatActivity, Android.Runtime, the resource designer).
namespace Microsoft.Maui
{
    // There is no Android here: a host constructs the activity to do Android's part of the start.
    public class MauiAppCompatActivity
    {
        public MauiAppCompatActivity() { }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}
