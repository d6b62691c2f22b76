/*
 * Response wrapper exposing one UserInfoResponse under User, null until assigned.
 */
namespace CylaRen.Models
{
    public class UserInfoResponseJson
    {
        public UserInfoResponse User { get; set; }
    }
}
