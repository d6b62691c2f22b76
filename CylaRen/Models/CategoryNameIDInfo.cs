namespace CylaRen.Models
{
    /// <summary>
    /// Name and playlist description of a category ID, with a localized text per language.
    /// </summary>
    public class CategoryNameIDInfo
    {
        public int RowID { get; set; }
        public int Sequence { get; set; }
        public bool IsActive { get; set; } = true;

        public string CategoryNameID { get; set; } = "NA";
        public string CategoryName { get; set; } = "NA";
        public string CategoryName_zhCN { get; set; } = "NA";
        public string CategoryName_esES { get; set; } = "NA";
        public string PlaylistDescription { get; set; } = "NA";
        public string PlaylistDescription_zhCN { get; set; } = "NA";
        public string PlaylistDescription_esES { get; set; } = "NA";
    }
}
