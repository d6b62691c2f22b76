/*
 * Static flags for platform, idiom, app language and country, and phone screen size. Every size
 * flag reads the main display's height divided by density, so it compares device-independent
 * units; iPhone flags match one exact height, while Android flags take half-open ranges that
 * together cover every height from 0 up. Nothing is cached, so each read queries the display
 * again.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CylaRen.Helpers
{
    /// <summary>
    /// What kind of device and screen the app runs on, and its language and country settings.
    /// Screen flags compare the main display's height in device-independent units.
    /// </summary>
    public static class AppDevice
    {
        public static bool IsAndroid => Device.RuntimePlatform == Device.Android;
        public static bool IsiOS => Device.RuntimePlatform == Device.iOS;
        public static bool IsPhone => Device.Idiom == TargetIdiom.Phone;
        public static bool IsTablet => Device.Idiom == TargetIdiom.Tablet;
        public static bool IsMobileApp => IsAndroid || IsiOS;

        public static bool IsAppLanguage_zhCN => LocalPref.LanguageCode == LocalPref.LANGUAGE_CODE_zh_CN;
        public static bool IsAppCountry_zhCN => LocalPref.CountryCode == "CN";

        static double Height
        {
            get
            {
                var info = DeviceDisplay.MainDisplayInfo;
                // Density 0 would divide to infinity, so raw pixels are used then; e.g. height
                // 2436 at density 3 gives 812.
                return info.Density > 0 ? info.Height / info.Density : info.Height;
            }
        }

        static bool IsiPhoneHeight(double h) => IsiOS && IsPhone && Height == h;
        static bool IsAndroidPhoneHeight(double min, double max) => IsAndroid && IsPhone && Height >= min && Height < max;

        public static bool IsIPhone47 => IsiPhoneHeight(667);
        public static bool IsIPhone55 => IsiPhoneHeight(736);
        public static bool IsIPhone58 => IsiPhoneHeight(812);
        /// <summary>
        /// Height 896 is split by density: below 3 is this flag, 3 or more is IsIPhoneMax.
        /// </summary>
        public static bool IsIPhone61 => IsiPhoneHeight(896) && DeviceDisplay.MainDisplayInfo.Density < 3;
        public static bool IsIPhoneMax => IsiPhoneHeight(896) && DeviceDisplay.MainDisplayInfo.Density >= 3;
        public static bool IsIPhone12_61 => IsiPhoneHeight(844);
        public static bool IsIPhone12Max_67 => IsiPhoneHeight(926);
        public static bool IsIPhone14 => IsiPhoneHeight(852);

        /// <summary>
        /// Lower bound is inclusive and upper exclusive, so exactly 683 counts as IsAndroidPhone55.
        /// </summary>
        public static bool IsAndroidPhone5 => IsAndroidPhoneHeight(0, 683);
        public static bool IsAndroidPhone55 => IsAndroidPhoneHeight(683, 740);
        public static bool IsAndroidPhone6 => IsAndroidPhoneHeight(740, 780);
        public static bool IsAndroidPhone62 => IsAndroidPhoneHeight(780, 820);
        public static bool IsAndroidPhone64 => IsAndroidPhoneHeight(820, 860);
        public static bool IsAndroidPhone67 => IsAndroidPhoneHeight(860, double.MaxValue);
    }
}
