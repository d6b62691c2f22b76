/*
 * Stores user settings and session values in the platform's key-value store through
 * Xamarin.Essentials Preferences, so they survive app restarts. Each value pairs a private key
 * constant with a setter and a getter, written either as Set/Get methods or as a static property.
 * Every getter supplies a default when its key has never been written. Most string defaults are
 * "NA", which Util.NotEmptyNotNA and Util.EmptyOrNA treat as no value.
 */
using Xamarin.Essentials;

namespace CylaRen.Helpers
{
    public static class LocalPref
    {
        // Properties
        const string KeyIsThemeDark = "_isThemeDark_";
        /// <summary>
        /// Saved values are found only through these key strings; changing one makes earlier values
        /// unreachable, and the getter falls back to its default.
        /// </summary>
        const string KeyIsLoggedIn = "_isLoggedin_";
        const string KeyAccessToken = "_accesstoken_";
        const string KeyIsAutoplayVideo = "_isautoplayvideo_";
        const string KeyIsSaveVideo = "_issavevideo_";
        const string KeyIsEmailNotify = "_isemailnotify_";
        const string KeyIsSocialNetworkUS = "_issocialnetworkUS_";
        const string KeyUserID = "_userid_";
        const string KeyFullName = "_firstname_";
        const string KeyEmail = "_emailaddress_";
        const string KeyProdName = "_prodname_";
        const string KeyProdSerial = "_prodserialnumber_";
        const string KeyUserType = "_usertype_";
        const string KeyLanguageCode = "_languagecode_";
        const string KeyCountryCode = "_countrycode_";

        // Language codes as LanguageCode stores them, and the "no category" value.
        public const string LANGUAGE_CODE_en_US = "en-US";
        public const string LANGUAGE_CODE_zh_CN = "zh-CN";
        public const string LANGUAGE_CODE_es_ES = "es-ES";
        public const string LANGUAGE_CODE_fr_FR = "fr-FR";
        public const string LANGUAGE_CODE_ko_KR = "ko-KR";
        /// <summary>
        /// Has the same text as the "NA" defaults the string getters return.
        /// </summary>
        public const string CATEGORY_NA = "NA";

        public static void SetIsLoggedIn(bool isLoggedIn)
        {
            Preferences.Set(KeyIsLoggedIn, isLoggedIn);
        }

        public static bool GetIsLoggedIn()
        {
            // False until SetIsLoggedIn(true) has stored true.
            return Preferences.Get(KeyIsLoggedIn, false);
        }

        public static void SetAccessToken(string token)
        {
            Preferences.Set(KeyAccessToken, token);
        }

        public static string GetAccessToken()
        {
            // Returns "NA", not null, when no token was saved, so a null check alone does not
            // detect a missing token; Util.NotEmptyNotNA rejects both.
            return Preferences.Get(KeyAccessToken, "NA");
        }

        public static void SetUserID(string userID)
        {
            Preferences.Set(KeyUserID, userID);
        }

        public static string GetUserID()
        {
            return Preferences.Get(KeyUserID, "NA");
        }

        public static void SetIsThemeDark(bool isThemeDark)
        {
            Preferences.Set(KeyIsThemeDark, isThemeDark);
        }

        public static bool GetIsThemeDark()
        {
            // A fresh install reads as dark theme; autoplay, email notify and the US social
            // network flag also default to true, while saved videos defaults to false.
            return Preferences.Get(KeyIsThemeDark, true);
        }

        public static void SetIsAutoplayVideo(bool isAutoPlay)
        {
            Preferences.Set(KeyIsAutoplayVideo, isAutoPlay);
        }

        public static bool GetIsAutoplayVideo()
        {
            return Preferences.Get(KeyIsAutoplayVideo, true);
        }

        public static void SetIsSaveVideos(bool isSaveVideo)
        {
            Preferences.Set(KeyIsSaveVideo, isSaveVideo);
        }

        public static bool GetIsSaveVideos()
        {
            return Preferences.Get(KeyIsSaveVideo, false);
        }

        public static void SetIsEmailNotify(bool isEmailNotify)
        {
            Preferences.Set(KeyIsEmailNotify, isEmailNotify);
        }

        public static bool GetIsEmailNotify()
        {
            return Preferences.Get(KeyIsEmailNotify, true);
        }

        public static void SetIsSocialNetworkUS(bool isUS)
        {
            Preferences.Set(KeyIsSocialNetworkUS, isUS);
        }

        public static bool GetIsSocialNetworkUS()
        {
            return Preferences.Get(KeyIsSocialNetworkUS, true);
        }

        /// <summary>
        /// The setter stores whatever string it gets under KeyFullName; the getter gives "NA" when
        /// unset.
        /// </summary>
        public static string FullName
        {
            get => Preferences.Get(KeyFullName, "NA");
            set => Preferences.Set(KeyFullName, value);
        }

        public static string UserEmail
        {
            get => Preferences.Get(KeyEmail, "NA");
            set => Preferences.Set(KeyEmail, value);
        }

        public static void SetProductName(string prodName)
        {
            Preferences.Set(KeyProdName, prodName);
        }

        public static string GetProductName()
        {
            return Preferences.Get(KeyProdName, "NA");
        }

        public static void SetProductSerialNumber(string prodSerialNum)
        {
            Preferences.Set(KeyProdSerial, prodSerialNum);
        }

        public static string GetProductSerialNumber()
        {
            return Preferences.Get(KeyProdSerial, "NA");
        }

        public static void SetUserType(string userType)
        {
            Preferences.Set(KeyUserType, userType);
        }

        public static string GetUserType()
        {
            return Preferences.Get(KeyUserType, "NA");
        }

        public static string LanguageCode
        {
            // Defaults to "en-US", the same text as LANGUAGE_CODE_en_US; values set here are not
            // checked against the LANGUAGE_CODE constants.
            get => Preferences.Get(KeyLanguageCode, "en-US");
            set => Preferences.Set(KeyLanguageCode, value);
        }

        public static string CountryCode
        {
            // Defaults to "US" when never set.
            get => Preferences.Get(KeyCountryCode, "US");
            set => Preferences.Set(KeyCountryCode, value);
        }
    }
}
