/*
 * Fills the shared AppDB.Instance with a small fixed catalogue through its Repopulate methods and
 * checks what the getters return under the English, Chinese and Spanish language settings. Fill
 * writes the English assets, a Chinese copy whose titles end in " 中文", trainers, category names
 * and filter tags. Each test then sets LocalPref.LanguageCode, which picks the table or field that
 * the reads use. A test that changes the language puts English back in a finally block, because
 * the setting is a stored preference that later tests read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Models;
using Xunit;

namespace CylaRen.Tests
{
    // AppDB filled through its Repopulate* methods and read back, in English and in Chinese.
    public class AppDBTests
    {
        /// <summary>
        /// Returns a new list on every call, so the English and Chinese fills never share
        /// instances. Row 4 is the only one marked inactive, and the reads below never expect v4 or
        /// its filter tag 103.
        /// </summary>
        static List<AssetInfo> Assets() => new List<AssetInfo>
        {
            new AssetInfo { RowID = 1, CategoryID = "HomeUser", VideoID = "v1", Title = "Core One", TrainerID = "t1", FilterTagID = "101", Sequence = 1 },
            new AssetInfo { RowID = 2, CategoryID = "HomeUser", VideoID = "v2", Title = "Core Two", TrainerID = "t2", FilterTagID = "102", Sequence = 2 },
            new AssetInfo { RowID = 3, CategoryID = "TVPs", VideoID = "v3", Title = "Plate", TrainerID = "t1", FilterTagID = "301", Sequence = 1 },
            new AssetInfo { RowID = 4, CategoryID = "HomeUser", VideoID = "v4", Title = "Old", TrainerID = "t1", FilterTagID = "103", IsActive = false },
        };

        /// <summary>
        /// AppDB.Instance outlives each test, so the exact-match assertions below expect each
        /// Repopulate call to leave only the given rows in its table.
        /// </summary>
        async Task Fill()
        {
            var db = AppDB.Instance;
            await db.RepopulateTableAssetInfoAsync(Assets());
            // Copies each English row into the Chinese type with a suffixed title, so a read shows
            // which table it came from ("Core One 中文").
            await db.RepopulateTableAssetInfo_zhCN_Async(Assets().Select(a => new AssetInfo_zhCN { RowID = a.RowID, CategoryID = a.CategoryID, VideoID = a.VideoID, Title = a.Title + " 中文", TrainerID = a.TrainerID, FilterTagID = a.FilterTagID, Sequence = a.Sequence, IsActive = a.IsActive }).ToList());
            await db.RepopulateTableTrainerInfoAsync(new List<TrainerInfo>
            {
                new TrainerInfo { ID = "t2", Name = "Bea", Sequence = 2, Bio = "Bea's bio", Bio_zhCN = "比的简介" },
                new TrainerInfo { ID = "t1", Name = "Ann", Sequence = 1, Bio = "Ann's bio", Bio_zhCN = "安的简介" },
                new TrainerInfo { ID = "t3", Name = "Gone", IsActive = false },
            });
            await db.RepopulateTableCategoryNameIDInfoAsync(new List<CategoryNameIDInfo>
            {
                new CategoryNameIDInfo { CategoryNameID = "100", CategoryName = "Starters", CategoryName_zhCN = "入门" },
            });
            // Tag 100 has Sequence 0 but is given after 101, and tag 301 belongs to TVPs; the
            // HomeUser read is expected to return 100 then 101.
            await db.RepopulateTableFilterTagInfoAsync(new List<FilterTagInfo>
            {
                new FilterTagInfo { CategoryID = "HomeUser", FilterTagID = "101", Name = "Core", Name_zhCN = "核心", Sequence = 1 },
                new FilterTagInfo { CategoryID = "HomeUser", FilterTagID = "100", Name = "All", Name_zhCN = "全部", Sequence = 0 },
                new FilterTagInfo { CategoryID = "TVPs", FilterTagID = "301", Name = "Plate", Sequence = 1 },
            });
        }

        [Fact]
        public void CatalogueReadsBackInEnglish()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;
                await Fill();
                var db = AppDB.Instance;

                var all = await db.GetAllAssetsAsync();
                Assert.Equal(new[] { "v1", "v2", "v3" }, all.Select(a => a.VideoID).OrderBy(v => v));
                // Compared unsorted: v1 then v2 is both their Sequence order and their RowID
                // order, so this check does not tell those two orders apart.
                Assert.Equal(new[] { "v1", "v2" }, (await db.GetAssetsByCategoryAsync("HomeUser")).Select(a => a.VideoID));
                // Trainer t1 has v1 and v4 in HomeUser and v3 in TVPs; only v1 is both active and
                // in the category asked for.
                Assert.Equal(new[] { "v1" }, (await db.GetAssetsByTrainerAsync("t1", "HomeUser")).Select(a => a.VideoID));
                Assert.Equal(new[] { "101" }, (await db.GetAssetFilterTagIDsByTrainerAsync("t1", "HomeUser")).Select(i => i.ID));
                // t2's only asset is in HomeUser, so TVPs is expected to give null rather than an
                // empty list.
                Assert.Null(await db.GetAssetFilterTagIDsByTrainerAsync("t2", "TVPs"));
                Assert.Equal(new[] { "100", "101" }, (await db.GetFilterTagsByCategoryIDAsync("HomeUser")).Select(t => t.FilterTagID));
                Assert.Equal("Starters", (await db.GetCategoryNameIDInfoAsync("100")).CategoryName);
                // Bea is stored first, yet Ann comes back first (Sequence 1 before 2, and also
                // alphabetical), and the inactive t3 is left out.
                Assert.Equal(new[] { "Ann", "Bea" }, (await db.GetAllTrainerInfoAsync()).Select(t => t.Name));
                Assert.Equal("Ann's bio", (await db.GetTrainerInfoAsync("t1")).Bio);
            });
        }

        [Fact]
        public void CatalogueReadsBackInChinese()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_zh_CN;
                try
                {
                    await Fill();
                    var db = AppDB.Instance;

                    Assert.Contains(await db.GetAllAssetsAsync(), a => a.Title == "Core One 中文");
                    Assert.Equal("入门", (await db.GetCategoryNameIDInfoAsync("100")).CategoryName);
                    Assert.Equal("安的简介", (await db.GetTrainerInfoAsync("t1")).Bio);
                    Assert.Contains(await db.GetAllFilterTagsAsync(), t => t.Name == "核心");
                }
                finally
                {
                    LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;
                }
            });
        }

        [Fact]
        public void SpanishAssetsAreKeptAndReadBack()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_es_ES;
                try
                {
                    var db = AppDB.Instance;
                    // The count returned is 4, which includes the inactive row. This test does not
                    // call Fill, so only the Spanish asset table is written.
                    Assert.Equal(4, await db.RepopulateTableAssetInfo_esES_Async(Assets().Select(a => new AssetInfo_esES { RowID = a.RowID, CategoryID = a.CategoryID, VideoID = a.VideoID, Title = a.Title + " ES", Sequence = a.Sequence, IsActive = a.IsActive }).ToList()));

                    // The Spanish rows carry no TrainerID or FilterTagID. The category read still
                    // returns only the two active HomeUser rows, v1 then v2, with their " ES"
                    // titles.
                    Assert.Equal(new[] { "Core One ES", "Core Two ES" }, (await db.GetAssetsByCategoryAsync("HomeUser")).Select(a => a.Title));
                }
                finally
                {
                    LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;
                }
            });
        }
    }
}
