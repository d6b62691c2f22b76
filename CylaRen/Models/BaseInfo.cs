namespace CylaRen.Models
{
    /// <summary>
    /// Fields every request about a user carries: who, from which device and app, and where.
    /// Text fields default to "NA", location to "NONE", AppFrom to "Mobile", as in TrackingInfo.
    /// </summary>
    public class BaseInfo
    {
        public string UserID { get; set; } = "NA";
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
    }
}
