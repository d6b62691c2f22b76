/*
 * User account record extending BaseInfo with credentials, product details, preferences, sign-up
 * state and profile data. UserUID and AccessToken have no default and stay null until set.
 * ToLoginJson builds the login payload from these fields.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class UserInfo : BaseInfo
    {
        // for database
        public string UserUID { get; set; }
        public string Email { get; set; } = "NA";
        public string Password { get; set; } = "NA";
        public string TempPassword { get; set; } = "NA";
        public string NameFull { get; set; } = "NA";
        public string ProductName { get; set; } = "NA";
        public string ProductSN { get; set; } = "NA";
        public string UserType { get; set; } = "NA";
        /// <summary>
        /// Auto-play and receive-email default to on; IsSaveVideo defaults to off.
        /// </summary>
        public bool IsAutoPlayVideo { get; set; } = true;
        public bool IsReceiveEmail { get; set; } = true;
        public bool IsSaveVideo { get; set; }

        // for API login and registration
        public string AccessToken { get; set; }
        public bool IsCompleteSignUp { get; set; }
        public bool IsEmailValidated { get; set; }

        // in profile
        public string Gender { get; set; } = "NA";
        /// <summary>
        /// The birthday is kept as three separate strings rather than a date, each with its own
        /// default.
        /// </summary>
        public string BirthMonth { get; set; } = "Jan";
        public string BirthDate { get; set; } = "01";
        public string BirthYear { get; set; } = "1931";
        public string Goals { get; set; } = "NA";
        public string FavoriteClasses { get; set; } = "NA";

        #region methods
        /// <summary>
        /// Returns a new two-entry dictionary on each call, with keys "UserID" and "Password";
        /// UserID is inherited from BaseInfo.
        /// </summary>
        public Dictionary<string, object> ToLoginJson()
        {
            return new Dictionary<string, object>()
            {
                {"UserID", UserID},
                {"Password", Password}
            };
        }

        #endregion
    }
}
