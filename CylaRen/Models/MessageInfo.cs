/*
 * Request outcome record carrying a success flag, origin fields and a message.
 */
namespace CylaRen.Models
{
    public class MessageInfo
    {
        public bool IsSucceeded { get; set; }
        /// <summary>
        /// Derived from IsSucceeded with no setter, so it always matches the flag.
        /// </summary>
        public string Status { get { return IsSucceeded ? "Succeeded" : "Failed"; } }
        public string UserID { get; set; } = "NA";
        public string RequestFrom { get; set; } = "NA";
        public string RequestFromDB { get; set; } = "NA";
        public string Message { get; set; } = "NA";
    }
}
