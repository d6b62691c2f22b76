namespace CylaRen.Models
{
    /// <summary>
    /// Title and description shown above a playlist, and the section filter it came from.
    /// </summary>
    public class PlaylistHeaderInfo
    {
        public string Title { get; set; } = "NA";
        public string PlaylistDescription { get; set; } = "NA";
        public string CategoryID { get; set; } = "NA";
        public string FilterTagID { get; set; } = "NA";
        public string FilterTagName { get; set; } = "NA";
    }
}
