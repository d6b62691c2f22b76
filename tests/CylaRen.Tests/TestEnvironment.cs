using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CylaRen.Tests
{
    /// <summary>
    /// Runs before any test: the app's LocalApplicationData (its database file and stored
    /// preferences) goes to a fresh temporary folder, with the empty database file the Android
    /// head would place there.
    /// </summary>
    static class TestEnvironment
    {
        public static string DataFolder { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "cylaren-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuareMexLocalDB.db3"), new byte[0]);
        }
    }
}
