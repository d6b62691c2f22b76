// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: the head's own part. It ships the app's database file, points the app at its
// backend, and hands a new App to the platform, as MainActivity does with LoadApplication.
using System;
using System.IO;
using CylaRen.Host.Platform;

namespace CylaRen.Host
{
    public static class AndroidHead
    {
        /// <summary>The database file the app opens on Android (AppDB), in LocalApplicationData.</summary>
        public const string DatabaseFileName = "QuareMexLocalDB.db3";

        /// <summary>The environment variable naming the backend's address.</summary>
        public const string ApiUrlVariable = "CYLAREN_API_URL";

        /// <summary>
        /// Starts the app as the phone does: the database file in place, the backend at apiUrl
        /// (else CYLAREN_API_URL, else the app's default), the device stand-ins on screen.
        /// </summary>
        public static HeadlessApp Start(string apiUrl = null)
        {
            DeviceStandIns.Register();
            HeadlessPlatform.Init();
            PrepareDatabase();
            UseBackend(apiUrl ?? Environment.GetEnvironmentVariable(ApiUrlVariable));
            return HeadlessPlatform.Start(() => new App());
        }

        /// <summary>
        /// Makes sure the database file exists, as the head does with the bundled database: an
        /// empty file (an empty SQLite database; AppDB creates its tables). Returns its path.
        /// </summary>
        public static string PrepareDatabase()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, DatabaseFileName);
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, new byte[0]);
            }

            return path;
        }

        /// <summary>Points the app's REST client at url (nothing when url is empty).</summary>
        public static void UseBackend(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                CylaRen.Services.RestApi.BaseUrl = url;
            }
        }
    }
}
