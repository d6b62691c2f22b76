/*
 * Holds one user's numeric rating for a video asset; the JsonIgnore attributes keep the UID and
 * both date fields out of the JSON.
 */
using Newtonsoft.Json;
using System;

namespace CylaRen.Models
{
    public class VideoRatingInfo
    {
        [JsonIgnore]
        public Guid UID { get; set; } // not in json

        public string AssetUID { get; set; } = "NA";

        public string UserID { get; set; }

        public int VideoRating { get; set; }

        public string VideoName { get; set; } = "NA";

        [JsonIgnore]
        public string DateCreated { get; set; }

        [JsonIgnore]
        public string DateModified { get; set; }
    }
}
