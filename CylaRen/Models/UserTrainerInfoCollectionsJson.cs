/*
 * Wrapper holding a UserTrainers list, null until assigned or deserialized.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class UserTrainerInfoCollectionsJson
    {
        public List<UserTrainerInfo> UserTrainers { get; set; }
        public UserTrainerInfoCollectionsJson() { }
    }
}
