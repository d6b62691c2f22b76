/*
 * Tracking event record describing a page navigation, the user and device, app details, location
 * and timestamps. All fields are strings. Unset fields read "NA", except AppFrom, which defaults
 * to "Mobile", and the language and location fields, which share GeoInfo's defaults.
 */
namespace CylaRen.Models
{
    public class TrackingInfo
    {
        public string EventName { get; set; } = "NA";
        public string CategoryID { get; set; } = "NA";
        public string FromPageName { get; set; } = "NA";
        public string FromPageID { get; set; } = "NA";
        public string ToPage { get; set; } = "NA";
        public string ToPageType { get; set; } = "NA";
        public string ToPageActionID { get; set; } = "NA";
        public string ToPageActionName { get; set; } = "NA";
        public string UserEmail { get; set; } = "NA";
        public string UserType { get; set; } = "NA";
        public string DevicePlatform { get; set; } = "NA";
        public string DeviceIdiom { get; set; } = "NA";
        public string AppVersion { get; set; } = "NA";
        public string OSVersion { get; set; } = "NA";
        public string AppFrom { get; set; } = "Mobile";
        public string AppLanguage { get; set; } = "en-US";
        public string Country { get; set; } = "NONE";
        public string Region { get; set; } = "NONE";
        public string City { get; set; } = "NONE";
        public string IPAddress { get; set; } = "NA";
        /// <summary>
        /// Dates are plain strings, so their format is whatever the caller writes; "NA" means not
        /// set.
        /// </summary>
        public string DateCreated { get; set; } = "NA";
        public string DateModified { get; set; } = "NA";
    }
}
