/*
 * Filter tag record with display order, active flag, category and per-language names; each string
 * defaults to "NA" and IsActive to true, so unset fields read as values instead of null.
 */
namespace CylaRen.Models
{
    public class FilterTagInfo
    {
        public int RowID { get; set; }
        public int Sequence { get; set; }
        public bool IsActive { get; set; } = true;

        public string CategoryID { get; set; } = "NA";
        public string FilterTagID { get; set; } = "NA";
        public string Name { get; set; } = "NA";
        public string Name_zhCN { get; set; } = "NA";
        public string Name_esES { get; set; } = "NA";
        public string Name_frFR { get; set; } = "NA";
        public string Name_koKR { get; set; } = "NA";

    }
}
