// Stand-in for MAUI Essentials' DeviceInfo and DeviceDisplay: fixed values for the Android phone the app was written for.
namespace Microsoft.Maui.Devices;

public readonly struct DevicePlatform(string name)
{
    public static DevicePlatform Android { get; } = new("Android");
    public override string ToString() => name ?? "";
}

public interface IDeviceInfo
{
    DevicePlatform Platform { get; }
    string Model { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new StandInDevice();

    sealed class StandInDevice : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
        public string Model => "RenmeNex stand-in device";
    }
}

public readonly struct DisplayInfo(double density)
{
    public double Density => density;
}

public static class DeviceDisplay
{
    public static DisplayInfo MainDisplayInfo => new(1.0);
}
