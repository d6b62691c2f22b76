using SQLite;

namespace CylaRen.Models
{
    /// <summary>
    /// App settings from the server. More1 picks where tracking goes (0 and 4 both, 1 database,
    /// 2 analytics); PageViewedDuration is the seconds a video must play to count as a view.
    /// </summary>
    [Table("ai")]
    public class AppInfo
    {
        public short More1 { get; set; }
        public int PageViewedDuration { get; set; } = 5;
        public string Legal { get; set; } = "NA";
    }
}
