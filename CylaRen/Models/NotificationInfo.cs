/*
 * Notification payload; Pns and Title have defaults, while Categories and Message start null.
 */
namespace CylaRen.Models
{
    public class NotificationInfo
    {
        public string[] Categories { get; set; }
        public string Message { get; set; }
        public string Pns { get; set; } = "apns";
        public string Title { get; set; } = "QuaraNo®";
    }
}
