/*
 * Carries what the server returns about a user: the access token and its expiry flag, sign-up and
 * playback settings, profile and location details, and a nested MessageInfo for the server's
 * reply. Text members start with placeholders such as "NA" or "NONE", so a field missing from the
 * reply keeps its default instead of becoming null.
 */
using Newtonsoft.Json;

namespace CylaRen.Models
{
    public class UserInfoResponse
    {
        public string AccessToken { get; set; }

        public bool IsAccessTokenExpired { get; set; }

        public bool IsCompleteSignUp { get; set; }

        public bool IsSaveVideo { get; set; }

        public string NameFull { get; set; } = "NA";

        public string ProductName { get; set; } = "NA";

        public string ProductSN { get; set; } = "NA";

        public string UserType { get; set; } = "NA";

        public bool IsAutoPlayVideo { get; set; } = true;

        public bool IsReceiveEmail { get; set; } = true;

        public string Gender { get; set; } = "NA";

        /// <summary>
        /// The birth fields are strings here, unlike the integers in AboutUserInfo, and together
        /// they default to Jan 01 1931.
        /// </summary>
        public string BirthMonth { get; set; } = "Jan";

        public string BirthDate { get; set; } = "01";

        public string BirthYear { get; set; } = "1931";

        public string Goals { get; set; } = "NA";

        public string FavoriteClasses { get; set; } = "NA";

        public string AppLanguage { get; set; } = "en-US";

        public string Country { get; set; } = "NONE";

        public string Region { get; set; } = "NONE";

        public string City { get; set; } = "NONE";

        public string SignedUpFrom { get; set; } = "Mobile";

        public MessageInfo ServerResponse { get; set; }
    }
}
