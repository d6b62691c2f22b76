namespace CylaRen.Models
{
    /// <summary>
    /// The catalogue version the local database holds; one row.
    /// </summary>
    public class AssetDbVersionInfo
    {
        public string DBversion { get; set; } = "NA";
    }
}
