// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay (the served 1.8.1 throws on
// net10.0): the tablet that the Android stand-in plays.
using System;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom { Unknown, Phone, Tablet, Desktop, TV, Watch }

    public enum DevicePlatform { Unknown, Android, iOS, UWP, Tizen }

    public static class DeviceInfo
    {
        public static string Model => "AndroidHost";
        public static string Manufacturer => "stand-in";
        public static DeviceIdiom Idiom => DeviceIdiom.Tablet;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The stand-in tablet's screen in pixels: 1280x800 at density 1.</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1280, 800, 1);
    }
}
