// Stand-in for the Xamarin.Essentials device APIs the apps call (the served package throws off-device):
// the main thread is whatever thread asks, the platform and display are those of this machine.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public struct DevicePlatform
    {
        readonly string name;
        public DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public override string ToString() => name ?? "Unknown";
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Unknown;
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation) => Orientation = orientation;
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(DisplayOrientation.Portrait);
    }
}
