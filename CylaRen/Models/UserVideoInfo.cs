/*
 * Describes one user's activity on one video, together with device, app and location details.
 * UserVideoInfoCollectionsJson wraps a list of these so they can be sent as one JSON object. Text
 * fields default to "NA", "NONE" or fixed values, so data that is never set is still serialized as
 * text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CylaRen.Models
{
    // update user info, including login users as well as guest
    public class UserVideoInfo
    {
        [JsonIgnore]
        public string UID { get; set; } = "NA"; // not in json

        public string UserEmail { get; set; } = "NA";

        public string UserType { get; set; } = "NA";

        public string CategoryID { get; set; } = "NA";

        public string VideoID { get; set; } = "NA";

        public string VideoName { get; set; } = "NA";

        public string VideoUrl { get; set; } = "NA";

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

        public bool LikeVideo { get; set; }

        /// <summary>
        /// A short, so the count cannot go above 32767.
        /// </summary>
        public short ViewCount { get; set; }

        public double ViewDuration { get; set; }

        public double VideoLength { get; set; }
    }

    public class UserVideoInfoCollectionsJson
    {
        /// <summary>
        /// Null until it is assigned, because the constructor does not create a list.
        /// </summary>
        public List<UserVideoInfo> UserVideos { get; set; }
    }
}
