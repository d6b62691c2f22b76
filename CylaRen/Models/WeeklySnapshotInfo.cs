/*
 * Holds previous-week and current-week SnapshotInfo dictionaries by string key; both start null.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class WeeklySnapshotInfo
    {
        public Dictionary<string, SnapshotInfo> SnapshotPrevWeek { get; set; }
        public Dictionary<string, SnapshotInfo> SnapshotThisWeek { get; set; }
    }
}
