using System.Threading.Tasks;
using CylaRen.Helpers;
using CylaRen.Services;
using Xamarin.Forms;

namespace CylaRen.DB
{
    /// <summary>
    /// Brings AppDB's catalogue to the server's: every table is fetched first and the version row
    /// is written last, only when all tables were filled, so a failed sync is tried again at the
    /// next start. Then the pages are told to rebuild.
    /// </summary>
    public class UpdateDB
    {
        public static UpdateDB Instance { get; } = new UpdateDB();

        private UpdateDB()
        {
        }

        /// <summary>
        /// isUpdateDbAndUI goes with the messages; the pages rebuild only when it is true.
        /// </summary>
        public async Task<bool> DoSyncDatabase(bool isUpdateDbAndUI)
        {
            var api = RestApi.Instance;
            var version = await api.GetCatalogVersionAsync();
            var assets = await api.GetAssetsAsync();
            var assets_zhCN = await api.GetAssets_zhCN_Async();
            var categories = await api.GetCategoryNameIDInfosAsync();
            var trainers = await api.GetTrainerInfosAsync();
            var filterTags = await api.GetFilterTagInfosAsync();
            if (version == null || assets == null || assets_zhCN == null || categories == null || trainers == null || filterTags == null)
            {
                return false;
            }

            // Each Repopulate* answers the rows written, 0 when it failed.
            var db = AppDB.Instance;
            bool ok = await db.RepopulateTableAssetInfoAsync(assets) > 0;
            ok = await db.RepopulateTableAssetInfo_zhCN_Async(assets_zhCN) > 0 && ok;
            ok = await db.RepopulateTableCategoryNameIDInfoAsync(categories) > 0 && ok;
            ok = await db.RepopulateTableTrainerInfoAsync(trainers) > 0 && ok;
            ok = await db.RepopulateTableFilterTagInfoAsync(filterTags) > 0 && ok;
            if (ok)
            {
                ok = await db.RepopulateTableAssetDBVersionInfoAsync(version) > 0;
            }

            // The pages read the catalogue through HoldMe's lists: drop them so they read the new rows.
            HoldMe.At.CategoryNameIDInfoList = null;
            HoldMe.At.FilterTagInfoList = null;
            HoldMe.At.ResetAssetCache();

            if (ok)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    MessagingCenter.Send<UpdateDB, bool>(this, "_updateDBAssets_", isUpdateDbAndUI);
                    MessagingCenter.Send<UpdateDB, bool>(this, "_updateDBTrainers_", isUpdateDbAndUI);
                });
            }
            return ok;
        }
    }
}
