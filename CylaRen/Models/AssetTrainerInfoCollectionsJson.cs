/*
 * Wrapper whose AssetTrainers list of TrainerInfo stays null until assigned or deserialized.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class AssetTrainerInfoCollectionsJson
    {
        public List<TrainerInfo> AssetTrainers { get; set; }
        public AssetTrainerInfoCollectionsJson() { }
    }
}
