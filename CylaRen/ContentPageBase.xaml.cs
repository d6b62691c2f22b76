/*
 * Provides a base page with helpers that other pages call: a connectivity check with an alert,
 * navigation bar styling on the app's NavigationPage, and video playback by pushing a player or
 * web page. Most helpers read or write shared state on HoldMe.At, such as the category and filter
 * tag lists, the TrackingInfo and the weekly snapshot. A video view is reported by copying device
 * fields from TrackingInfo into a UserVideoInfo, adding it to today's snapshot bucket, then
 * sending it through RestApi. Screen events go to RestApi, Telemetry, both or neither, chosen by
 * PPAppInfo.More1, and two language helpers map between culture codes and display names.
 */
using Acr.UserDialogs;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using Syncfusion.XForms.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentPageBase : ContentPage, INavigationActionBarConfig
    {
        /// <summary>
        /// Holds the list last read from HoldMe.At by GetCategoryNameEnglish; each call overwrites
        /// it, so it is only as fresh as the last lookup.
        /// </summary>
        internal List<CategoryNameIDInfo> _baseEnglishCategoryNameIDInfoList;
        /// <summary>
        /// Same as above for filter tags, refreshed by each GetFilterTagNameEnglish call.
        /// </summary>
        internal List<FilterTagInfo> _baseEnglishFilterTagInfoList;

        //------------------

        public int BackButtonStyle { get; set; }

        //------------------

        public ContentPageBase()
        {
            InitializeComponent();

            // Set after InitializeComponent, so it replaces any background color the XAML
            // assigned.
            BackgroundColor = Color.White;
        }

        internal void SetBackgroundImage(string bgImage)
        {
            // Only Default is read below; the landscape entries are not used by this method.
            var bgImages = new OnPlatformOrientationStringValue
            {
                Default = bgImage,
                iOSPhoneLandscape = "LoginBackground-Landscape.png",
                iOSTabletLandscape = "LoginBackground-Landscape.png",
            };

            BackgroundImageSource = ImageSource.FromFile(bgImages.Default);
        }

        protected override void OnAppearing()
        {
            // Runs every time the page appears, so orientation is applied again after returning
            // from a pushed page.
            HoldMe.At.SetDeviceOrientation();
        }

        internal void ShowUnderConstruction(StackLayout stackLayout)
        {
            // A null layout is a no-op; each call on a layout adds another label.
            if (stackLayout != null)
            {
                var label = new Label() { Text = "Under Construction", FontSize = 30, TextColor = Constants.AppColorPrimary, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                stackLayout.Children.Add(label);
            }
        }

        internal async Task<bool> IsConnectInternet()
        {
            // Returns true and shows nothing unless the access level is something other than
            // NetworkAccess.Internet, in which case the alert is awaited before false is returned.
            bool connect = true;

            var internetAccess = Connectivity.NetworkAccess;
            if (internetAccess != NetworkAccess.Internet || internetAccess == NetworkAccess.ConstrainedInternet)
            {
                connect = false;
                await DisplayAlert("No Internet", AppResources.ErrorInternetRequired, "Got It!");
            }

            return connect;
        }

        //------------------

        internal NavigationPage AppNavigationPage { get { return Application.Current.MainPage as NavigationPage; } }

        internal Color NavigationBarColor
        {
            // Write-only: it sets the bar's text color, not its background, and does nothing when
            // MainPage is not a NavigationPage.
            set
            {
                if (AppNavigationPage != null)
                {
                    AppNavigationPage.BarTextColor = value;
                }
            }
        }

        internal void SetNavigationBarColorWhite()
        {
            NavigationBarColor = Color.White;
        }

        internal void SetNavigationBarColorBlack()
        {
            NavigationBarColor = Color.Black;
        }

        internal void SetNavigationBarBackgroundColorWhite()
        {
            // The null check skips styling when the app's MainPage is not a NavigationPage.
            if (AppNavigationPage != null)
            {
                AppNavigationPage.BarBackgroundColor = Color.White;
            }
        }

        internal void SetNavigationBarBackgroundColorBlack()
        {
            if (AppNavigationPage != null)
            {
                AppNavigationPage.BarBackgroundColor = Color.Black;
            }
        }

        //------------------

        internal bool IsAppLanguageEnglishUS => Util.IsSameStringIgnoreCase(LocalPref.LanguageCode, "en-US");

        internal string GetCategoryNameEnglish(string categoryID)
        {
            string catName = "NA";

            // Reads the shared list on every call so later updates to HoldMe.At are seen; returns
            // "NA" if the list is null or no entry has this exact, case-sensitive ID, and the
            // first match when IDs repeat.
            _baseEnglishCategoryNameIDInfoList = HoldMe.At.CategoryNameIDInfoList;
            if (_baseEnglishCategoryNameIDInfoList != null)
            {
                var catNameInfo = _baseEnglishCategoryNameIDInfoList.Find(x => x.CategoryNameID == categoryID);
                if (catNameInfo != null)
                {
                    catName = catNameInfo.CategoryName;
                }
            }

            return catName;
        }

        internal string GetFilterTagNameEnglish(string filterTagID)
        {
            string ftName = "NA";

            // Same lookup rules as GetCategoryNameEnglish: "NA" on a null list or no match,
            // otherwise the first matching Name.
            _baseEnglishFilterTagInfoList = HoldMe.At.FilterTagInfoList;
            if (_baseEnglishFilterTagInfoList != null)
            {
                var ftNameInfo = _baseEnglishFilterTagInfoList.Find(x => x.FilterTagID == filterTagID);
                if (ftNameInfo != null)
                {
                    ftName = ftNameInfo.Name;
                }
            }

            return ftName;
        }

        //------------------

        internal async Task<bool> PlayVideoBase(AssetInfo assetInfo, bool isRefreshHomePage = false)
        {
            // Returns false only when there is no internet; a null asset, an empty or NA url, or a
            // url that matches neither host pattern pushes nothing and still returns true.
            bool ok = true;

            if (!await IsConnectInternet())
            {
                return false;
            }

            if (assetInfo != null)
            {
                var url = assetInfo.VideoUrl;
                if (Util.NotEmptyNotNA(url))
                {
                    // The loading dialog is disposed when the using block ends, which happens
                    // after the page push has been awaited.
                    using (UserDialogs.Instance.Loading("..."))
                    {
                        // Both branches below push the same page with the same arguments.
                        if (url.Contains("examplevideostore") || url.Contains("testexamplevideostore"))
                        {
                            if (Helpers.AppDevice.IsiOS && Helpers.AppDevice.IsTablet)
                            {
                                await Navigation.PushAsync(new Views.PlayFormVideoLibPage(assetInfo, false, 10));
                            }
                            else
                            {
                                await Navigation.PushAsync(new Views.PlayFormVideoLibPage(assetInfo, false, 10));
                            }
                        }
                        else if (url.Contains("youtu.be") || url.Contains("youtube"))
                        {
                            // Urls on YouTube hosts are shown in a WebViewPage.
                            await Navigation.PushAsync(new Views.WebViewPage(assetInfo, 10));
                        }
                    }
                }
            }

            return ok;
        }

        //------------------

        internal async Task<bool> UpdateViewCountAndViewDurationVideoAsync(UserVideoInfo uvi, AssetInfo assetInfo)
        {
            // Returns false without calling the server when uvi or the shared TrackingInfo is
            // null; otherwise returns the RestApi result.
            bool ok = false;

            TrackingInfo ti = HoldMe.At.TrackingInfo;
            if (uvi != null && ti != null)
            {
                // Changes the caller's object in place: a ViewDuration of 90 becomes 1.5, and
                // calling this twice on the same object divides again.
                uvi.ViewDuration = Math.Round((uvi.ViewDuration / 60), 2);
                uvi.VideoLength = Math.Round((uvi.VideoLength), 2);

                // Copies device, app and location fields from the shared TrackingInfo so each view
                // record carries them.
                uvi.DevicePlatform = ti.DevicePlatform;
                uvi.DeviceIdiom = ti.DeviceIdiom;
                uvi.AppVersion = ti.AppVersion;
                uvi.OSVersion = ti.OSVersion;
                uvi.Country = ti.Country;
                uvi.Region = ti.Region;
                uvi.City = ti.City;
                uvi.AppFrom = ti.AppFrom;
                uvi.AppLanguage = ti.AppLanguage;
                uvi.IPAddress = ti.IPAddress;

                // Runs before the upload, so the local snapshot is updated even if the server call
                // then fails.
                UpdateWeeklySnapshotInfo(uvi, assetInfo);

                ok = await RestApi.Instance.UpdateViewCountAndViewDurationVideoAsync(uvi);
            }

            return ok;
        }

        internal void UpdateWeeklySnapshotInfo(UserVideoInfo uvi, AssetInfo assetInfo)
        {
            // Only assets in the "HomeUser" category, compared ignoring case, count toward the
            // weekly snapshot.
            if (assetInfo != null && Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "HomeUser"))
            {
                WeeklySnapshotInfo weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;
                // A view counts only when ViewDuration is at least half of VideoLength; with
                // ViewDuration 1.5 and VideoLength 2.0 the threshold is 1.0, so it counts. Called
                // from UpdateViewCountAndViewDurationVideoAsync, ViewDuration has already been
                // divided by 60 at this point.
                if (weeklySnapshotInfo != null && uvi != null && assetInfo != null && uvi.ViewDuration >= (uvi.VideoLength / 2))
                {
                    // The bucket key is today's date in US Central time, reformatted by
                    // Util.DateDashToYYYYMMDD so it matches the keys of SnapshotThisWeek.
                    string dtOnlyUSC = Util.ToDateOnly(Util.TodayDateTimeUSCentralFromUtc);
                    dtOnlyUSC = Util.DateDashToYYYYMMDD(dtOnlyUSC);

                    Dictionary<string, SnapshotInfo> diSnapshotInfo = weeklySnapshotInfo.SnapshotThisWeek;
                    // If the dictionary is null, nothing is recorded, but the snapshot is still
                    // assigned back below.
                    if (diSnapshotInfo != null)
                    {
                        SnapshotInfo ssi;
                        if (diSnapshotInfo.TryGetValue(dtOnlyUSC, out ssi))
                        {
                            // An existing day bucket gains one view and this duration; a video ID
                            // is stored once per day, however often it is watched.
                            ssi.ViewCount++;
                            ssi.ViewDuration += Math.Round(uvi.ViewDuration, 2);
                            if (!ssi.VideoIDs.Contains(uvi.VideoID))
                            {
                                ssi.VideoIDs.Add(uvi.VideoID);
                            }
                        }
                        else
                        {
                            // A new day bucket starts with a ViewCount of 1 and this view's
                            // duration and video id.
                            ssi = new SnapshotInfo();
                            ssi.ViewCount++;
                            ssi.ViewDuration = Math.Round(uvi.ViewDuration, 2);
                            ssi.VideoIDs.Add(uvi.VideoID);

                            diSnapshotInfo.Add(dtOnlyUSC, ssi);
                        }
                    }

                    // Assigns the snapshot object back through the HoldMe.At setter after changing
                    // it.
                    HoldMe.At.MyWeeklySnapshotInfo = weeklySnapshotInfo;
                }
            }
        }

        //------------------
        //Tracking

        internal async Task<bool> AnalyticsAppTrackingAsync(string eventName, string categoryID, string fromPageName, string fromPageID, string toPage, string toPageType, string toPageActionID, string toPageActionName)
        {
            // Returns true even when tracking fails; failures are only written to debug output.
            bool ok = true;
            try
            {
                // Changes the shared TrackingInfo, so these event fields stay on it until the next
                // call overwrites them. A null TrackingInfo throws here and ends in the catch.
                TrackingInfo ti = HoldMe.At.TrackingInfo;

                ti.EventName = Util.EmptyToNA(eventName);
                ti.CategoryID = Util.EmptyToNA(categoryID);
                ti.FromPageName = Util.EmptyToNA(fromPageName);
                ti.FromPageID = Util.EmptyToNA(fromPageID);
                ti.ToPage = Util.EmptyToNA(toPage);
                ti.ToPageType = Util.EmptyToNA(toPageType);
                ti.ToPageActionID = Util.EmptyToNA(toPageActionID);
                ti.ToPageActionName = Util.EmptyToNA(toPageActionName);

                // When PPAppInfo is null, More1 is taken as 0, which sends to both targets.
                short more1 = 0;
                if (HoldMe.At.PPAppInfo != null)
                {
                    more1 = HoldMe.At.PPAppInfo.More1;
                }

                switch (more1)
                {
                    case 0:
                    case 4: //AnalyticsAndDatabase
                        // The database call runs first; if it throws, Telemetry is not called for
                        // this event.
                        await RestApi.Instance.UpdateAppTrackingAsync(ti);
                        await Telemetry.AnalyticsAppTracking(ti);
                        break;

                    case 1: //Database
                        await RestApi.Instance.UpdateAppTrackingAsync(ti);
                        break;
                    case 2: //Analytics
                        await Telemetry.AnalyticsAppTracking(ti);
                        break;
                    // Values 3 and any value not listed send nothing.
                    case 3: //Neither
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return ok;
        }

        //------------------

        internal string GetLanguageName(string languageCode)
        {
            // Unknown, null or empty codes give "English (United States)". The switch is
            // case-sensitive, so "en-us" also falls to the default.
            string language = "English (United States)";
            if (!string.IsNullOrEmpty(languageCode))
            {
                switch (languageCode)
                {
                    case "en-US":
                        language = "English (United States)";
                        break;
                    case "en-GB":
                        language = "English (United Kingdom)";
                        break;
                    case "en-AU":
                        language = "English (Australia)";
                        break;
                    case "zh-CN":
                        language = "Chinese PRC - 中文(中华人民共和国)";
                        break;
                    case "fr-FR":
                        language = "Français (France)";
                        break;
                    case "es-ES":
                        language = "Español (España)";
                        break;
                    case "de-DE":
                        language = "Deutsch (Deutschland)";
                        break;
                    case "nl-NL":
                        language = "Nederlands (Nederland)";
                        break;
                    case "pt-PT":
                        language = "Português (Portugal)";
                        break;
                    case "ja-JP":
                        language = "Japanese - 日本語 (日本)";
                        break;
                    default:
                        language = "English (United States)";
                        break;
                }
            }

            return language;
        }

        internal string GetSelectedLanguageCode(string selectedLanguage)
        {
            // The inverse of GetLanguageName: each display name here must match the text there
            // exactly, or a choice made from those names maps back to "en-US".
            string langCode = "en-US";
            if (!string.IsNullOrEmpty(selectedLanguage))
            {
                switch (selectedLanguage)
                {
                    case "English (United States)":
                        langCode = "en-US";
                        break;
                    case "English (United Kingdom)":
                        langCode = "en-GB";
                        break;
                    case "English (Australia)":
                        langCode = "en-AU";
                        break;
                    case "Chinese PRC - 中文(中华人民共和国)":
                        langCode = "zh-CN";
                        break;
                    case "Français (France)":
                        langCode = "fr-FR";
                        break;
                    case "Español (España)":
                        langCode = "es-ES";
                        break;
                    case "Deutsch (Deutschland)":
                        langCode = "de-DE";
                        break;
                    case "Nederlands (Nederland)":
                        langCode = "nl-NL";
                        break;
                    case "Português (Portugal)":
                        langCode = "pt-PT";
                        break;
                    case "Japanese - 日本語 (日本)":
                        langCode = "ja-JP";
                        break;
                    default:
                        langCode = "en-US";
                        break;
                }
            }

            return langCode;
        }

        //------------------
        // Trainer

        // Get the trainer ID from name.
        internal string GetTrainerIDByName(string trainerName, List<TrainerInfo> trainerList)
        {
            // Returns "NA" for a null or empty list or when no entry's Name equals trainerName
            // exactly; with repeated names, the first match wins.
            string trainerID = "NA";
            if (trainerList != null && trainerList.Count > 0)
            {
                var trainerInfo = trainerList.Find(x => x.Name == trainerName);
                if (trainerInfo != null)
                {
                    trainerID = trainerInfo.ID;
                }
            }

            return trainerID;
        }

        internal async Task<List<IDInfo>> DoGetFilterTagNamesByTrainer(string trainerID, string categoryID = "NA")
        {
            // The IDInfo entries come from the database for this trainer and category, and their
            // Name and Sequence are replaced below from the full filter tag list.
            List<IDInfo> qtagnames = await AppDB.Instance.GetAssetFilterTagIDsByTrainerAsync(trainerID, categoryID);

            //I need to add Sequence.
            List<FilterTagInfo> qtags = await HoldMe.At.GetAllFilterTagsAsync();
            if (qtagnames != null && qtags != null)
            {
                // The select clause assigns ftInfo.Name and ftInfo.Sequence into each matching
                // IDInfo; the anonymous results themselves are thrown away. Entries with no
                // matching tag keep their database values, and when a tag ID appears more than
                // once in qtags, the last match's values remain.
                var jointable = from ftName in qtagnames
                                join ftInfo in qtags on ftName.ID equals ftInfo.FilterTagID
                                select new { Name = ftName.Name = ftInfo.Name, Sequence = ftName.Sequence = ftInfo.Sequence };

                // The query is deferred, so this ToList is what runs the join and performs the
                // assignments; without it the names and sequences would not change.
                jointable.ToList();
            }

            //Order by Sequence
            List<IDInfo> idInfos = new List<IDInfo>();
            // OrderBy is stable, so entries with equal Sequence keep their order from the
            // database. A trainer with no tagged classes here (null from AppDB) gives no tags.
            foreach (var q in (qtagnames ?? new List<IDInfo>()).OrderBy(idInfo => idInfo.Sequence))
            {
                // Holds the same IDInfo objects that the join updated, now sorted by Sequence
                // ascending.
                idInfos.Add(q);
            }

            return idInfos;
        }
    }

    // Values pages assign to ContentPageBase.BackButtonStyle.
    public static class eContentPageBackButtonStyle
    {
        /// <summary>
        /// Shares the value 10 with BackButtonStyle_.BackPrevious.
        /// </summary>
        public const int WhiteStroke = 10;
    }

    public static class BackButtonStyle_
    {
        /// <summary>
        /// Same value as eContentPageBackButtonStyle.WhiteStroke, so code that compares against
        /// BackButtonStyle cannot tell the two apart.
        /// </summary>
        public const int BackPrevious = 10;
    }
}
