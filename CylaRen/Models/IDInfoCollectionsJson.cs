/*
 * Wrapper holding an IDs list, null until assigned or deserialized.
 */
using System.Collections.Generic;

namespace CylaRen.Models
{
    public class IDInfoCollectionsJson
    {
        public List<IDInfo> IDs { get; set; }
        public IDInfoCollectionsJson() { }
    }
}
