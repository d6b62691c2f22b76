namespace CylaRen.Models
{
    /// <summary>
    /// One video placed in one category under one filter tag, so a VideoID can have several rows.
    /// Text fields default to "NA"; a new row is active and belongs to the "Plate" product.
    /// </summary>
    public class AssetInfo
    {
        public int RowID { get; set; }
        public string UID { get; set; } = "NA";
        public bool IsActive { get; set; } = true;

        public string ProductID { get; set; } = "Plate";
        public string CategoryID { get; set; } = "NA";
        public string CategoryName { get; set; } = "NA";
        public string CategoryNameID { get; set; } = "NA";
        public string FilterTagID { get; set; } = "NA";
        public string TrainerID { get; set; } = "NA";

        public string Title { get; set; } = "NA";
        public string BgImageText { get; set; } = "NA";
        public string ExLevel { get; set; } = "NA";
        public string Duration { get; set; } = "NA";
        public string Settings { get; set; } = "NA";
        public string Equipment { get; set; } = "NA";
        public int CalorieMin { get; set; }
        public int CalorieMax { get; set; }
        public string VideoTrainer { get; set; } = "NA";
        public string PlaylistTrainers { get; set; } = "NA";
        public string Description { get; set; } = "NA";
        public bool HasMaterial { get; set; }

        public string TrainerImageUrl { get; set; } = "NA";
        public string ImageName { get; set; } = "NA";
        public string ImageUrl { get; set; } = "NA";
        public string XImageUrl { get; set; } = "NA";

        public string VideoID { get; set; } = "NA";
        public string VideoName { get; set; } = "NA";
        public string VideoUrl { get; set; } = "NA";
        public string YouTubeUrl { get; set; } = "NA";
        public string DownloadUrl { get; set; } = "NA";

        /// <summary>
        /// Sequence 1 to 10 places the row in a chip slot; PlaylistSequence orders a playlist.
        /// </summary>
        public int Sequence { get; set; }
        public int PlaylistSequence { get; set; }
    }

    // One table per language, each with the columns of AssetInfo.
    public class AssetInfo_zhCN : AssetInfo
    {
    }

    public class AssetInfo_esES : AssetInfo
    {
    }

    public class AssetInfo_frFR : AssetInfo
    {
    }

    public class AssetInfo_koKR : AssetInfo
    {
    }
}
