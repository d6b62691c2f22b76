using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CylaRen.Host;
using CylaRen.Host.Platform;
using Xamarin.Forms;

namespace CylaRen.Tests
{
    /// <summary>
    /// Runs before any test: the app's LocalApplicationData (its database file and stored
    /// preferences) goes to a fresh temporary folder, with the empty database file the Android
    /// head would place there.
    /// </summary>
    static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "cylaren-tests-" + Guid.NewGuid().ToString("N")));
            AndroidHead.PrepareDatabase();
        }

        /// <summary>
        /// Runs work with this thread as the app's UI thread, on the host's platform set-up, and
        /// pumps it until the work is done.
        /// </summary>
        public static void OnMainLoop(Func<Task> work)
        {
            HeadlessPlatform.Init();
            var loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            Device.PlatformServices = new HeadlessPlatformServices(loop, Device.Android);
            Task task = work();
            if (!loop.RunUntil(() => task.IsCompleted, 30000))
            {
                throw new TimeoutException("the work did not finish on the main loop");
            }

            task.GetAwaiter().GetResult();
        }
    }
}
