/*
 * Link between a user email and a trainer, recording whether the user likes that trainer.
 */
using Newtonsoft.Json;

namespace CylaRen.Models
{
    public class UserTrainerInfo
    {
        public string UserEmail { get; set; } = "NA";
        public string TrainerID { get; set; } = "NA";
        public string TrainerName { get; set; } = "NA";

        /// <summary>
        /// Json.NET skips UID when writing and when reading.
        /// </summary>
        [JsonIgnore]
        public string UID { get; set; } = "NA";

        public UserTrainerInfo() { }
        public bool LikeTrainer { get; set; }
    }
}
