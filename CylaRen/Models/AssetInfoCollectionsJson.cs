using System.Collections.Generic;

namespace CylaRen.Models
{
    /// <summary>
    /// Wrapper whose property name must match the JSON key "Assets" for deserialization: the
    /// en-US asset rows.
    /// </summary>
    public class AssetInfoCollectionsJson
    {
        public List<AssetInfo> Assets { get; set; }
        public AssetInfoCollectionsJson() { }
    }

    /// <summary>
    /// The same "Assets" key for the zh-CN rows, which go to their own table.
    /// </summary>
    public class AssetInfo_zhCNCollectionsJson
    {
        public List<AssetInfo_zhCN> Assets { get; set; }
        public AssetInfo_zhCNCollectionsJson() { }
    }
}
