using System;
using System.Reflection;
using System.Threading.Tasks;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Host;
using CylaRen.Host.Platform;
using CylaRen.Models;
using CylaRen.Services;
using Xamarin.Essentials;
using Xunit;

namespace CylaRen.Tests
{
    [CollectionDefinition(AppTestBase.Collection)]
    public class AppCollection : ICollectionFixture<TestServer>
    {
    }

    /// <summary>
    /// Drives the real App as the host joins it (stubs/CylaRen.Host), against one backend
    /// stand-in shared by the tests of this collection; each test makes its own account.
    /// </summary>
    [Collection(Collection)]
    public abstract class AppTestBase : IDisposable
    {
        public const string Collection = "app";

        protected AppTestBase(TestServer server)
        {
            Server = server;
        }

        protected TestServer Server { get; }

        protected HeadlessApp App { get; private set; }

        /// <summary>
        /// Starts the app as a restart does: the process's memory (HoldMe) is gone, the stored
        /// preferences and the database file stay.
        /// </summary>
        protected HeadlessApp Start()
        {
            App?.Dispose();
            typeof(HoldMe).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App = AndroidHead.Start(Server.Server.BaseUrl);
            return App;
        }

        /// <summary>Starts the app with no session stored.</summary>
        protected HeadlessApp StartSignedOut()
        {
            Preferences.Clear();
            return Start();
        }

        /// <summary>
        /// Makes an account on the backend, stores its session as sign-up does, and starts the
        /// app on the server's catalogue, as after a sync at an earlier start. Returns the e-mail.
        /// </summary>
        protected string StartSignedIn(string password = "Secret123")
        {
            Preferences.Clear();
            string email = NewEmail();
            var user = new UserInfo { UserID = email, Email = email, NameFull = "Ada Lovelace", UserType = "Home User", Password = FileCryptor.GetInstance.EncryptDES(password) };
            var resp = Task.Run(() => RestApi.Instance.RegisterUserAsync(user, true)).GetAwaiter().GetResult();
            LocalPref.SetUserID(email);
            LocalPref.UserEmail = email;
            LocalPref.FullName = resp.NameFull;
            LocalPref.SetUserType(resp.UserType);
            LocalPref.SetAccessToken(resp.AccessToken);
            LocalPref.SetIsLoggedIn(true);
            SyncCatalogue();
            Start().Wait();
            return email;
        }

        /// <summary>
        /// Runs the app's start sync (RestApi, UpdateDB) before the start, so that no sync
        /// rebuilds the pages while a test touches them.
        /// </summary>
        private void SyncCatalogue()
        {
            AndroidHead.UseBackend(Server.Server.BaseUrl);
            TestEnvironment.OnMainLoop(async () =>
            {
                if (await RestApi.Instance.ShouldUpdateDBAsync())
                {
                    Assert.True(await UpdateDB.Instance.DoSyncDatabase(false), AppDB.Instance.StatusMessage);
                }
            });
        }

        /// <summary>
        /// Runs the app's catalogue sync in the running app once its pages are up, as the start
        /// does when the server has a new catalogue version; fails when the sync fails.
        /// </summary>
        protected void SyncInTheApp()
        {
            Assert.True(App.Wait(), "the app did not settle");
            Task<bool> sync = UpdateDB.Instance.DoSyncDatabase(true);
            Assert.True(App.RunUntil(() => sync.IsCompleted, 20000) && sync.Result, "the sync failed: " + AppDB.Instance.StatusMessage);
        }

        protected static string NewEmail()
        {
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        /// <summary>Runs a typed touch; fails when it found nothing to touch or the app threw.</summary>
        protected string Do(string line)
        {
            string screen = App.Do(line);
            Assert.False(screen.StartsWith("? "), line + "\n" + screen);
            Assert.Empty(App.Errors);
            return screen;
        }

        public void Dispose()
        {
            App?.Dispose();
        }
    }
}
