/*
 * Opens one local SQLite file through a single, lazily built instance and serves the app's
 * catalogue from it: assets, categories, trainers, filter tags, version and app info. Several
 * fields alias that one connection. Read methods query a table, then either overwrite default text
 * fields such as Name, Bio or CategoryName with the zh_CN or es_ES variant chosen by
 * LocalPref.LanguageCode, or read a whole per-language asset table and convert its rows to
 * AssetInfo. Asset lookups first branch on AppDevice.IsAppCountry_zhCN: China-region users get a
 * join that takes video URLs from AssetInfo_zhCN and text from the language table, and everyone
 * else gets a plain query on the language table. Repopulate methods replace a table's rows with a
 * downloaded list and then empty that list. Most methods catch their own errors, write them to the
 * shared StatusMessage and return null or 0, so callers must test for those results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using SQLite;

using CylaRen.Models;
using CylaRen.Helpers;


namespace CylaRen.DB
{
    /// <summary>
    /// The only state is the connection fields and StatusMessage. StatusMessage is written only on
    /// failure and never reset, so after a failure it keeps the old text even when later calls
    /// succeed.
    /// </summary>
    public class AppDB
    {
        //
        // database connection objects
        //

        readonly SQLiteAsyncConnection dbCon;
        /// <summary>
        /// These readonly handles are assigned only in the constructor. After a successful start
        /// they all hold the same connection, so a query sent through one of them can reach any
        /// table.
        /// </summary>
        readonly SQLiteAsyncConnection dbConVersion;
        readonly SQLiteAsyncConnection dbConCategoryNameIDInfo;
        readonly SQLiteAsyncConnection dbConTrainerInfo;
        readonly SQLiteAsyncConnection dbConFilterTagInfo;
        readonly SQLiteAsyncConnection dbConAppInfo;

        /// <summary>
        /// The language handles are set later than the others in the constructor. If setup fails
        /// before that point, these stay null while dbCon may already be set. There is no ko_KR
        /// handle.
        /// </summary>
        readonly SQLiteAsyncConnection dbCon_zhCN;
        readonly SQLiteAsyncConnection dbCon_esES;
        readonly SQLiteAsyncConnection dbCon_frFR;

        /// <summary>
        /// For example, QuoteMe("abc") gives 'abc'. The text is wrapped exactly as given, and any
        /// quote characters inside it are left as they are.
        /// </summary>
        public static string QuoteMe(string stringToQuote) { return "'" + stringToQuote + "'"; }
        /// <summary>
        /// For example, QuoteMeLike("ab") gives 'ab%', which makes a starts-with pattern for a SQL
        /// LIKE test.
        /// </summary>
        public static string QuoteMeLike(string sToQuote)  { return "'" + sToQuote + "%'"; }

        /// <summary>
        /// The static constructor makes the single instance before Instance is first read, so
        /// construction, including the blocking table creation, happens on that first access.
        /// </summary>
        static AppDB()
        {
            // Errors raised inside the constructor's try block are caught there. Such a failure
            // still leaves Instance set, but with null or partly set connections, rather than
            // making the type fail to load.
            Instance = new AppDB();
        }

        /// <summary>
        /// Get-only, so the static constructor is the only place that sets it, and it holds the
        /// same object for the life of the process.
        /// </summary>
        public static AppDB Instance { get; }

        /// <summary>
        /// Holds the Message of the latest caught exception, prefixed with "Failed to retrieve
        /// data." outside the constructor. The same prefix is used for writes, so the text alone
        /// does not show which operation failed.
        /// </summary>
        public string StatusMessage { get; private set; }

        private AppDB()
        {
            // The path is worked out before the try block. Only the connection and table steps
            // below are covered by the catch clauses.
            string strPath = GetDatabasePath();

            // If the path is not a valid file, for example the empty path returned on macOS and
            // UWP, no connection is made. Every dbCon field stays null and each method returns
            // null or 0.
            if (Util.IsValidFile(strPath))
            {

                try
                {
                    // In sqlite-net the true argument is storeDateTimeAsTicks, so DateTime
                    // properties are stored as tick counts instead of text.
                    var con = new SQLiteAsyncConnection(strPath, true);
                    // Every table handle is the same single connection, so all tables are in one
                    // database file. The separate fields only let each table be checked for null
                    // on its own.
                    dbCon = dbConVersion = dbConCategoryNameIDInfo = dbConTrainerInfo = dbConFilterTagInfo = dbConAppInfo = con;

                    // The .Wait() calls block the constructor until each table exists. This runs
                    // once, from the static constructor, on first use of Instance.
                    dbCon.CreateTableAsync<AssetInfo>().Wait();
                    // CreateTableAsync leaves an existing table and its rows in place. In
                    // sqlite-net it adds any columns the class has that the table lacks, so rows
                    // kept from an older install survive an app update.
                    dbConVersion.CreateTableAsync<AssetDbVersionInfo>().Wait();
                    dbConCategoryNameIDInfo.CreateTableAsync<CategoryNameIDInfo>().Wait();
                    dbConTrainerInfo.CreateTableAsync<TrainerInfo>().Wait();
                    dbConFilterTagInfo.CreateTableAsync<FilterTagInfo>().Wait();
                    dbConAppInfo.CreateTableAsync<AppInfo>().Wait();

                    // The zh_CN, es_ES and fr_FR tables get their handles here too.
                    dbCon_zhCN = dbCon_esES = dbCon_frFR = con;
                    // Only these three language tables are created here. Queries on AssetInfo_koKR
                    // depend on that table existing some other way.
                    dbCon_zhCN.CreateTableAsync<AssetInfo_zhCN>().Wait();
                    dbCon_esES.CreateTableAsync<AssetInfo_esES>().Wait();
                    dbCon_frFR.CreateTableAsync<AssetInfo_frFR>().Wait();
                }
                catch (ObjectDisposedException e)
                {
                    // Fields assigned before a failure stay set. A failure during, for example,
                    // the TrainerInfo step leaves every general handle non-null with only the
                    // earlier tables created, and the language handles null.
                    StatusMessage = e.Message; 
                }
                catch (AggregateException e)
                {
                    // Wait() wraps a failed task in AggregateException, so most table-creation
                    // errors end up here. Its Message is the wrapper's text, not the inner
                    // exception's.
                    StatusMessage = e.Message; 
                }
                catch (SQLiteException e)
                {
                    StatusMessage = e.Message; 
                }
                catch (Exception e)
                {
                    StatusMessage = e.Message; 
                }
            }
        }

        /// <summary>
        /// Gives the full file path for the current Xamarin.Forms platform, or an empty string on
        /// platforms with no case that sets a path.
        /// </summary>
        private string GetDatabasePath()
        {
            //
            // path is complicated for Apple
            //

            string dbName = "QuareMexLocalDB.db3";
            // This stays empty for macOS, UWP and any other platform. The constructor treats that
            // as "no database".
            string pathToDatabase = string.Empty;

            // RuntimePlatform is a string compared against the Device constants. A platform name
            // not listed in any case leaves pathToDatabase empty.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    // On iOS the file goes in Library/Databases, one folder above
                    // LocalApplicationData, rather than in LocalApplicationData itself.
                    pathToDatabase = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"..", "Library", "Databases"), dbName);
                    break;

                case Xamarin.Forms.Device.Android:
                    // On Android the database sits directly in LocalApplicationData.
                    pathToDatabase = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), dbName);
                    break;

                case Xamarin.Forms.Device.macOS:
                    break;

                case Xamarin.Forms.Device.UWP:
                    break;
            }

            return pathToDatabase;
        }

        /// <summary>
        /// AssetInfo_zhCN can be returned as AssetInfo directly, so this does no copy. A null input
        /// gives null. This version is used as the Converter for ConvertAll.
        /// </summary>
        private AssetInfo FromAssetInfo_zhCN(AssetInfo_zhCN item)
        {
            if (item != null)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Same null-preserving pass-through as the zh_CN version, used as the ConvertAll converter
        /// for es_ES query results.
        /// </summary>
        private AssetInfo FromAssetInfo_esES(AssetInfo_esES item)
        {
            if (item != null)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Pass-through used as the ConvertAll converter for fr_FR query results. A null row stays
        /// null.
        /// </summary>
        private AssetInfo FromAssetInfo_frFR(AssetInfo_frFR item)
        {
            if (item != null)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Pass-through used as the ConvertAll converter for ko_KR query results. A null row stays
        /// null.
        /// </summary>
        private AssetInfo FromAssetInfo_koKR(AssetInfo_koKR item)
        {
            if (item != null)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// This returns only rows with IsActive = 0. It gives null rather than an empty list when
        /// there is no connection or the query fails.
        /// </summary>
        public async Task<List<AssetInfo>> GetAssetsNotActiveAsync()
        {
            List<AssetInfo> ai = null;

            try
            {
                if (dbCon != null)
                {
                    // sqlite-net stores bool properties as integers 0 and 1, so IsActive = 0
                    // selects the inactive rows.
                    ai = await dbCon.QueryAsync<AssetInfo>($"SELECT * FROM [AssetInfo] WHERE [IsActive] = 0");
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return ai;
        }

        /// <summary>
        /// Returns one asset by UID, or null when no row matches, the connection is missing or the
        /// query fails. A caller cannot tell these cases apart without checking StatusMessage.
        /// </summary>
        public async Task<AssetInfo> GetAssetAsync(string uid)
        {
            AssetInfo ai = null;

            try
            {
                if (dbCon != null)
                {
                    // This returns the first row with a matching UID, or null if there is none.
                    ai = await dbCon.Table<AssetInfo>().Where(i => i.UID == uid).FirstOrDefaultAsync();
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return ai;
        }

        /// <summary>
        /// The return value is the number of rows inserted. It is 0 for a null item, when there is
        /// no connection, or when the insert fails, and a failure is reported only through
        /// StatusMessage.
        /// </summary>
        public async Task<int> SaveAssetAsync(AssetInfo item)
        {
            // Inserting an item whose primary key already exists throws inside InsertAsync. The
            // catch below turns that into a result of 0.
            int count = 0;
            if (item != null)
            {
                try
                {
                    if (dbCon != null)
                        count = await dbCon.InsertAsync(item);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
            }

            return count;
        }

        /// <summary>
        /// DeleteAsync removes the row with the item's primary key. It returns 0 when no such row
        /// exists, the same result as for a null item or a failed call.
        /// </summary>
        public async Task<int> DeleteAssetAsync(AssetInfo item)
        {
            int count = 0;
            if (item != null)
            {
                try
                {
                    if (dbCon != null)
                        count = await dbCon.DeleteAsync(item);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
            }

            return count;
        }

        /// <summary>
        /// Returns every filter tag, active or not, ordered by Sequence. The language step runs in
        /// finally, but it does nothing after a failure because fti is still null then.
        /// </summary>
        public async Task<List<FilterTagInfo>> GetAllFilterTagsAsync()
        {
            List<FilterTagInfo> fti = null;

            try
            {
                if (dbConFilterTagInfo != null)
                {
                    fti = await dbConFilterTagInfo.Table<FilterTagInfo>().OrderBy(ft => ft.Sequence).ToListAsync();
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                //
                // Deal with right languages
                //

                if (fti != null && fti.Count > 0)
                {
                    // Localisation changes Name on the returned objects only. Nothing is written
                    // back to the database.
                    string lc = LocalPref.LanguageCode;

                    // An empty or NA language code is treated as en_US, which keeps the stored
                    // English Name.
                    if (Util.EmptyOrNA(lc))
                    {
                        lc = LocalPref.LANGUAGE_CODE_en_US;
                    }

                    // This check ignores case, but the switch below compares exactly. A code
                    // matching en_US in any casing skips the switch, and a zh_CN or es_ES code in
                    // a different casing matches no case.
                    if (!Util.IsSameStringIgnoreCase(lc, LocalPref.LANGUAGE_CODE_en_US))
                    {
                        // Only zh_CN and es_ES have their own name columns. Every other language
                        // keeps the default Name.
                        switch (lc)
                        {
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                foreach (FilterTagInfo io in fti)
                                {
                                    // If Name_zhCN is null or empty for a tag, Name becomes that
                                    // value. There is no fallback to the English name.
                                    io.Name = io.Name_zhCN;
                                }
                                break;

                            case LocalPref.LANGUAGE_CODE_es_ES:
                                foreach (FilterTagInfo io in fti)
                                {
                                    // Same replacement for es_ES. A tag without a Spanish name
                                    // ends up with the Name_esES value, even if that value is
                                    // empty.
                                    io.Name = io.Name_esES;
                                }
                                break;
                        }
                    }
                }
            }

            return fti;

        }

        /// <summary>
        /// Returns the active tags of one category. Unlike GetAllFilterTagsAsync, en_US and
        /// unmatched codes simply skip the switch, with no explicit normalisation step.
        /// </summary>
        public async Task<List<FilterTagInfo>> GetFilterTagsByCategoryIDAsync(string categoryID)
        {
            List<FilterTagInfo> fti = null;

            try
            {
                // The category is passed as a parameter instead of being joined into the SQL text.
                // Only active tags are returned, ordered by Sequence.
                string strQuery = "SELECT * FROM [FilterTagInfo] WHERE [CategoryID]=? AND IsActive = 1 ORDER BY Sequence";

                if (dbConFilterTagInfo != null)
                {
                    // categoryID fills the single placeholder. A null categoryID binds as SQL
                    // NULL, and "CategoryID = NULL" matches no rows, so the result is an empty
                    // list rather than null.
                    fti = await dbConFilterTagInfo.QueryAsync<FilterTagInfo>(strQuery, categoryID);
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                //
                // Deal with right languages
                //

                if (fti != null && fti.Count > 0)
                {
                    string lc = LocalPref.LanguageCode;

                    foreach (FilterTagInfo io in fti)
                    {
                        // An empty language code matches no case here, so Name is left as stored.
                        switch (lc)
                        {
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                io.Name = io.Name_zhCN;
                                break;
                            case LocalPref.LANGUAGE_CODE_es_ES:
                                io.Name = io.Name_esES;
                                break;
                        }
                    }
                }

            }

            return fti;

        }

        /// <summary>
        /// Only the DBversion column is selected, so any other properties on the returned object
        /// keep their default values.
        /// </summary>
        public async Task<AssetDbVersionInfo> GetAssetDbVersionAsync()
        {
            AssetDbVersionInfo av = null;

            try
            {
                if (dbConVersion != null)
                {
                    // Only the first row is used, so the table is expected to hold one version
                    // row. RepopulateTableAssetDBVersionInfoAsync keeps it to one row.
                    string strQuery = "SELECT DBversion FROM AssetDbVersionInfo";
                    // For example, an empty table gives an empty list, and av stays null.
                    List<AssetDbVersionInfo> theList = await dbConVersion.QueryAsync<AssetDbVersionInfo>(strQuery);

                    if (theList != null && theList.Count > 0)
                    {
                        av = theList[0];
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return av;
        }

        /// <summary>
        /// UpdateAsync matches on the item's primary key. When no row has that key, it changes
        /// nothing and returns 0.
        /// </summary>
        public async Task<int> UpdateAssetDbVersionAsync(AssetDbVersionInfo item)
        {
            int count = 0;
            if (item != null)
            {
                try
                {
                    if (dbConVersion != null)
                        count = await dbConVersion.UpdateAsync(item);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first row of the query, or null when it yields no rows, the connection is
        /// missing or the query fails.
        /// </summary>
        public async Task<AppInfo> GetAppInfoAsync()
        {
            AppInfo ai = null;

            try
            {
                if (dbConAppInfo != null)
                {
                    string strQuery = "SELECT * FROM ai";
                    List<AppInfo> l_ai = await dbConAppInfo.QueryAsync<AppInfo>(strQuery);

                    if (l_ai != null && l_ai.Count > 0)
                    {
                        ai = l_ai[0];
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return ai;
        }

        /// <summary>
        /// The row to update is chosen by the item's primary key. A result of 0 can mean either
        /// that no row matched or that the update failed.
        /// </summary>
        public async Task<int> UpdateAppInfoAsync(AppInfo item)
        {
            int count = 0;
            if (item != null)
            {
                try
                {
                    if (dbConAppInfo != null)
                        count = await dbConAppInfo.UpdateAsync(item);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
            }

            return count;
        }

        /// <summary>
        /// Returns active categories in the order the database gives them. Unlike the
        /// single-category lookup, these rows are not localised, so CategoryName and
        /// PlaylistDescription stay as stored.
        /// </summary>
        public async Task<List<CategoryNameIDInfo>> GetAllCategoryNameIDInfoAsync()
        {
            List<CategoryNameIDInfo> theList = null;

            try
            {
                if (dbConCategoryNameIDInfo != null)
                {
                    string strQuery = "SELECT * FROM CategoryNameIDInfo WHERE IsActive = 1";
                    theList = await dbConCategoryNameIDInfo.QueryAsync<CategoryNameIDInfo>(strQuery);
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return theList;
        }

        /// <summary>
        /// Filters on CategoryNameID, not on CategoryID, and only active rows qualify.
        /// </summary>
        public async Task<CategoryNameIDInfo> GetCategoryNameIDInfoAsync(string catergoryNameID)
        {
            CategoryNameIDInfo info = null;

            try
            {
                if (dbConCategoryNameIDInfo != null)
                {
                    string strQuery = "SELECT * FROM CategoryNameIDInfo WHERE CategoryNameID = ? AND IsActive = 1";
                    var theList = await dbConCategoryNameIDInfo.QueryAsync<CategoryNameIDInfo>(strQuery, catergoryNameID);

                    if (theList != null && theList.Count > 0)
                    {
                        // If several active rows share the name ID, only the first one returned is
                        // used.
                        info = theList[0];

                        // The localised text overwrites CategoryName and PlaylistDescription on
                        // the returned object, so callers always read the default fields.
                        string lc = LocalPref.LanguageCode;

                        switch (lc)
                        {
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                // Empty zh_CN text replaces the default text as it is. No fallback
                                // to English is applied.
                                info.CategoryName            = info.CategoryName_zhCN;
                                info.PlaylistDescription    = info.PlaylistDescription_zhCN;
                                break;

                            case LocalPref.LANGUAGE_CODE_es_ES:
                                info.CategoryName            = info.CategoryName_esES;
                                info.PlaylistDescription    = info.PlaylistDescription_esES;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return info;
        }

        /// <summary>
        /// Active trainers ordered by Sequence. Localisation runs in finally and is skipped when
        /// the query fails, because theList is still null.
        /// </summary>
        public async Task<List<TrainerInfo>> GetAllTrainerInfoAsync()
        {
            List<TrainerInfo> theList = null;

            try
            {
                if (dbConTrainerInfo != null)
                {
                    string strQuery = "SELECT * FROM TrainerInfo WHERE IsActive = 1 ORDER BY Sequence";
                    // The TrainerInfo queries run on dbConCategoryNameIDInfo. That works because
                    // every handle is the same connection.
                    theList = await dbConCategoryNameIDInfo.QueryAsync<TrainerInfo>(strQuery);
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                //
                // Deal with right languages
                //

                if (theList != null && theList.Count > 0)
                {
                    string lc = LocalPref.LanguageCode;

                    foreach (TrainerInfo io in theList)
                    {
                        switch (lc)
                        {
                            // In the list, both Bio and VCoachBio are localised. The
                            // single-trainer lookups below localise only Bio.
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                // Empty localised bios replace the default bios without any
                                // fallback.
                                io.Bio = io.Bio_zhCN;
                                io.VCoachBio = io.VCoachBio_zhCN;
                                break;

                            case LocalPref.LANGUAGE_CODE_es_ES:
                                io.Bio = io.Bio_esES;
                                io.VCoachBio = io.VCoachBio_esES;
                                break;
                        }
                    }
                }
            }


            return theList;
        }

        /// <summary>
        /// Looks up one active trainer by ID. When the query returns rows, the first one is taken
        /// and only its Bio is localised.
        /// </summary>
        public async Task<TrainerInfo> GetTrainerInfoAsync(string trainerID)
        {
            TrainerInfo info = null;

            try
            {
                if (dbConTrainerInfo != null)
                {
                    string strQuery = "SELECT * FROM TrainerInfo WHERE ID = ? AND IsActive = 1";
                    var theList = await dbConCategoryNameIDInfo.QueryAsync<TrainerInfo>(strQuery, trainerID);

                    if (theList != null && theList.Count > 0)
                    {
                        info = theList[0];

                        string lc = LocalPref.LanguageCode;
                        switch (lc)
                        {
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                info.Bio = info.Bio_zhCN;
                                break;

                            case LocalPref.LANGUAGE_CODE_es_ES:
                                info.Bio = info.Bio_esES;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return info;
        }

        /// <summary>
        /// Name = ? uses SQLite's default binary collation, so the name match is case-sensitive
        /// unless the column declares another collation.
        /// </summary>
        public async Task<TrainerInfo> GetTrainerInfoByNameAsync(string trainerName)
        {
            TrainerInfo info = null;

            try
            {
                if (dbConTrainerInfo != null)
                {
                    string strQuery = "SELECT * FROM TrainerInfo WHERE Name = ? AND IsActive = 1";
                    var theList = await dbConCategoryNameIDInfo.QueryAsync<TrainerInfo>(strQuery, trainerName);

                    if (theList != null && theList.Count > 0)
                    {
                        info = theList[0];

                        string lc = LocalPref.LanguageCode;
                        switch (lc)
                        {
                            case LocalPref.LANGUAGE_CODE_zh_CN:
                                info.Bio = info.Bio_zhCN;
                                break;

                            case LocalPref.LANGUAGE_CODE_es_ES:
                                info.Bio = info.Bio_esES;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return info;
        }

        /// <summary>
        /// Replaces the version table's contents with one row. It runs on dbCon, which is the same
        /// connection as dbConVersion.
        /// </summary>
        public async Task<int> RepopulateTableAssetDBVersionInfoAsync(AssetDbVersionInfo dbVersionInfo)
        {
            int count = 0;

            if (dbVersionInfo != null && dbCon != null)
            {
                try
                {
                    // Deleting all rows before the insert keeps the table to a single row. The two
                    // steps are not in one transaction, so a failed insert leaves the table empty.
                    // count ends up as the insert count.
                    count = await dbCon.DeleteAllAsync<AssetDbVersionInfo>();
                    // For example, deleting 2 old rows and inserting 1 new row returns 1, because
                    // the delete count is overwritten.
                    count = await dbCon.InsertAsync(dbVersionInfo);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    // Setting the parameter to null affects only the local copy. The caller's
                    // object is not changed.
                    dbVersionInfo = null;
                }
            }

            return count;
        }

        /// <summary>
        /// Replaces all AppInfo rows with the single given row. Like the version method, the delete
        /// and the insert are separate steps, so a failed insert leaves no rows.
        /// </summary>
        public async Task<int> RepopulateTableAppInfoAsync(AppInfo appInfo)
        {
            int count = 0;

            if (appInfo != null && dbConAppInfo != null)
            {
                try
                {
                    count = await dbConAppInfo.DeleteAllAsync<AppInfo>();
                    // The result is the insert count, which is 1 on success. The delete count from
                    // the previous step is discarded.
                    count = await dbConAppInfo.InsertAsync(appInfo);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    appInfo = null;
                }
            }

            return count;
        }

        /// <summary>
        /// Replaces the English asset table with updatedList and returns the number of rows
        /// inserted, or 0 when nothing was done or a step failed.
        /// </summary>
        public async Task<int> RepopulateTableAssetInfoAsync(List<AssetInfo> updatedList)
        {
            int count = 0;

            // An empty or null list leaves the existing table alone. This keeps a failed download
            // from wiping the catalogue.
            if (updatedList != null && updatedList.Count > 0 && dbCon != null)
            {
                try
                {
                    // The table is dropped and created again instead of having its rows deleted,
                    // so the schema follows the current AssetInfo class after an app update. A
                    // failure between the two steps can leave the table missing until the next
                    // start.
                    await dbCon.DropTableAsync<AssetInfo>();
                    // Wait() blocks the calling thread instead of awaiting. A failure here
                    // surfaces as AggregateException, which the general catch below still handles.
                    dbCon.CreateTableAsync<AssetInfo>().Wait();
                    // In sqlite-net, InsertAllAsync runs in a transaction by default, so either
                    // the whole list goes in or, on failure, none of it does.
                    count = await dbCon.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    // The caller's list is always emptied, even after a failure, so it cannot be
                    // reused or passed in again.
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// Same drop, recreate and insert sequence as the asset table, for categories, with the
        /// same clearing of the caller's list.
        /// </summary>
        public async Task<int> RepopulateTableCategoryNameIDInfoAsync(List<CategoryNameIDInfo> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbConCategoryNameIDInfo != null)
            {
                try
                {
                    await dbConCategoryNameIDInfo.DropTableAsync<CategoryNameIDInfo>();
                    dbConCategoryNameIDInfo.CreateTableAsync<CategoryNameIDInfo>().Wait();
                    // The returned count is the number of category rows inserted.
                    count = await dbConCategoryNameIDInfo.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// Same drop, recreate and insert sequence for trainers. The caller's list is emptied
        /// afterwards, whether the steps succeed or fail.
        /// </summary>
        public async Task<int> RepopulateTableTrainerInfoAsync(List<TrainerInfo> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbConTrainerInfo != null)
            {
                try
                {
                    await dbConTrainerInfo.DropTableAsync<TrainerInfo>();
                    dbConTrainerInfo.CreateTableAsync<TrainerInfo>().Wait();
                    count = await dbConTrainerInfo.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// Same drop, recreate and insert sequence for filter tags.
        /// </summary>
        public async Task<int> RepopulateTableFilterTagInfoAsync(List<FilterTagInfo> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbConFilterTagInfo != null)
            {
                try
                {
                    await dbConFilterTagInfo.DropTableAsync<FilterTagInfo>();
                    dbConFilterTagInfo.CreateTableAsync<FilterTagInfo>().Wait();
                    count = await dbConFilterTagInfo.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                    // Only the local parameter is set to null. The caller still holds the list,
                    // now empty.
                    updatedList = null;
                }
            }

            return count;
        }

        /// <summary>
        /// Replaces the zh_CN asset rows and returns the insert count. The delete and the insert
        /// are separate steps, so a failed insert leaves the table empty.
        /// </summary>
        public async Task<int> RepopulateTableAssetInfo_zhCN_Async(List<AssetInfo_zhCN> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbCon_zhCN != null)
            {
                try
                {
                    // The zh_CN table is cleared rather than dropped, so its schema is only
                    // created in the constructor.
                    count = await dbCon_zhCN.DeleteAllAsync<AssetInfo_zhCN>();
                    count = await dbCon_zhCN.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// Same delete-then-insert sequence for es_ES. An insert failure leaves AssetInfo_esES
        /// empty, and the caller's list is emptied in either case.
        /// </summary>
        public async Task<int> RepopulateTableAssetInfo_esES_Async(List<AssetInfo_esES> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbCon_esES != null)
            {
                try
                {
                    count = await dbCon_esES.DeleteAllAsync<AssetInfo_esES>();
                    count = await dbCon_esES.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// Same delete-then-insert sequence for fr_FR. The returned count is the number of rows
        /// inserted.
        /// </summary>
        public async Task<int> RepopulateTableAssetInfo_frFR_Async(List<AssetInfo_frFR> updatedList)
        {
            int count = 0;

            if (updatedList != null && updatedList.Count > 0 && dbCon_frFR != null)
            {
                try
                {
                    count = await dbCon_frFR.DeleteAllAsync<AssetInfo_frFR>();
                    count = await dbCon_frFR.InsertAllAsync(updatedList);
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }
                finally
                {
                    updatedList.Clear();
                }
            }

            return count;
        }

        /// <summary>
        /// This maps a language code to its asset table name. Any code not listed gives
        /// "AssetInfo", the English table.
        /// </summary>
        private string GetTableNameByLanguage()
        {
            // The default applies to a null or unknown code, because no case matches it.
            string tblName = "AssetInfo";

            string lc = LocalPref.LanguageCode;
            switch (lc)
            {
                case LocalPref.LANGUAGE_CODE_en_US:
                    tblName = "AssetInfo";
                    break;

                case LocalPref.LANGUAGE_CODE_zh_CN:
                    tblName = "AssetInfo_zhCN";
                    break;

                case LocalPref.LANGUAGE_CODE_es_ES:
                    tblName = "AssetInfo_esES";
                    break;

                case LocalPref.LANGUAGE_CODE_fr_FR:
                    tblName = "AssetInfo_frFR";
                    break;

                // The ko_KR table name is used as it is by the China-region joins, so those joins
                // depend on that table existing.
                case LocalPref.LANGUAGE_CODE_ko_KR:
                    tblName = "AssetInfo_koKR";
                    break;
            }

            return tblName;
        }

        /// <summary>
        /// China-region users always go through the join on the zh_CN video source. "NA" means no
        /// category filter, so all active assets are returned.
        /// </summary>
        public async Task<List<AssetInfo>> GetAllAssetsAsync()
        {
            // The branch is chosen on every call, so a change to region or language takes effect
            // on the next query without reopening anything.
            List<AssetInfo> items = null;

            if (AppDevice.IsAppCountry_zhCN)
            {
                items = await GetAssetsByCategoryAsync_ChinaRegion("NA");
            }
            else
            {
                items = await GetAllAssetsAsync_ByLanguage();
            }

            return items;
        }

        /// <summary>
        /// Reads all active assets from the table for the current language. Unknown codes,
        /// including ko_KR, read the English table.
        /// </summary>
        public async Task<List<AssetInfo>> GetAllAssetsAsync_ByLanguage()
        {
            List<AssetInfo> items = null;

            if (dbCon != null)
            {
                try
                {
                    string lc = LocalPref.LanguageCode;
                    // The switch compares the code exactly, so only the exact zh_CN, es_ES and
                    // fr_FR codes leave the default English branch.
                    switch (lc)
                    {
                        case LocalPref.LANGUAGE_CODE_en_US:
                        default:
                        {
                            // The second OrderBy replaces the first, so the rows come back sorted
                            // by Sequence only, not by CategoryID and then Sequence.
                            items = await dbCon.Table<AssetInfo>().Where(ai => ai.IsActive == true).OrderBy(ai => ai.CategoryID).OrderBy(ai => ai.Sequence).ToListAsync();
                        }
                        break;

                        case LocalPref.LANGUAGE_CODE_zh_CN:
                        {
                            // This zh_CN branch uses dbCon_zhCN without a null check. A null
                            // handle throws here, and the catch below turns that into a null
                            // result.
                            var theList = await dbCon_zhCN.Table<AssetInfo_zhCN>().Where(ai => ai.IsActive == true).OrderBy(ai => ai.CategoryID).OrderBy(ai => ai.Sequence).ToListAsync();
                            if (theList != null)
                            {
                                // ConvertAll builds a new List<AssetInfo> of the same length, one
                                // entry for each row.
                                items = theList.ConvertAll(new Converter<AssetInfo_zhCN, AssetInfo>(FromAssetInfo_zhCN));
                            }
                        }
                        break;

                        case LocalPref.LANGUAGE_CODE_es_ES:
                        {
                            if (dbCon_esES != null)
                            {
                                var theList = await dbCon_esES.Table<AssetInfo_esES>().Where(ai => ai.IsActive == true).OrderBy(ai => ai.CategoryID).OrderBy(ai => ai.Sequence).ToListAsync();
                                if (theList != null)
                                {
                                    items = theList.ConvertAll(new Converter<AssetInfo_esES, AssetInfo>(FromAssetInfo_esES));
                                }
                            }
                        }
                        break;

                        case LocalPref.LANGUAGE_CODE_fr_FR:
                        {
                            if (dbCon_frFR != null)
                            {
                                var theList = await dbCon_frFR.Table<AssetInfo_frFR>().Where(ai => ai.IsActive == true).OrderBy(ai => ai.CategoryID).OrderBy(ai => ai.Sequence).ToListAsync();
                                if (theList != null)
                                {
                                    items = theList.ConvertAll(new Converter<AssetInfo_frFR, AssetInfo>(FromAssetInfo_frFR));
                                }
                            }
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
                }

            }

            return items;
        }

        /// <summary>
        /// maxRows 0 returns every matching row. Any other value caps the count.
        /// </summary>
        public async Task<List<AssetInfo>> GetAssetsByCategoryAsync(string categoryID, int maxRows = 0)
        {
            // In the China region the category "NA" means no category filter, but in the language
            // queries it is matched literally against CategoryID.
            List<AssetInfo> items = null;

            if (AppDevice.IsAppCountry_zhCN)
            {
                items = await GetAssetsByCategoryAsync_ChinaRegion(categoryID, maxRows);
            }
            else
            {
                items = await GetAssetsByCategoryAsync_ByLanguage(categoryID, maxRows);
            }

            return items;
        }

        /// <summary>
        /// Unlike GetAllAssetsAsync_ByLanguage, this dispatch has a ko_KR case. Unknown codes still
        /// fall back to the English query.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_ByLanguage(string categoryID, int maxRows = 0)
        {
            List<AssetInfo> items = null;

            string lc = LocalPref.LanguageCode;
            switch (lc)
            {
                case LocalPref.LANGUAGE_CODE_en_US:
                default:
                {
                    items = await GetAssetsByCategoryAsync_enUS(categoryID, maxRows);
                }
                break;

                case LocalPref.LANGUAGE_CODE_zh_CN:
                {
                    items = await GetAssetsByCategoryAsync_zhCN(categoryID, maxRows);
                }
                break;

                case LocalPref.LANGUAGE_CODE_es_ES:
                {
                    items = await GetAssetsByCategoryAsync_esES(categoryID, maxRows);
                }
                break;

                case LocalPref.LANGUAGE_CODE_fr_FR:
                {
                    items = await GetAssetsByCategoryAsync_frFR(categoryID, maxRows);
                }
                break;

                case LocalPref.LANGUAGE_CODE_ko_KR:
                {
                    items = await GetAssetsByCategoryAsync_koKR(categoryID, maxRows);
                }
                break;
            }

            return items;
        }

        /// <summary>
        /// Returns active English assets in one category, or null on a missing connection or a
        /// failed query.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_enUS(string categoryID, int maxRows = 0)
        {
            List<AssetInfo> items = null;

            try
            {
                // Every returned row has the same CategoryID, so the ordering is by Sequence in
                // practice.
                string strQuery = "SELECT * FROM [AssetInfo] WHERE [CategoryID]=? AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon != null)
                {
                    if (maxRows == 0)
                    {
                        // categoryID fills the single placeholder, so it is never joined into the
                        // SQL text.
                        items = await dbCon.QueryAsync<AssetInfo>(strQuery, categoryID);
                    }
                    else
                    {
                        // The limited query has no ORDER BY, so which rows come back is not fixed.
                        // It differs from the unlimited query.
                        string strLimitQuery = "SELECT * FROM [AssetInfo] WHERE [CategoryID]=? AND IsActive=1 LIMIT " + maxRows.ToString();
                        items = await dbCon.QueryAsync<AssetInfo>(strLimitQuery, categoryID);
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return items;
        }

        /// <summary>
        /// Same shape as the English query, on AssetInfo_zhCN. Conversion happens in finally, so a
        /// failed query gives null rather than an empty list.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_zhCN(string categoryID, int maxRows = 0)
        {
            List<AssetInfo_zhCN> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                string strQuery = "SELECT * FROM [AssetInfo_zhCN] WHERE [CategoryID]=? AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon_zhCN != null)
                {
                    if (maxRows == 0)
                    {
                        items = await dbCon_zhCN.QueryAsync<AssetInfo_zhCN>(strQuery, categoryID);
                    }
                    else
                    {
                        // For example, maxRows 3 appends "LIMIT 3". A negative value goes into the
                        // SQL text as it is, and SQLite treats a negative LIMIT as no limit.
                        string strLimitQuery = "SELECT * FROM [AssetInfo_zhCN] WHERE [CategoryID]=? AND IsActive=1 LIMIT " + maxRows.ToString();
                        items = await dbCon_zhCN.QueryAsync<AssetInfo_zhCN>(strLimitQuery, categoryID);
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_zhCN, AssetInfo>(FromAssetInfo_zhCN));
                }
            }

            return assetInfoItems;
        }

        /// <summary>
        /// Spanish version of the category query, run on the es_ES handle and converted to
        /// AssetInfo.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_esES(string categoryID, int maxRows = 0)
        {
            List<AssetInfo_esES> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                string strQuery = "SELECT * FROM [AssetInfo_esES] WHERE [CategoryID]=? AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon_esES != null)
                {
                    if (maxRows == 0)
                    {
                        items = await dbCon_esES.QueryAsync<AssetInfo_esES>(strQuery, categoryID);
                    }
                    else
                    {
                        // As in the other limited category queries, this one has no ORDER BY.
                        string strLimitQuery = "SELECT * FROM [AssetInfo_esES] WHERE [CategoryID]=? AND IsActive=1 LIMIT " + maxRows.ToString();
                        items = await dbCon_esES.QueryAsync<AssetInfo_esES>(strLimitQuery, categoryID);
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_esES, AssetInfo>(FromAssetInfo_esES));
                }
            }

            return assetInfoItems;
        }

        /// <summary>
        /// French version of the category query, converted to AssetInfo through FromAssetInfo_frFR.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_frFR(string categoryID, int maxRows = 0)
        {
            List<AssetInfo_frFR> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                string strQuery = "SELECT * FROM [AssetInfo_frFR] WHERE [CategoryID]=? AND IsActive=1 ORDER BY CategoryID, Sequence";

                // The fr_FR and ko_KR queries use dbCon. They still reach their tables because
                // every handle is the same connection. No ko_KR table is created in the
                // constructor, though.
                if (dbCon != null)
                {
                    if (maxRows == 0)
                    {
                        items = await dbCon.QueryAsync<AssetInfo_frFR>(strQuery, categoryID);
                    }
                    else
                    {
                        string strLimitQuery = "SELECT * FROM [AssetInfo_frFR] WHERE [CategoryID]=? AND IsActive=1 LIMIT " + maxRows.ToString();
                        items = await dbCon.QueryAsync<AssetInfo_frFR>(strLimitQuery, categoryID);
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_frFR, AssetInfo>(FromAssetInfo_frFR));
                }
            }

            return assetInfoItems;
        }

        /// <summary>
        /// Korean version of the category query. If AssetInfo_koKR is missing, the query throws,
        /// StatusMessage records the error and the result is null.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_koKR(string categoryID, int maxRows = 0)
        {
            List<AssetInfo_koKR> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                string strQuery = "SELECT * FROM [AssetInfo_koKR] WHERE [CategoryID]=? AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon != null)
                {
                    if (maxRows == 0)
                    {
                        items = await dbCon.QueryAsync<AssetInfo_koKR>(strQuery, categoryID);
                    }
                    else
                    {
                        string strLimitQuery = "SELECT * FROM [AssetInfo_koKR] WHERE [CategoryID]=? AND IsActive=1 LIMIT " + maxRows.ToString();
                        items = await dbCon.QueryAsync<AssetInfo_koKR>(strLimitQuery, categoryID);
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_koKR, AssetInfo>(FromAssetInfo_koKR));
                }
            }

            return assetInfoItems;
        }

        /// <summary>
        /// Used for all China-region asset queries. It always joins the language table with
        /// AssetInfo_zhCN. When the language is zh_CN, tblName is AssetInfo_zhCN itself, so the
        /// table is joined with itself on VideoID.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_ChinaRegion(string categoryID, int maxRows = 0)
        {
            List<AssetInfo> items = null;

            try
            {
                // This picks the table that supplies the text fields for the user's language. A
                // language code that is not listed falls back to "AssetInfo".
                string tblName = GetTableNameByLanguage();

                // The placeholder array must match the "?" added below: one argument when a
                // category is given, none otherwise, so both use the same NotEmptyNotNA test.
                object[] args = Util.NotEmptyNotNA(categoryID) ? new object[] { categoryID } : new object[0];

                // A.TrainerID is not in this list, so TrainerID keeps its default value on these
                // results. The trainer variant of this join does select it. A.VideoID and
                // CN.VideoID are both selected, and the ON clause makes them equal.
                string tblFields = " A.RowID, A.IsActive, A.ProductID, A.CategoryID, A.CategoryName, A.CategoryNameID, A.FilterTagID, A.Title, A.BgImageText, A.ExLevel, A.Duration, A.Settings, A.Equipment, A.CalorieMin, A.CalorieMax, A.VideoTrainer, A.PlaylistTrainers, A.Description, A.HasMaterial, A.TrainerImageUrl, A.ImageName, A.ImageUrl, A.XImageUrl, A.VideoID, A.VideoName, A.YouTubeUrl, A.Sequence, A.PlaylistSequence ";

                // CN.VideoID, CN.VideoUrl and CN.DownloadUrl come from AssetInfo_zhCN, so
                // China-region users get the zh_CN table's video source, while the titles and text
                // come from the language table A.
                string strQuery = "SELECT " + tblFields + ", CN.VideoID, CN.VideoUrl, CN.DownloadUrl";

                // The join keeps only videos that exist in both AssetInfo_zhCN and the language
                // table. A video missing from either table is left out.
                strQuery += " FROM AssetInfo_zhCN AS CN";
                // tblName is joined into the SQL text, not bound as a parameter. Its value only
                // ever comes from the fixed names in GetTableNameByLanguage.
                strQuery += " INNER JOIN " + tblName + " AS A";
                strQuery += " ON A.VideoID = CN.VideoID";

                if (Util.NotEmptyNotNA(categoryID))
                {
                    // The category and active filters sit in the join's ON clause rather than a
                    // WHERE, and with an inner join that is the same as filtering on them.
                    strQuery += " AND A.CategoryID = ?";
                }

                // Only A.IsActive is tested. A row that is inactive in AssetInfo_zhCN still joins,
                // as long as the language row is active.
                strQuery += " AND A.IsActive = 1";
                strQuery += " ORDER BY A.CategoryID, A.Sequence";

                if (dbCon != null)
                {
                    if (maxRows != 0)
                    {
                        // The query is built again from the start so that LIMIT follows ORDER BY.
                        // The clauses must stay the same as above, except for the LIMIT.
                        strQuery = "SELECT " + tblFields + ", CN.VideoID, CN.VideoUrl, CN.DownloadUrl";

                        strQuery += " FROM AssetInfo_zhCN AS CN";
                        strQuery += " INNER JOIN " + tblName + " AS A";
                        strQuery += " ON A.VideoID = CN.VideoID";

                        if (Util.NotEmptyNotNA(categoryID))
                        {
                            strQuery += " AND A.CategoryID = ?";
                        }

                        strQuery += " AND A.IsActive = 1";
                        strQuery += " ORDER BY A.CategoryID, A.Sequence";
                        // maxRows is an int, so putting it straight into the SQL text cannot
                        // inject anything. A value of 0 means no limit. For example, maxRows 5
                        // adds " LIMIT 5".
                        strQuery += " LIMIT " + maxRows.ToString();
                    }

                    // With categoryID "C1" and maxRows 0, the query ends "ON A.VideoID =
                    // CN.VideoID AND A.CategoryID = ? AND A.IsActive = 1 ORDER BY A.CategoryID,
                    // A.Sequence" and args is ["C1"]. With "NA", the category clause and the
                    // argument are both left out.
                    items = await dbCon.QueryAsync<AssetInfo>(strQuery, args);
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return items;
        }

        /// <summary>
        /// Joins the English table EN with AssetInfo_zhCN as A on VideoID. The result holds only
        /// videos present in both tables, filtered on A's category and active flag.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_NonChinaRegionLanguage_zhCN(string categoryID, int maxRows = 0)
        {
            List<AssetInfo> items = null;

            try
            {
                string tblName = "AssetInfo_zhCN";

                object[] args = Util.NotEmptyNotNA(categoryID) ? new object[] { categoryID } : new object[0];

                // Unlike the China-region join, the text fields and DownloadUrl come from
                // AssetInfo_zhCN and only VideoUrl comes from the English table.
                string tblFields = " A.RowID, A.IsActive, A.ProductID, A.CategoryID, A.CategoryName, A.CategoryNameID, A.FilterTagID, A.Title, A.BgImageText, A.ExLevel, A.Duration, A.Settings, A.Equipment, A.CalorieMin, A.CalorieMax, A.VideoTrainer, A.PlaylistTrainers, A.Description, A.HasMaterial, A.TrainerImageUrl, A.ImageName, A.ImageUrl, A.XImageUrl, A.VideoID, A.VideoName, A.YouTubeUrl, A.DownloadUrl, A.Sequence, A.PlaylistSequence ";

                // A.VideoID and EN.VideoID are both selected, and the ON clause makes them equal.
                string strQuery = "SELECT " + tblFields + ", EN.VideoID, EN.VideoUrl";

                strQuery += " FROM AssetInfo AS EN";
                strQuery += " INNER JOIN " + tblName + " AS A";
                strQuery += " ON A.VideoID = EN.VideoID";

                if (Util.NotEmptyNotNA(categoryID))
                {
                    strQuery += " AND A.CategoryID = ?";
                }

                strQuery += " AND A.IsActive = 1";
                strQuery += " ORDER BY A.CategoryID, A.Sequence";

                if (dbCon != null)
                {
                    if (maxRows != 0)
                    {
                        strQuery = "SELECT " + tblFields + ", EN.VideoID, EN.VideoUrl";

                        strQuery += " FROM AssetInfo AS EN";
                        strQuery += " INNER JOIN " + tblName + " AS A";
                        strQuery += " ON A.VideoID = EN.VideoID";

                        if (Util.NotEmptyNotNA(categoryID))
                        {
                            strQuery += " AND A.CategoryID = ?";
                        }

                        strQuery += " AND A.IsActive = 1";
                        strQuery += " ORDER BY A.CategoryID, A.Sequence";
                        // The LIMIT is applied after ORDER BY here, so the capped rows are the
                        // first ones in category and sequence order.
                        strQuery += " LIMIT " + maxRows.ToString();
                    }

                    // args holds one entry when a category is given and none otherwise, matching
                    // the number of "?" in the query.
                    items = await dbCon.QueryAsync<AssetInfo>(strQuery, args);
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return items;
        }

        private async Task<List<AssetInfo>> GetAssetsByCategoryAsync_ChinaRegion_UseMapping(string categoryID, int maxRows = 0)
        {
            List<AssetInfo> items = null;

            //
            // this is used when we have an ai_vimeo that is not available (e.g. language = en_US, but not translated yet)
            // in which case we use the zh_CN version list, and pull the proper values from LanguageCode
            //

            if (AppDevice.IsAppCountry_zhCN)
            {
                // Region check first: outside the China region this returns null without querying.
                items = await GetAssetsByCategoryAsync_zhCN(categoryID, maxRows);

                // For China-region users whose language is not zh_CN, the language list is
                // returned instead, with VideoUrl copied in from the zh_CN row that has the same
                // VideoID.
                if (items != null && !AppDevice.IsAppLanguage_zhCN)
                {
                    // Both queries receive the same maxRows cap, and a row from the language list
                    // gets a URL only if its VideoID also appears in the zh_CN list.
                    var itemsByLang = await GetAssetsByCategoryAsync_ByLanguage(categoryID, maxRows);

                    foreach (AssetInfo aiByLanguage in itemsByLang)
                    {
                        // If more than one zh_CN row shares the VideoID, the last one found sets
                        // the URL. FindAll never returns null, only an empty list.
                        var theList = items.FindAll(ai => ai.VideoID == aiByLanguage.VideoID);
                        if (theList != null)
                        {
                            foreach (AssetInfo i in theList)
                            {
                                // Only VideoUrl is copied. Every other field, DownloadUrl
                                // included, stays as read from the language table.
                                aiByLanguage.VideoUrl = i.VideoUrl;
                            }
                        }
                    }

                    // The zh_CN rows are discarded at this point. The caller receives the language
                    // rows with the merged URLs.
                    items = itemsByLang;
                }
            }

            return items;
        }

        /// <summary>
        /// Always queries the English AssetInfo table, whatever the language or region. Returns
        /// null rather than an empty list when no tags match.
        /// </summary>
        public async Task<List<IDInfo>> GetAssetFilterTagIDsByTrainerAsync(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<IDInfo> filterTags = null;

            try
            {
                // The trainer ID is always the first placeholder unless trainerID equals the
                // localised "All" title. In that case args is cleared and the trainer filter is
                // left out.
                List<object> args = new List<object> { trainerID };
                string strQuery = "SELECT DISTINCT FilterTagID FROM [AssetInfo] WHERE [TrainerID]=?";

                // moreCond starts with a space but ends with none, because each caller adds it
                // after "AND" or "WHERE".
                string moreCond = " FilterTagID != 'NA' AND IsActive=1";

                if (Util.IsSameStringIgnoreCase(trainerID, Localize.AppResources.TitleAll))
                {
                    strQuery = "SELECT DISTINCT FilterTagID FROM [AssetInfo]";
                    args.Clear();
                    if (Util.NotEmptyNotNA(categoryID))
                    {
                        // For example, with trainerID equal to the "All" title and categoryID
                        // "C2", the query is "SELECT DISTINCT FilterTagID FROM [AssetInfo] WHERE
                        // CategoryID=? AND FilterTagID != 'NA' AND IsActive=1" and args is ["C2"].
                        strQuery = strQuery + " WHERE CategoryID=? AND" + moreCond;
                        args.Add(categoryID);
                    }
                    else
                    {
                        strQuery = strQuery + " WHERE" + moreCond;
                    }
                }
                else
                {
                    if (Util.NotEmptyNotNA(categoryID))
                    {
                        // For example, trainerID "T1" with categoryID "C2" gives "... WHERE
                        // [TrainerID]=? AND CategoryID=? AND FilterTagID != 'NA' AND IsActive=1"
                        // with args ["T1", "C2"], the same order as the placeholders.
                        strQuery = strQuery + " AND CategoryID=? AND" + moreCond;
                        args.Add(categoryID);
                    }
                    else
                    {
                        // With no usable category, only the trainer placeholder remains, and args
                        // holds just trainerID.
                        strQuery = strQuery + " AND" + moreCond;
                    }
                }

                if (dbCon != null)
                {
                    // Only FilterTagID is selected, so the other AssetInfo fields on these rows
                    // are left at their defaults. DISTINCT gives one IDInfo for each tag.
                    var theList = await dbCon.QueryAsync<AssetInfo>(strQuery, args.ToArray());
                    if (theList != null && theList.Count > 0)
                    {
                        filterTags = new List<IDInfo>();

                        foreach (AssetInfo i in theList)
                        {
                            // The IDs keep the order the database returns them in, because the
                            // query has no ORDER BY.
                            filterTags.Add(new IDInfo { ID = i.FilterTagID });
                        }

                        theList.Clear();
                        theList = null;
                    }
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return filterTags;
        }

        /// <summary>
        /// Chooses the China-region join or the language table per call, like
        /// GetAssetsByCategoryAsync. "NA", the default categoryID, means no category filter.
        /// </summary>
        public async Task<List<AssetInfo>> GetAssetsByTrainerAsync(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo> items = null;

            if (AppDevice.IsAppCountry_zhCN)
            {
                items = await GetAssetsByTrainerAsync_ChinaRegion(trainerID, categoryID);
            }
            else
            {
                items = await GetAssetsByTrainerAsync_ByLanguage(trainerID, categoryID);
            }

            return items;
        }

        private async Task<List<AssetInfo>> GetAssetsByTrainerAsync_ByLanguage(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo> items = null;

            string lc = LocalPref.LanguageCode;
            // Only en_US, zh_CN and es_ES have trainer queries. Every other language falls back to
            // the English table.
            switch (lc)
            {
                case LocalPref.LANGUAGE_CODE_en_US:
                default:
                {
                    // For example, with lc fr_FR or ko_KR, the trainer query runs on the English
                    // table.
                    items = await GetAssetsByTrainerAsync_enUS(trainerID, categoryID);
                }
                break;

                case LocalPref.LANGUAGE_CODE_zh_CN:
                {
                    items = await GetAssetsByTrainerAsync_zhCN(trainerID, categoryID);
                }
                break;

                case LocalPref.LANGUAGE_CODE_es_ES:
                {
                    items = await GetAssetsByTrainerAsync_esES(trainerID, categoryID);
                }
                break;
            }

            return items;
        }

        /// <summary>
        /// Unlike the China-region trainer query, trainerID is always bound here, so "NA" or an
        /// empty trainerID is compared literally and usually matches nothing.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByTrainerAsync_enUS(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo> items = null;

            try
            {
                List<object> args = new List<object> { trainerID };
                string strQuery = "SELECT * FROM [AssetInfo] WHERE [TrainerID]=?";

                if (Util.NotEmptyNotNA(categoryID))
                {
                    strQuery = strQuery + " AND CategoryID=?";
                    args.Add(categoryID);
                }

                // For example, trainerID "T1" with the default "NA" category gives "SELECT * FROM
                // [AssetInfo] WHERE [TrainerID]=? AND IsActive=1 ORDER BY CategoryID, Sequence"
                // with args ["T1"].
                strQuery += " AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon != null)
                {
                    items = await dbCon.QueryAsync<AssetInfo>(strQuery, args.ToArray());
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return items;
        }

        /// <summary>
        /// Queries AssetInfo_zhCN through dbCon, which works because it is the same connection as
        /// dbCon_zhCN.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByTrainerAsync_zhCN(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo_zhCN> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                List<object> args = new List<object> { trainerID };
                string strQuery = "SELECT * FROM [AssetInfo_zhCN] WHERE [TrainerID]=?";

                if (Util.NotEmptyNotNA(categoryID))
                {
                    strQuery = strQuery + " AND CategoryID=?";
                    args.Add(categoryID);
                }

                strQuery += " AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon != null)
                {
                    items = await dbCon.QueryAsync<AssetInfo_zhCN>(strQuery, args.ToArray());
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    // A failed query leaves items null, so conversion is skipped and the method
                    // returns null.
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_zhCN, AssetInfo>(FromAssetInfo_zhCN));
                }
            }

            return assetInfoItems;
        }

        /// <summary>
        /// Spanish trainer query on AssetInfo_esES through dbCon, with the same argument order and
        /// conversion as the zh_CN version.
        /// </summary>
        private async Task<List<AssetInfo>> GetAssetsByTrainerAsync_esES(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo_esES> items = null;
            List<AssetInfo> assetInfoItems = null;

            try
            {
                List<object> args = new List<object> { trainerID };
                string strQuery = "SELECT * FROM [AssetInfo_esES] WHERE [TrainerID]=?";

                if (Util.NotEmptyNotNA(categoryID))
                {
                    strQuery = strQuery + " AND CategoryID=?";
                    args.Add(categoryID);
                }

                strQuery += " AND IsActive=1 ORDER BY CategoryID, Sequence";

                if (dbCon != null)
                {
                    items = await dbCon.QueryAsync<AssetInfo_esES>(strQuery, args.ToArray());
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            finally
            {
                if (items != null)
                {
                    assetInfoItems = items.ConvertAll(new Converter<AssetInfo_esES, AssetInfo>(FromAssetInfo_esES));
                }
            }

            return assetInfoItems;
        }

        private async Task<List<AssetInfo>> GetAssetsByTrainerAsync_ChinaRegion(string trainerID, string categoryID = LocalPref.CATEGORY_NA)
        {
            List<AssetInfo> items = null;

            try
            {
                string tblName = GetTableNameByLanguage();

                // Here trainerID is optional as well. Arguments are added in the same order as
                // their placeholders, with the trainer first and then the category.
                List<object> args = new List<object>();

                // This list includes A.TrainerID, unlike the category join, so trainer rows carry
                // their TrainerID.
                string tblFields = " A.RowID, A.IsActive,  A.ProductID, A.CategoryID, A.CategoryName, A.CategoryNameID, A.FilterTagID, A.Title, A.BgImageText, A.ExLevel, A.Duration, A.Settings, A.Equipment, A.CalorieMin, A.CalorieMax, A.TrainerID, A.VideoTrainer, A.PlaylistTrainers, A.Description, A.HasMaterial, A.TrainerImageUrl, A.ImageName, A.ImageUrl, A.XImageUrl, A.VideoID, A.VideoName, A.YouTubeUrl, A.Sequence, A.PlaylistSequence ";

                string strQuery = "SELECT " + tblFields + ", CN.VideoID, CN.VideoUrl, CN.DownloadUrl";

                strQuery += " FROM AssetInfo_zhCN AS CN";
                strQuery += " INNER JOIN " + tblName + " AS A";
                strQuery += " ON A.VideoID = CN.VideoID";

                // For example, trainerID "NA" with categoryID "C1" adds only the category clause,
                // and args ends up as ["C1"].
                if (Util.NotEmptyNotNA(trainerID))
                {
                    strQuery = strQuery + " AND A.TrainerID = ?";
                    args.Add(trainerID);
                }

                if (Util.NotEmptyNotNA(categoryID))
                {
                    strQuery = strQuery + " AND A.CategoryID = ?";
                    args.Add(categoryID);
                }

                strQuery += " AND A.IsActive = 1 ORDER BY A.CategoryID, A.Sequence";

                if (dbCon != null)
                {
                    // With no trainer and no category, args is empty and the query returns every
                    // active video present in both joined tables.
                    items = await dbCon.QueryAsync<AssetInfo>(strQuery, args.ToArray());
                }
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }

            return items;
        }

    } // class AppDB
} // namespace CylaRen.DB
