/*
 * Describes a catalog video with its links and its like, unlike and view counts.
 * VideoInfoCollectionsJson wraps a list of them under Videos.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class VideoInfo
    {
        /// <summary>
        /// A new instance starts at row 1 and is active unless these values are set otherwise.
        /// </summary>
        public int RowID { get; set; } = 1;

        public bool IsActive { get; set; } = true;

        public string CategoryID { get; set; } = "NA";

        public string VideoID { get; set; } = "NA";

        public string VideoName { get; set; } = "NA";

        public string VideoUrl { get; set; } = "NA";

        public string YouTubeUrl { get; set; } = "NA";

        public int LikeCount { get; set; }

        public int UnLikeCount { get; set; }

        public short ViewCount { get; set; }

        public double ViewDuration { get; set; }
    }

    public class VideoInfoCollectionsJson
    {
        public List<VideoInfo> Videos { get; set; }
    }
}
