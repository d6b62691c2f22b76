/*
 * ID and name pair; Sequence starts at 1, strings at "NA".
 */
namespace CylaRen.Models
{
    public class IDInfo
    {
        public string ID { get; set; } = "NA";
        public string Name { get; set; } = "NA";
        public int Sequence { get; set; } = 1;
    }
}
