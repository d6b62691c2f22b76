using System.Collections.Generic;

namespace CylaRen.Models
{
    /// <summary>
    /// Wrapper whose property name must match the JSON key "CategoryNameIDs" for deserialization.
    /// </summary>
    public class CategoryNameIDInfoCollectionsJson
    {
        public List<CategoryNameIDInfo> CategoryNameIDs { get; set; }
        public CategoryNameIDInfoCollectionsJson() { }
    }
}
