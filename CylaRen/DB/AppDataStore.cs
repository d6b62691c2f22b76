/*
 * Keeps one shared instance that opens a local SQLite database file, makes sure the AssetInfo
 * table exists and caches every row in memory. The constructor picks a path for the platform and
 * opens a connection only if that file is already there. It then creates the table synchronously
 * and starts a load that is not awaited; that load fills _assetInfoCollection. GetItemAsync and
 * GetAllAssetsAsync read only that cache, while GetAssetsAsync re-reads the table and replaces it.
 * Failures are written to StatusMessage and Debug output rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SQLite;

using File = System.IO.File;
using Environment = System.Environment;
using System.Diagnostics;
using CylaRen.Helpers;
using Type = System.Type;

using System.IO;
using CylaRen.Models;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;

using FileMode = System.IO.FileMode;

namespace CylaRen.DB
{
    public class AppDataStore : IAppDataStore<AssetInfo>
    {
        /// <summary>
        /// Matches UID with ordinal string equality; if several cached rows share a UID, the first
        /// in load order is returned.
        /// </summary>
        public async Task<AssetInfo> GetItemAsync(string id)
        {
            // Reads only the cache. Before a successful load the cache is null, and no item is
            // returned.
            return await Task.FromResult(_assetInfoCollection?.FirstOrDefault(s => s.UID == id));
        }

        /// <summary>
        /// Returns the cache as it stands and never queries the database, so the result is null
        /// until a GetAssetsAsync call has succeeded.
        /// </summary>
        public async Task<IEnumerable<AssetInfo>> GetAllAssetsAsync(bool forceRefresh = false)
        {
            if (_assetInfoCollection != null)
            {
                try
                {
                    await Task.FromResult(_assetInfoCollection);
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                }
            }
            return _assetInfoCollection;
        }

        // READ 
        //Get records from SQLIte DB
        public async Task<IEnumerable<AssetInfo>> GetAssetsAsync()
        {
            // Stays null if the query throws, which includes the case where no connection was
            // opened and dbCon is null.
            List<AssetInfo> items = null;
            try
            {
                items = await dbCon.Table<AssetInfo>().ToListAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }
            // Assigning and returning in one step replaces the cache with each result, so a failed
            // read sets the cache back to null instead of keeping older rows.
            return _assetInfoCollection = items;
        }


        /// <summary>
        /// Wraps a value as a SQL string literal by doubling single quotes: it's becomes 'it''s'. A
        /// null input yields '' because concatenating null adds nothing.
        /// </summary>
        public static string QuoteMe(string stringToQuote)
        {
            return "'" + stringToQuote?.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Same quoting with a trailing %, giving a prefix pattern for LIKE: ab becomes 'ab%'.
        /// </summary>
        public static string QuoteMeLike(string sToQuote)
        {
            return "'" + sToQuote?.Replace("'", "''") + "%'";
        }

        /// <summary>
        /// Built by the static initializer, so the constructor, the database open and the first
        /// load run on first use of the type.
        /// </summary>
        public static AppDataStore Instance { get; } = new AppDataStore();

        // BEGIN: Helper methods
        public string StatusMessage { get; private set; }

        List<AssetInfo> _assetInfoCollection;

        /// <summary>
        /// Assigned only inside the constructor's file-exists branch and readonly, so it stays null
        /// for the object's life if the file was missing then.
        /// </summary>
        readonly SQLiteAsyncConnection dbCon;

        string GetDatabasePath()
        {
            string filename = "PPMobileAppLocalDB.db3";

            // Set the path where the SQLite database file will be for each respective platform.
            string dbPath = "";
            switch (Device.RuntimePlatform)
            {
                // iOS goes one level above LocalApplicationData, then into Library/Databases.
                case Device.iOS:
                    dbPath = Path.Combine(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".."
                            ),
                        "Library",
                        "Databases");
                    dbPath = Path.Combine(dbPath, filename);
                    break;
                // Android DB Path
                case Device.Android:
                    dbPath = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            filename);
                    break;
                // macOS and UWP leave the path empty, which Util.IsValidFile rejects, so no
                // database is opened there.
                case Device.macOS:
                    break;
                case Device.UWP:
                    break;
            }

            return dbPath;
       }

        AppDataStore()
        {

            string dbPath = GetDatabasePath();
            // Util.IsValidFile also requires the file to exist, so nothing is created when it is
            // absent and the cache stays null.
            if (Util.IsValidFile(dbPath))
            {
                try
                {
                    dbCon = new SQLiteAsyncConnection(GetDatabasePath());

                    // Blocks until sqlite-net has created the table if it was absent; errors from
                    // the wait arrive wrapped in AggregateException.
                    dbCon.CreateTableAsync<AssetInfo>().Wait();
                }
                catch (ObjectDisposedException e)
                {
                    Debug.WriteLine("AppDataStore constructor: ERROR => {0}", e.Message);
                    StatusMessage = e.Message;
                }
                catch (AggregateException e)
                {
                    Debug.WriteLine("AppDataStore constructor: ERROR => {0}", e.Message);
                    StatusMessage = e.Message;
                }
                catch (SQLiteException e)
                {
                    Debug.WriteLine("AppDataStore constructor: ERROR => {0}", e.Message);
                    StatusMessage = e.Message;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("AppDataStore constructor: ERROR => {0}", e.Message);
                    StatusMessage = e.Message;
                }
                finally
                {
                    Debug.WriteLine("AppDataStore constructor: FINALLY => {0}", dbPath);
                    // Runs after success or a caught error and is not awaited, so the constructor
                    // can return before the rows are loaded and early cache reads see null.
                    _ = GetAssetsAsync();
                }
            }

        }



    }
}
