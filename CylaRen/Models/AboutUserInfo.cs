/*
 * Holds the profile details a user gives about themselves: a birth date split into three integer
 * fields, a gender text that defaults to "NA", and one flag for each fitness goal and each
 * favourite class type, plus members inherited from BaseInfo.
 */
namespace CylaRen.Models
{
    // for updating user profile
    public class AboutUserInfo : BaseInfo
    {
        /// <summary>
        /// Day, month and year are separate ints with no range check here, so a date that is never
        /// set stays 0/0/0.
        /// </summary>
        public int BirthDay { get; set; }

        public int BirthMonth { get; set; }

        public int BirthYear { get; set; }

        public string Gender { get; set; } = "NA";

        public bool Goal_Tone { get; set; }

        public bool Goal_BuildMuscle { get; set; }

        public bool Goal_GetFit { get; set; }

        public bool Goal_LoseWeight { get; set; }

        public bool Goal_Mobility { get; set; }

        public bool Goal_WellBeing { get; set; }

        public bool Goal_Education { get; set; }

        public bool FavClass_Stretch { get; set; }

        public bool FavClass_Cardio { get; set; }

        public bool FavClass_Strength { get; set; }

        public bool FavClass_Hiit { get; set; }

        public bool FavClass_Toning { get; set; }

        public bool FavClass_Core { get; set; }

        public bool FavClass_Yoya { get; set; }

        public bool FavClass_TotalBody { get; set; }

        public bool FavClass_Education { get; set; }
    }
}
