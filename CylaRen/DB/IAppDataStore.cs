using System.Collections.Generic;
using System.Threading.Tasks;

namespace CylaRen.DB
{
    /// <summary>
    /// A read store of catalogue items.
    /// </summary>
    public interface IAppDataStore<T>
    {
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetAllAssetsAsync(bool forceRefresh = false);
        Task<IEnumerable<T>> GetAssetsAsync();
    }
}
