/*
 * Location and language record keyed by UserID; unset text reads "NA" or "NONE", and language
 * defaults to "en-US".
 */
namespace CylaRen.Models
{
    public class GeoInfo
    {
        public string UserID { get; set; } = "NA";

        public string AppLanguage { get; set; } = "en-US";
        public string Country { get; set; } = "NONE";
        public string Region { get; set; } = "NONE";
        public string City { get; set; } = "NONE";
        public string IPAddress { get; set; } = "NA";
    }
}
