using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CylaRen.Models;
using Microsoft.AppCenter.Analytics;

namespace CylaRen.Services
{
    /// <summary>
    /// Hands the app's analytics events to App Center. Analytics never fails a caller: an error
    /// while tracking is dropped.
    /// </summary>
    public static class Telemetry
    {
        public static void AnalyticsTrackEvent(string name, IDictionary<string, string> props = null)
        {
            try
            {
                Analytics.TrackEvent(name, props);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A video opened on a page, e.g. "Video-WebViewPage" with its category, id and title.
        /// </summary>
        public static Task AnalyticsTrackEventVideo(string page, AssetInfo assetInfo)
        {
            if (assetInfo != null)
            {
                AnalyticsTrackEvent("Video-" + page, new Dictionary<string, string>
                {
                    { "CategoryID", assetInfo.CategoryID },
                    { "VideoID", assetInfo.VideoID },
                    { "VideoName", assetInfo.VideoName },
                    { "Title", assetInfo.Title }
                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A tracking record as an event named by its EventName, its fields as properties.
        /// </summary>
        public static Task AnalyticsAppTracking(TrackingInfo ti)
        {
            if (ti != null)
            {
                AnalyticsTrackEvent(ti.EventName, new Dictionary<string, string>
                {
                    { "CategoryID", ti.CategoryID },
                    { "FromPageName", ti.FromPageName },
                    { "FromPageID", ti.FromPageID },
                    { "ToPage", ti.ToPage },
                    { "ToPageType", ti.ToPageType },
                    { "ToPageActionID", ti.ToPageActionID },
                    { "ToPageActionName", ti.ToPageActionName },
                    { "UserEmail", ti.UserEmail },
                    { "UserType", ti.UserType },
                    { "DevicePlatform", ti.DevicePlatform },
                    { "DeviceIdiom", ti.DeviceIdiom },
                    { "AppVersion", ti.AppVersion },
                    { "OSVersion", ti.OSVersion },
                    { "AppFrom", ti.AppFrom },
                    { "AppLanguage", ti.AppLanguage },
                    { "Country", ti.Country },
                    { "Region", ti.Region },
                    { "City", ti.City },
                    { "IPAddress", ti.IPAddress }
                });
            }
            return Task.CompletedTask;
        }
    }
}
