// Stand-in for Xamarin.Essentials (its netstandard build throws on device APIs): the display,
// device and app facts of the phone this app runs as here (an Android phone, 1080x1920 at density 3).
using System;

namespace Xamarin.Essentials
{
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
        public static DisplayInfo MainDisplayInfo
        {
            // A fixed 1080x1920 display at density 3 on any machine, where Xamarin.Essentials
            // reads the real screen.
            get { return new DisplayInfo(1080, 1920, 3); }
        }

        public static bool KeepScreenOn { get; set; }
    }

    public struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android
        {
            get { return new DevicePlatform("Android"); }
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }
    }

    public struct DeviceIdiom
    {
        private readonly string name;

        private DeviceIdiom(string name)
        {
            this.name = name;
        }

        public static DeviceIdiom Phone
        {
            get { return new DeviceIdiom("Phone"); }
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform
        {
            get { return DevicePlatform.Android; }
        }

        public static DeviceIdiom Idiom
        {
            get { return DeviceIdiom.Phone; }
        }

        public static Version Version
        {
            get { return new Version(10, 0); }
        }
    }

    public static class AppInfo
    {
        public static string VersionString
        {
            get { return "1.0.0"; }
        }
    }
}
