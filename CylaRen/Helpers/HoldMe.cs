/*
 * Holds app-wide state in one lazily created instance that every caller reaches through At. The
 * user profile is loaded from the REST API once, mirrored into local preferences and OneSignal
 * tags, and then read back synchronously by the product-list properties and TrackingInfo. Because
 * of that, GetUserByUserIdAsync or SetUserInfoResponse must run before those readers can return
 * profile data; until then they return null or defaults. Brushes, Thickness values,
 * database-backed lists and IP/geo lookups are built on first use and reused. ClearCache drops
 * only the user-specific parts, and four page-init flags decide whether OneSignal in-app messages
 * may be switched.
 */
using CylaRen.DB;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.Views;
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Xamarin.Essentials;
using System.Net.Http;
using OneSignalSDK.Xamarin;
using Plugin.DeviceOrientation.Abstractions;

namespace CylaRen.Helpers
{
    class HoldMe
    {
        /// <summary>
        /// volatile makes sure a thread that sees a non-null reference also sees the finished
        /// constructor, which the unlocked first check in At depends on.
        /// </summary>
        private static volatile HoldMe instance;
        private static object syncObject = new Object();
        internal static HoldMe At
        {
            get
            {
                if (instance == null)
                {
                    lock (syncObject)
                    {
                        // The second check is needed because two threads can both pass the first
                        // check before either takes the lock; without it the second thread would
                        // replace the first instance.
                        if (instance == null)
                        {
                            instance = new HoldMe();
                        }
                    }
                }

                return instance;
            }
        }

        private HoldMe()
        {

        }

        /// <summary>
        /// Locks portrait only when AppDevice.IsPhone holds; on other devices the orientation is
        /// left unlocked.
        /// </summary>
        internal void SetDeviceOrientation()
        {
            if (AppDevice.IsPhone)
            {
                Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            }
        }

        internal Models.AppInfo PPAppInfo { get; set; }

        /// <summary>
        /// Starts as "NA" so GetIPAddressAsync treats it as unset. TrackingInfo copies whatever
        /// value this holds when it is first built.
        /// </summary>
        internal string DeviceIPAddress { get; set; } = "NA";
        /// <summary>
        /// Set once and never reset, not even by ClearCache, so tags, email and external ID go to
        /// OneSignal at most once per instance, even after the profile is reloaded.
        /// </summary>
        private bool _hasSentOneSignalDataTags;
        private UserInfoResponse _userInfoResponse;
        private SfLinearGradientBrush linearGradientBrush, purpleDividerGradientBrush, greyDividerGradientBrush, blueDividerGradientBrush;
        private SfGradientView linearGradientView;
        /// <summary>
        /// -1 converts to a Thickness with all four sides at -1. That acts as a "not built yet"
        /// marker, because none of the values assigned below equals it, so each getter builds its
        /// value once.
        /// </summary>
        private Thickness thickness_1 = -1, thickness_2 = -1, thickness_3 = -1, thickness_4 = -1, padding_cardViewButton = -1, margin_CardViewButton = -1,
            cornerRadius_CardViewControl = -1, margin_CardViewControl = -1, cornerRadius_cardViewControlSmall = -1, margin_CardViewControlSmall = -1;

        internal UserInfoResponse GetUserInfoResponse()
        {
            return _userInfoResponse;
        }
        /// <summary>
        /// Returns the cached profile if there is one. Otherwise it fetches the profile by the
        /// stored user ID, and if its Country is "NONE" (any case) it replaces it with the result
        /// of UpdateUserGeoInfoAsync. A null result is cached as null, so the next call fetches
        /// again.
        /// </summary>
        internal async Task<UserInfoResponse> GetUserByUserIdAsync()
        {
            if (_userInfoResponse == null)
            {
                var userInfoResponse = await RestApi.Instance.GetUserByUserIdAsync(LocalPref.GetUserID());
                if (userInfoResponse != null && Util.IsSameStringIgnoreCase(userInfoResponse.Country, "NONE"))
                {
                    userInfoResponse = await RestApi.Instance.UpdateUserGeoInfoAsync();
                }

                _userInfoResponse = userInfoResponse;

                if (userInfoResponse != null)
                {
                    // The country code is written to preferences before the tag block below reads
                    // LocalPref.CountryCode, so the tag gets the value just fetched.
                    LocalPref.CountryCode = userInfoResponse.Country;
                }
            }

            if (_userInfoResponse != null && OneSignal.Default != null && _hasSentOneSignalDataTags == false)
            {
                // The flag is set before the awaits, so a second call arriving while the sends are
                // still running does not send again. If a send throws, the flag stays set and the
                // exception reaches the caller.
                _hasSentOneSignalDataTags = true;
                // Language and country come from local preferences, not the profile, so they
                // reflect the CountryCode stored above and the current app language.
                var oneSignalTags = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "user_name", _userInfoResponse.NameFull },
                    { "user_gender", _userInfoResponse.Gender },
                    { "user_birthyear", _userInfoResponse.BirthYear },
                    { "user_type", _userInfoResponse.UserType },
                    { "user_products", _userInfoResponse.ProductName },
                    { "user_goals", _userInfoResponse.Goals },
                    { "user_favclasses", _userInfoResponse.FavoriteClasses },
                    { "user_language", LocalPref.LanguageCode },
                    { "user_country", LocalPref.CountryCode },
                    { "user_region", _userInfoResponse.Region },
                    { "user_city", _userInfoResponse.City },
                    { "app_from", _userInfoResponse.SignedUpFrom }
                };
                await OneSignal.Default.SendTags(oneSignalTags);
                await OneSignal.Default.SetEmail(LocalPref.UserEmail);
                // The stored user email serves as both the OneSignal email and the external user
                // ID.
                await OneSignal.Default.SetExternalUserId(LocalPref.UserEmail);
            }

            return _userInfoResponse;
        }
        /// <summary>
        /// Passing null makes the next GetUserByUserIdAsync fetch again. Any other value becomes
        /// the profile read by every synchronous getter here.
        /// </summary>
        internal void SetUserInfoResponse(UserInfoResponse uir)
        {
            _userInfoResponse = uir;
        }

        /// <summary>
        /// Splits the profile's ProductName on commas, drops entries that fail Util.NotEmptyNotNA,
        /// and cuts each name at its first "[". For example, "Plate[X],Band" gives ["Plate",
        /// "Band"]. Entries are not trimmed. Returns null when no profile is cached or the whole
        /// string fails the check.
        /// </summary>
        internal List<string> UserRegisteredProductsCollection
        {
            get
            {
                List<string> theList = null;
                UserInfoResponse userInfo = _userInfoResponse;
                if (userInfo != null)
                {
                    string products = userInfo.ProductName;
                    if (Util.NotEmptyNotNA(products))
                    {
                        string[] theProducts = products.Split(',');
                        if (theProducts != null && theProducts.Length > 0)
                        {
                            theList = new List<string>();
                            for (int i = 0; i < theProducts.Length; i++)
                            {
                                string productName = theProducts[i];
                                if (Util.NotEmptyNotNA(productName))
                                {
                                    // IndexOf finds the first bracket, so everything from it on is
                                    // dropped, including any text after a closing bracket.
                                    int index = productName.IndexOf("[");
                                    if (index >= 0)
                                    {
                                        productName = productName.Substring(0, index);
                                    }
                                    theList.Add(productName);
                                }
                            }
                        }
                    }
                }

                return theList;
            }
        }
        /// <summary>
        /// Prefers the list stored on the device and falls back to the cached profile only when
        /// nothing usable is stored. Stored names are not stripped of brackets, because the stored
        /// copy is written already stripped by UserRegisteredProducts.
        /// </summary>
        internal List<string> UserRegisteredProductsCollectionLocal
        {
            get
            {
                List<string> theList = null;

                string products = LocalPref.GetProductName();
                if (Util.NotEmptyNotNA(products))
                {
                    string[] theProducts = products.Split(',');
                    if (theProducts != null && theProducts.Length > 0)
                    {
                        theList = new List<string>();
                        foreach (string pn in theProducts)
                        {
                            if (Util.NotEmptyNotNA(pn))
                            {
                                // The stored list is joined with ", ", so each name is trimmed.
                                theList.Add(pn.Trim());
                            }
                        }
                    }
                }
                else
                {
                    // This fallback reads the cached profile without writing to storage; only
                    // UserRegisteredProducts stores the list. Returns null when neither source has
                    // products.
                    theList = this.UserRegisteredProductsCollection;
                }

                return theList;
            }
        }
        /// <summary>
        /// Joins the profile's product names with ", " and stores the result in local preferences
        /// as a side effect of each read that finds at least one name. Returns an empty string,
        /// leaving storage unchanged, when there are none.
        /// </summary>
        internal string UserRegisteredProducts
        {
            get
            {
                string products = string.Empty;
                List<string> theList = UserRegisteredProductsCollection;
                if (theList != null && theList.Count > 0)
                {
                    foreach (var pname in theList)
                    {
                        if (Util.NotEmptyNotNA(pname))
                        {
                            products += pname + ", ";
                        }
                    }
                    if (string.IsNullOrEmpty(products) == false)
                    {
                        // Removes the trailing separator. For example, "Plate, Band, " has its
                        // last comma just after "Band", so the text becomes "Plate, Band".
                        int index = products.LastIndexOf(",");
                        if (index >= 0)
                        {
                            products = products.Substring(0, index);
                        }

                        LocalPref.SetProductName(products);
                    }
                }

                return products;
            }
        }

        /// <summary>
        /// These page references are assigned and read by callers. ClearCache does not reset them.
        /// </summary>
        internal MainPage AppMainPage { get; set; }
        internal Views.Account.SignUpPage SignUpPage { get; set; }
        internal Views.Account.LoginPage LoginPage { get; set; }
        internal Views.Account.AboutMePage AboutMePage { get; set; }
        internal Views.Account.RegisterProductPage RegisterProductPage { get; set; }
        internal Views.Account.ValidateEmailPage ValidateEmailPage { get; set; }
        internal Views.Account.LegalPage LegalPage { get; set; }
        internal TrainerBioPage TrainerBioPage { get; set; }

        /// <summary>
        /// Built on first read and then shared, so every caller gets the same brush instance, and a
        /// change made by one caller shows everywhere it is used.
        /// </summary>
        internal SfLinearGradientBrush AppGradientBrush
        {
            get
            {
                if (linearGradientBrush == null)
                {
                    linearGradientBrush = new SfLinearGradientBrush
                    {
                        GradientStops = new Syncfusion.XForms.Graphics.GradientStopCollection
                        {
                            new SfGradientStop{ Color = Color.FromHex("#989999"), Offset = 0.0
                        },
                        new SfGradientStop{ Color = Color.FromHex("#EB0045"), Offset = 1.0
                        }
                        }
                    };
                }

                return linearGradientBrush;
            }
        }
        /// <summary>
        /// Wraps the shared AppGradientBrush. The view is one instance returned to every caller,
        /// not a new view per read.
        /// </summary>
        internal SfGradientView AppGradientView
        {
            get
            {
                if (linearGradientView == null)
                {
                    linearGradientView = new SfGradientView
                    {
                        BackgroundBrush = AppGradientBrush
                    };
                }

                return linearGradientView;
            }
        }
        internal SfLinearGradientBrush PurpleDividerGradientBrush
        {
            get
            {
                if (purpleDividerGradientBrush == null)
                {
                    purpleDividerGradientBrush = new SfLinearGradientBrush
                    {
                        GradientStops = new Syncfusion.XForms.Graphics.GradientStopCollection
                        {
                            new SfGradientStop{ Color = Color.FromHex("#D675DA"), Offset = 0.0
                        },
                        new SfGradientStop{ Color = Color.FromHex("#AB3DAB"), Offset = 1.0
                        }
                        }
                    };
                }

                return purpleDividerGradientBrush;
            }
        }
        internal SfLinearGradientBrush GreyDividerGradientBrush
        {
            get
            {
                if (greyDividerGradientBrush == null)
                {
                    greyDividerGradientBrush = new SfLinearGradientBrush
                    {
                        GradientStops = new Syncfusion.XForms.Graphics.GradientStopCollection
                        {
                            new SfGradientStop{ Color = Color.FromHex("#6478A1"), Offset = 0.0
                        },
                        new SfGradientStop{ Color = Color.FromHex("#26354A"), Offset = 1.0
                        }
                        }
                    };
                }

                return greyDividerGradientBrush;
            }
        }
        internal SfLinearGradientBrush BlueDividerGradientBrush
        {
            get
            {
                if (blueDividerGradientBrush == null)
                {
                    // Both stops use the same color, so this brush draws a single flat color.
                    blueDividerGradientBrush = new SfLinearGradientBrush
                    {
                        GradientStops = new Syncfusion.XForms.Graphics.GradientStopCollection
                        {
                            new SfGradientStop{ Color = Color.FromHex("#04044A"), Offset = 0.0
                        },
                        new SfGradientStop{ Color = Color.FromHex("#04044A"), Offset = 1.0
                        }
                        }
                    };
                }

                return blueDividerGradientBrush;
            }
        }
        /// <summary>
        /// Bottom margin of 10 (left, top, right, bottom order).
        /// </summary>
        internal Thickness Thickness_1
        {
            get
            {
                if (thickness_1 == -1)
                {
                    thickness_1 = new Thickness(0, 0, 0, 10);
                }

                return thickness_1;
            }
        }
        internal Thickness Thickness_2
        {
            get
            {
                if (thickness_2 == -1)
                {
                    thickness_2 = new Thickness(12, 0, 0, 0);
                }

                return thickness_2;
            }
        }
        internal Thickness Thickness_3
        {
            get
            {
                if (thickness_3 == -1)
                {
                    thickness_3 = new Thickness(10, 10, 0, 0);
                }

                return thickness_3;
            }
        }
        internal Thickness Thickness_4
        {
            get
            {
                if (thickness_4 == -1)
                {
                    thickness_4 = new Thickness(10, 5, 0, 0);
                }

                return thickness_4;
            }
        }
        internal Thickness Padding_CardViewButton
        {
            get
            {
                if (padding_cardViewButton == -1)
                {
                    // The negative top and bottom values pull content 10 units outward on both
                    // edges.
                    padding_cardViewButton = new Thickness(0, -10, 0, -10);
                }

                return padding_cardViewButton;
            }
        }
        internal Thickness Margin_CardViewButton
        {
            get
            {
                if (margin_CardViewButton == -1)
                {
                    // A left margin of 130 pushes the button well to the right, with 20 kept on
                    // the right side.
                    margin_CardViewButton = new Thickness(130, 5, 20, 0);
                }

                return margin_CardViewButton;
            }
        }
        /// <summary>
        /// Stored as a Thickness, so callers read its four numbers as radii; it is not a
        /// CornerRadius value.
        /// </summary>
        internal Thickness CornerRadius_CardViewControl
        {
            get
            {
                if (cornerRadius_CardViewControl == -1)
                {
                    cornerRadius_CardViewControl = new Thickness(10, 10, 0, 0);
                }

                return cornerRadius_CardViewControl;
            }
        }
        internal Thickness Margin_CardViewControl
        {
            get
            {
                if (margin_CardViewControl == -1)
                {
                    margin_CardViewControl = new Thickness(0, 0, 0, -7);
                }

                return margin_CardViewControl;
            }
        }
        internal Thickness CornerRadius_CardViewControlSmall
        {
            get
            {
                if (cornerRadius_cardViewControlSmall == -1)
                {
                    cornerRadius_cardViewControlSmall = new Thickness(10, 0, 0, 10);
                }

                return cornerRadius_cardViewControlSmall;
            }
        }
        internal Thickness Margin_CardViewControlSmall
        {
            get
            {
                if (margin_CardViewControlSmall == -1)
                {
                    // Negative left, top and bottom values shift the control outward on those
                    // edges; only the right keeps a positive margin of 10.
                    margin_CardViewControlSmall = new Thickness(-5, -5, 10, -15);
                }

                return margin_CardViewControlSmall;
            }
        }

        /// <summary>
        /// Set by callers; stays 0 until assigned.
        /// </summary>
        internal double ScreenWidth { get; set; }
        internal double ScreenHeight { get; set; }

        internal string GetAppVersion { get { return Xamarin.Essentials.AppInfo.VersionString; } }
        internal string GetAppPlatform { get { return DeviceInfo.Platform.ToString(); } }
        internal List<UserVideoInfo> UserVideoInfoCollection { get; set; }
        /// <summary>
        /// Returns null when the list is unset or the ID fails Util.NotEmptyNotNA. Matching uses
        /// Contains, not equality, so "12" matches an entry with ID "123" if that entry comes
        /// first. Every scanned entry must have a non-null VideoID.
        /// </summary>
        internal UserVideoInfo GetUserVideoInfo(string videoID)
        {
            UserVideoInfo uvi = null;
            if (UserVideoInfoCollection != null)
            {
                if (Util.NotEmptyNotNA(videoID))
                {
                    uvi = UserVideoInfoCollection.Find(x => x.VideoID.Contains(videoID));
                }
            }
            return uvi;
        }
        /// <summary>
        /// If an entry matches, only its LikeVideo is copied over; otherwise the given object
        /// itself is appended. Nothing happens while the list is null, so callers must assign
        /// UserVideoInfoCollection first.
        /// </summary>
        internal void SetUserVideoInfo(UserVideoInfo uvi)
        {
            if (UserVideoInfoCollection != null && uvi != null)
            {
                var vid = UserVideoInfoCollection.Find(x => x.VideoID.Contains(uvi.VideoID));
                if (vid != null)
                {
                    vid.LikeVideo = uvi.LikeVideo;
                }
                else if (vid == null)
                {
                    UserVideoInfoCollection.Add(uvi);
                }
            }
        }

        private UserVideoInfo userVideoInfo { get; set; }
        /// <summary>
        /// Built on first read with the device platform and idiom. Setting it to null, as
        /// ClearCache does, makes the next read build a fresh object.
        /// </summary>
        internal UserVideoInfo UserViewVideoInfo
        {
            get
            {
                if (userVideoInfo == null)
                {
                    userVideoInfo = new UserVideoInfo
                    {
                        DevicePlatform = DeviceInfo.Platform.ToString(),
                        DeviceIdiom = DeviceInfo.Idiom.ToString(),
                    };
                }

                return userVideoInfo;
            }
            set
            {
                userVideoInfo = value;
            }
        }
        private TrackingInfo trackingInfo { get; set; }
        private GeoInfo _geoInfo { get; set; }
        /// <summary>
        /// Built once from preferences, device info and the current DeviceIPAddress. It takes
        /// location from the profile only if one is cached at that moment, so reading it before
        /// GetIPAddressAsync or GetUserByUserIdAsync leaves IPAddress as "NA" or the location
        /// empty.
        /// </summary>
        internal TrackingInfo TrackingInfo
        {
            get
            {
                if (trackingInfo == null)
                {
                    trackingInfo = new TrackingInfo
                    {
                        UserEmail = LocalPref.GetUserID(),
                        UserType = LocalPref.GetUserType(),
                        DevicePlatform = DeviceInfo.Platform.ToString(),
                        DeviceIdiom = DeviceInfo.Idiom.ToString(),
                        OSVersion = DeviceInfo.Version.ToString(),
                        AppVersion = Xamarin.Essentials.AppInfo.VersionString,
                        AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web",
                        AppLanguage = LocalPref.LanguageCode,
                        IPAddress = DeviceIPAddress
                    };

                    var userInfo = this.GetUserInfoResponse();
                    if (userInfo != null)
                    {
                        trackingInfo.Country = userInfo.Country;
                        trackingInfo.Region = userInfo.Region;
                        trackingInfo.City = userInfo.City;
                    }
                }

                if (trackingInfo != null)
                {
                    // Only a Country of "NONE" (any case) with a usable IP triggers the geo
                    // branch, and it is checked on every read, not just the first.
                    if (Util.IsSameStringIgnoreCase(trackingInfo.Country, "NONE"))
                    {
                        if (Util.NotEmptyNotNA(DeviceIPAddress))
                        {
                            // The lookup started here is not awaited, so the copy below uses only
                            // a _geoInfo that an earlier lookup, such as the one in
                            // GetIPAddressAsync, has already stored.
                            GetGeoLocationAsync(DeviceIPAddress);
                            if (_geoInfo != null)
                            {
                                trackingInfo.Country = _geoInfo.Country;
                                trackingInfo.Region = _geoInfo.Region;
                                trackingInfo.City = _geoInfo.City;
                            }
                        }
                    }
                }

                return trackingInfo;
            }
            set
            {
                trackingInfo = value;
            }
        }

        internal List<UserTrainerInfo> UserTrainerInfoCollection { get; set; }
        /// <summary>
        /// Same rules as GetUserVideoInfo: substring match on TrainerID, first match wins, and null
        /// when the list is unset or the ID fails Util.NotEmptyNotNA.
        /// </summary>
        internal UserTrainerInfo GetUserTrainerInfo(string trainerID)
        {
            UserTrainerInfo uti = null;
            if (UserTrainerInfoCollection != null)
            {
                if (Util.NotEmptyNotNA(trainerID))
                {
                    uti = UserTrainerInfoCollection.Find(x => x.TrainerID.Contains(trainerID));
                }
            }
            return uti;
        }
        /// <summary>
        /// Copies LikeTrainer onto a matching entry, or appends the given object; this does nothing
        /// until UserTrainerInfoCollection is assigned.
        /// </summary>
        internal void SetUserTrainerInfo(UserTrainerInfo uiInfo)
        {
            if (UserTrainerInfoCollection != null && uiInfo != null)
            {
                var uti = UserTrainerInfoCollection.Find(x => x.TrainerID.Contains(uiInfo.TrainerID));
                if (uti != null)
                {
                    uti.LikeTrainer = uiInfo.LikeTrainer;
                }
                else if (uti == null)
                {
                    UserTrainerInfoCollection.Add(uiInfo);
                }
            }
        }

        /// <summary>
        /// Resets only the profile, the viewed-video info and the two like lists. TrackingInfo, IP,
        /// geo, category, filter and asset caches, page references and the OneSignal flag all stay
        /// as they are.
        /// </summary>
        internal void ClearCache()
        {
            this.SetUserInfoResponse(null);

            UserViewVideoInfo = null;

            if (UserVideoInfoCollection != null)
            {
                // Clear runs before the property is set to null, so any other holder of the same
                // list reference also sees it emptied.
                UserVideoInfoCollection.Clear();
                UserVideoInfoCollection = null;
            }

            if (UserTrainerInfoCollection != null)
            {
                UserTrainerInfoCollection.Clear();
                UserTrainerInfoCollection = null;
            }
        }
        internal async Task<string> GetIPAddressAsync()
        {
            // Once an address is stored, it is returned without a network call. The lookup only
            // runs while the stored value still fails Util.EmptyOrNA, as the starting "NA" does.
            string ipAddress = DeviceIPAddress;
            if (Util.EmptyOrNA(ipAddress))
            {
                // Any exception from the request, the read or the geo lookup is swallowed. The
                // caller then gets the previous value, usually "NA", and DeviceIPAddress is left
                // unchanged.
                try
                {
                    using HttpClient client = new HttpClient();
                    var response = await client.GetAsync("https://api64.ipify.org");
                    // GetAsync does not return null; it throws on failure, so the catch is reached
                    // and the second address is not tried. A non-success status is not read as
                    // the address.
                    if (response == null)
                    {
                        response = await client.GetAsync("https://api.ipify.org");
                    }
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var ip = await response.Content.ReadAsStringAsync();
                        // The trimmed text becomes both the return value and DeviceIPAddress. The
                        // awaited geo lookup then fills _geoInfo for later TrackingInfo reads.
                        ipAddress = DeviceIPAddress = ip.Trim();
                        await GetGeoLocationAsync(ipAddress);
                    }
                }
                catch (Exception)
                {
                }
            }

            return ipAddress;
        }
        /// <summary>
        /// The first non-null result is kept for the life of the instance, so a later call with a
        /// different IP returns the same location. A null result is not kept, so the next call asks
        /// again.
        /// </summary>
        internal async Task<GeoInfo> GetGeoLocationAsync(string ipAddress)
        {
            if (_geoInfo == null && Util.NotEmptyNotNA(ipAddress))
            {
                _geoInfo = await RestApi.Instance.GetGeoLocationAsync(ipAddress);
            }

            return _geoInfo;
        }

        /// <summary>
        /// Holds one ip string that defaults to "NA".
        /// </summary>
        internal class IpResult
        {
            internal string ip { get; set; } = "NA";
        }

        /// <summary>
        /// Loaded from the local database on first call and kept; a null result means the next call
        /// loads again. Assigning the property directly replaces the cached list.
        /// </summary>
        internal List<CategoryNameIDInfo> CategoryNameIDInfoList { get; set; }
        internal async Task<List<CategoryNameIDInfo>> GetAllCategoryNameIDInfoAsync()
        {
            if (CategoryNameIDInfoList == null)
            {
                CategoryNameIDInfoList = await AppDB.Instance.GetAllCategoryNameIDInfoAsync();
            }

            return CategoryNameIDInfoList;
        }
        internal List<FilterTagInfo> FilterTagInfoList { get; set; }
        /// <summary>
        /// Same caching rule as GetAllCategoryNameIDInfoAsync, for filter tags.
        /// </summary>
        internal async Task<List<FilterTagInfo>> GetAllFilterTagsAsync()
        {
            if (FilterTagInfoList == null)
            {
                FilterTagInfoList = await AppDB.Instance.GetAllFilterTagsAsync();
            }

            return FilterTagInfoList;
        }

        List<TrainerInfo> _trainerInfoList { get; set; }
        /// <summary>
        /// Unlike the other lists, this reloads from the database on every call and overwrites the
        /// stored list each time.
        /// </summary>
        internal async Task<List<TrainerInfo>> GetAllTrainerInfoAsync()
        {
            _trainerInfoList = await AppDB.Instance.GetAllTrainerInfoAsync();

            return _trainerInfoList;
        }

        List<AssetInfo> _allAssetInfoList { get; set; }
        /// <summary>
        /// Setting the list to null makes the next GetAllAssetsAsync or GetAssetsByCategoryAsync
        /// reload from the database.
        /// </summary>
        internal void ResetAssetCache() { _allAssetInfoList = null; }
        internal async Task<List<AssetInfo>> GetAllAssetsAsync()
        {
            if (_allAssetInfoList == null)
            {
                _allAssetInfoList = await AppDB.Instance.GetAllAssetsAsync();
            }

            return _allAssetInfoList;
        }
        /// <summary>
        /// Loads the full asset list if needed, then keeps only active assets whose CategoryID and
        /// ProductID both equal the arguments exactly (case-sensitive), with ProductID defaulting
        /// to "Plate". Returns null if the database load gave null, and an empty list when nothing
        /// matches.
        /// </summary>
        internal async Task<List<AssetInfo>> GetAssetsByCategoryAsync(string categoryID, string productID = "Plate")
        {
            List<AssetInfo> theList = null;
            if (_allAssetInfoList == null)
            {
                await this.GetAllAssetsAsync();
            }

            if (_allAssetInfoList != null)
            {
                theList = _allAssetInfoList.FindAll(ai =>
                    ai.CategoryID == categoryID &&
                    ai.ProductID == productID &&
                    ai.IsActive == true);
            }

            return theList;
        }
        /// <summary>
        /// Not cached; each call goes to the database with the given trainer and category.
        /// </summary>
        internal async Task<List<AssetInfo>> GetAssetsByTrainerAsync(string trainerID, string categoryID = "NA")
        {
            return await AppDB.Instance.GetAssetsByTrainerAsync(trainerID, categoryID);
        }

        internal WeeklySnapshotInfo MyWeeklySnapshotInfo { get; set; }

        /// <summary>
        /// Does nothing until all four page-init flags are true and OneSignal is available.
        /// Enabling resumes in-app messages and sets the "LandingPage" trigger to "HomePage" after
        /// removing any earlier value. Disabling pauses messages and removes the trigger.
        /// </summary>
        internal void EnableOneSignalPushNotificationLandingPage(bool enabled = true)
        {
            if (IsInitAllPages && OneSignal.Default != null)
            {
                if (enabled)
                {
                    OneSignal.Default.InAppMessagesArePaused = false;
                    OneSignal.Default.RemoveTrigger("LandingPage");
                    OneSignal.Default.SetTrigger("LandingPage", "HomePage");
                }
                else
                {
                    OneSignal.Default.InAppMessagesArePaused = true;
                    OneSignal.Default.RemoveTrigger("LandingPage");
                }
            }
        }

        internal bool IsInitAllPages
        {
            get
            {
                // True only when all four flags have been set by callers; a single false flag
                // keeps EnableOneSignalPushNotificationLandingPage from doing anything.
                return IsInitHomePage && IsInitSnapshotPage && IsInitTrainerPage && IsInitSettingsPage;
            }
        }
        internal bool IsInitHomePage { get; set; }
        internal bool IsInitSnapshotPage { get; set; }
        internal bool IsInitTrainerPage { get; set; }
        internal bool IsInitSettingsPage { get; set; }
    }
}
