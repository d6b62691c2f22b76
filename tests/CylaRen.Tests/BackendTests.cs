/*
 * Drives RestApi and UpdateDB against the shared test server and checks the catalogue that lands
 * in AppDB, the account calls, and the null or false answers when nothing listens. SyncAsApp
 * repeats the start order: app info, the version check, then a sync only when the version differs.
 * WithServerDown points RestApi.BaseUrl at a loopback port with no listener and restores it
 * afterwards, so the offline checks run the normal client code against a refused connection.
 * Accounts get a random address, so tests never share one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CylaRen.Tests
{
    /// <summary>
    /// RestApi and UpdateDB against the backend stand-in: the catalogue sync, accounts, and what a
    /// caller gets when the server does not answer.
    /// </summary>
    public class BackendTests : IClassFixture<TestServer>
    {
        /// <summary>
        /// Shared by every test of this class through IClassFixture, so a catalogue version set by
        /// one test is what the next one sees.
        /// </summary>
        readonly TestServer server;

        public BackendTests(TestServer server)
        {
            this.server = server;
            // Each test starts in English, because the stored language preference outlives any
            // test that changes it.
            LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;
        }

        [Fact]
        public void Sync_fills_AppDB_and_a_second_sync_with_the_same_version_does_nothing()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                // A fresh version string makes ShouldUpdateDBAsync see a difference from whatever
                // an earlier test stored, so the first sync is sure to run.
                server.Catalog.Version = "test-" + Guid.NewGuid().ToString("N");
                var sent = new List<string>();
                var subscriber = new object();
                // One subscriber object keys both subscriptions, so the finally block removes
                // exactly these two; MessagingCenter is static, and without that they would keep
                // firing in later tests.
                MessagingCenter.Subscribe<UpdateDB, bool>(subscriber, "_updateDBAssets_", (s, b) => sent.Add("assets " + b));
                MessagingCenter.Subscribe<UpdateDB, bool>(subscriber, "_updateDBTrainers_", (s, b) => sent.Add("trainers " + b));
                try
                {
                    Assert.True(await SyncAsApp(), "a first sync runs: " + AppDB.Instance.StatusMessage);
                    // Both the order of the messages (assets, then trainers) and their true flag
                    // are checked.
                    Assert.Equal(new[] { "assets True", "trainers True" }, sent);

                    var db = AppDB.Instance;
                    Assert.Equal(server.Catalog.Version, (await db.GetAssetDbVersionAsync()).DBversion);
                    var assets = await db.GetAllAssetsAsync();
                    Assert.Equal(server.Catalog.Assets("en-US").Count, assets.Count);
                    foreach (var category in new[] { "HeroSpace", "Recommended", "HomeUser", "TVPs", "CoachTrainer" })
                    {
                        Assert.Contains(assets, a => a.CategoryID == category && a.ProductID == "Plate");
                    }
                    Assert.Contains(assets, a => a.CategoryID == "REV_HomeUser" && a.ProductID == "REV");
                    Assert.True(assets.Where(a => a.CategoryID == "HomeUser").Select(a => a.VideoID).Distinct().Count() > 10);
                    Assert.Contains(assets, a => a.HasMaterial);
                    Assert.All(assets, a => Assert.True(a.VideoUrl.Contains("examplevideostore") || a.VideoUrl.Contains("youtube")));
                    Assert.Equal(5, (await db.GetAllTrainerInfoAsync()).Count);
                    Assert.NotNull(await db.GetCategoryNameIDInfoAsync("001"));
                    Assert.Equal("100", (await db.GetFilterTagsByCategoryIDAsync("HomeUser"))[0].FilterTagID);

                    // Switching to Chinese changes only what the reads return: the same number of
                    // rows, with the Chinese title for HU01.
                    LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_zh_CN;
                    var zh = await db.GetAllAssetsAsync();
                    Assert.Equal(assets.Count, zh.Count);
                    Assert.Contains(zh, a => a.VideoID == "HU01" && a.Title == "全身唤醒");
                    LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;

                    // With the same version, ShouldUpdateDBAsync answers false and no sync runs,
                    // so no message is added and sent keeps its two entries.
                    Assert.False(await SyncAsApp(), "nothing to do with the same version");
                    Assert.Equal(2, sent.Count);
                }
                finally
                {
                    LocalPref.LanguageCode = LocalPref.LANGUAGE_CODE_en_US;
                    MessagingCenter.Unsubscribe<UpdateDB, bool>(subscriber, "_updateDBAssets_");
                    MessagingCenter.Unsubscribe<UpdateDB, bool>(subscriber, "_updateDBTrainers_");
                }
            });
        }

        [Fact]
        public void App_info_is_held_and_kept_for_offline_use()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                // Cleared so that the call has to fetch the info and hold it; Assert.Same then
                // checks that the held object is the one returned.
                HoldMe.At.PPAppInfo = null;
                var appInfo = await RestApi.Instance.GetAppInfoAsync();
                Assert.Equal(5, appInfo.PageViewedDuration);
                Assert.Same(appInfo, HoldMe.At.PPAppInfo);

                // Cleared again before the server goes down, so the 5 that still comes back cannot
                // come from the held copy; it must come from what the first call kept.
                HoldMe.At.PPAppInfo = null;
                await WithServerDown(async () => Assert.Equal(5, (await RestApi.Instance.GetAppInfoAsync()).PageViewedDuration));
                Assert.NotNull(HoldMe.At.PPAppInfo);
            });
        }

        [Fact]
        public void A_wrong_password_answers_a_failed_sign_in()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                string email = await NewAccountAsync("Secret123");

                // A rejected sign-in gives a response with IsSucceeded false and a message, not
                // null; null is what the next test expects when the server does not answer.
                var failed = await RestApi.Instance.LoginAsync(LoginInfo(email, "Wrong1234"));
                Assert.NotNull(failed);
                Assert.False(failed.ServerResponse.IsSucceeded);
                Assert.False(string.IsNullOrEmpty(failed.ServerResponse.Message));

                // LoginInfo lower-cases the address, so the upper-cased e-mail reaches the server
                // in the same lower-case form it was registered with.
                var ok = await RestApi.Instance.LoginAsync(LoginInfo(email.ToUpper(), "Secret123"));
                Assert.True(ok.ServerResponse.IsSucceeded);
                Assert.False(string.IsNullOrEmpty(ok.AccessToken));
            });
        }

        [Fact]
        public void A_server_that_does_not_answer_gives_null_or_false()
        {
            TestEnvironment.OnMainLoop(async () =>
            {
                // Registered before the port is swapped, so the calls below name an account that
                // exists.
                string email = await NewAccountAsync("Secret123");
                await WithServerDown(async () =>
                {
                    var api = RestApi.Instance;
                    Assert.Null(await api.LoginAsync(LoginInfo(email, "Secret123")));
                    Assert.Null(await api.GetUserByUserIdAsync(email));
                    Assert.Null(await api.RegisterUserAsync(new UserInfo { Email = "x@example.com", Password = "x" }, true));
                    Assert.Null(await api.ResetPW_RequestTempPW(email));
                    Assert.Null(await api.UpdatePasswordAsync(new UserInfo { UserID = email }));
                    Assert.Null(await api.RegisterProductAsync(new UserInfo { UserID = email, ProductName = "Plate" }));
                    Assert.Null(await api.GetGeoLocationAsync("203.0.113.10"));
                    Assert.Null(await api.GetAllUserVideoInfoByUserIDAsync(email));
                    Assert.Null(await api.GetPopularVideoIDsAsync());
                    Assert.Null(await api.GetWeeklySnapshotAsync(email));
                    Assert.False(await api.UpdateLikeOrUnlikeVideoAsync(new UserVideoInfo { UserEmail = email, VideoID = "HU01" }));
                    Assert.False(await api.UpdateAppTrackingAsync(new TrackingInfo()));
                    Assert.False(await api.SendEmailTrainerVirtualCoachingAsync("Anna Reyes"));
                    Assert.False(await api.ShouldUpdateDBAsync());
                    // A sync started directly, without the version check, also reports false.
                    Assert.False(await UpdateDB.Instance.DoSyncDatabase(true));
                });
            });
        }

        /// <summary>
        /// What App does at start: app info, then a sync only when the version differs.
        /// </summary>
        static async Task<bool> SyncAsApp()
        {
            await RestApi.Instance.GetAppInfoAsync();
            bool synced = await RestApi.Instance.ShouldUpdateDBAsync();
            // When the versions match, synced stays false and UpdateDB is not called.
            if (synced)
            {
                synced = await UpdateDB.Instance.DoSyncDatabase(true);
            }
            return synced;
        }

        static async Task<string> NewAccountAsync(string password)
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The password goes through the same FileCryptor DES encryption that LoginInfo applies
            // at sign-in.
            var user = new UserInfo { UserID = email, Email = email, Password = FileCryptor.GetInstance.EncryptDES(password), NameFull = "Ada L", UserType = "Home User" };
            var created = await RestApi.Instance.RegisterUserAsync(user, true);
            Assert.False(string.IsNullOrEmpty(created.AccessToken));
            return email;
        }

        static UserInfo LoginInfo(string email, string password)
        {
            // Lower-cases both UserID and Email; in these accounts the e-mail address is also the
            // user ID.
            return new UserInfo { UserID = email.ToLower(), Email = email.ToLower(), Password = FileCryptor.GetInstance.EncryptDES(password) };
        }

        /// <summary>
        /// Runs body with RestApi pointed at a loopback port where nothing listens.
        /// </summary>
        static async Task WithServerDown(Func<Task> body)
        {
            // Port 0 lets the OS choose a free port. Stopping the listener at once leaves nothing
            // on that port, so connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The old URL is restored in finally, so a failing body does not leave later tests
            // pointed at the dead port.
            string baseUrl = RestApi.BaseUrl;
            RestApi.BaseUrl = "http://127.0.0.1:" + port + "/";
            try
            {
                await body();
            }
            finally
            {
                RestApi.BaseUrl = baseUrl;
            }
        }
    }
}
