/*
 * Viewing summary for a period, with view count, duration, calorie range and video IDs, plus
 * default and zhCN placeholder messages for this week and last week.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class SnapshotInfo
    {
        public string DateModified { get; set; } = "1/1/1970";
        public int ViewCount { get; set; }
        public double ViewDuration { get; set; }
        public int CalorieMin { get; set; }
        public int CalorieMax { get; set; }
        public List<string> VideoIDs { get; set; }

        /// <summary>
        /// Sets VideoIDs to an empty list rather than null, so callers can add to it at once.
        /// </summary>
        public SnapshotInfo()
        {
            VideoIDs = new List<string>();
        }

        public string MessageThisWeek { get; set; } = "Classes you view this week will show up here";
        public string MessageThisWeek_zhCN { get; set; } = "本周您查看的课程将显示在这里";
        public string MessageLastWeek { get; set; } = "Classes you viewed last week will show up here";
        public string MessageLastWeek_zhCN { get; set; } = "您上周查看的课程将显示在这里";
    }
}
