/*
 * Two-level dictionary of SnapshotInfo, by outer then inner string key; null until assigned.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class SnapshotInfoCollectionsJson
    {
        public Dictionary<string, Dictionary<string, SnapshotInfo>> Snapshots { get; set; }
        public SnapshotInfoCollectionsJson() { }
    }
}
