/*
 * Pairs a user ID with an access token, both defaulting to "NA".
 */
namespace CylaRen.Models
{
    public class UserTokenInfo
    {
        public string UserID { get; set; } = "NA";

        public string AccessToken { get; set; } = "NA";
    }
}
