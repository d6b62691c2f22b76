/*
 * Records a user's virtual coach sign-up or interest, with package and trainer details defaulting
 * to "NA", plus members inherited from BaseInfo.
 */
namespace CylaRen.Models
{
    public class UserVirtualCoachInfo : BaseInfo
    {
        public bool IsSignedUp { get; set; }

        public bool IsInterested { get; set; }

        public string PackageType { get; set; } = "NA";

        public string PackageName { get; set; } = "NA";

        public string TrainerID { get; set; } = "NA";

        public string TrainerName { get; set; } = "NA";

        public string UserName { get; set; } = "NA";
    }
}
