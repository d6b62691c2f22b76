/*
 * Wrapper holding a FilterTags list, null until assigned or deserialized.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class FilterTagInfoCollectionsJson
    {
        public List<FilterTagInfo> FilterTags { get; set; }
        public FilterTagInfoCollectionsJson() { }
    }
}
