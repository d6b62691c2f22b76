/*
 * Chart point pairing a modified-date string with a view duration.
 */
namespace CylaRen.Models
{
    public class SnapshotInfoChart
    {
        public string DateModified { get; set; } = "1/1/1970";
        public double ViewDuration { get; set; }
    }
}
