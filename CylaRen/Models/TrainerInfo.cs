/*
 * Trainer record with display order, active flag, image, per-language bios, like counts, section
 * membership flags and a separate set of virtual-coach fields. Sequence and VCoachSequence both
 * start at 1, and each string starts at "NA".
 */
namespace CylaRen.Models
{
    public class TrainerInfo
    {
        public int RowID { get; set; }
        public int Sequence { get; set; } = 1;
        public bool IsActive { get; set; } = true;
        public string ID { get; set; } = "NA";
        public string Name { get; set; } = "NA";
        public string ImageUrl { get; set; } = "NA";

        public string Bio { get; set; } = "NA";
        public string Bio_zhCN { get; set; } = "NA";
        public string Bio_esES { get; set; } = "NA";
        public string Bio_frFR { get; set; } = "NA";
        public string Bio_koKR { get; set; } = "NA";

        public int LikeCount { get; set; }
        public int UnLikeCount { get; set; }

        /// <summary>
        /// Section flags default to false, so a new trainer belongs to no section until one is set.
        /// </summary>
        public bool IsInSectionHomeUser { get; set; }
        public bool IsInSectionTVP { get; set; }
        public bool IsInSectionCoachTrainer { get; set; }

        public bool IsInSectionREVHomeUser { get; set; }

        public bool IsInSectionREVCoachTrainer { get; set; }

        public int VCoachSequence { get; set; } = 1;
        /// <summary>
        /// IsVirtualCoach defaults to false; the VCoach fields keep their own order and bios apart
        /// from Sequence and Bio.
        /// </summary>
        public bool IsVirtualCoach { get; set; }
        public string VCoachBio { get; set; } = "NA";
        public string VCoachBio_zhCN { get; set; } = "NA";
        public string VCoachBio_esES { get; set; } = "NA";
        public string VCoachBio_frFR { get; set; } = "NA";
        public string VCoachBio_koKR { get; set; } = "NA";
    }
}
