// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: sets up Xamarin.Forms as Forms.Init does on an Android phone, with no renderer,
// and starts an app on a loop of its own. The console host and the tests share it.
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CylaRen.Host.Platform
{
    public static class HeadlessPlatform
    {
        private static bool initialized;

        /// <summary>Extra readers of elements the platform doesn't know (device stand-ins); first non-null wins.</summary>
        public static List<Func<Element, ScreenNode>> Describers { get; } = new List<Func<Element, ScreenNode>>();

        /// <summary>Lines about the device's state printed under the screen.</summary>
        public static List<Func<IEnumerable<string>>> StatusLines { get; } = new List<Func<IEnumerable<string>>>();

        /// <summary>Extra typed commands, by name: what they do given the rest of the line.</summary>
        public static SortedDictionary<string, HostCommand> Commands { get; } = new SortedDictionary<string, HostCommand>();

        /// <summary>The app started last, or null.</summary>
        public static HeadlessApp Current { get; private set; }

        /// <summary>Device.RuntimePlatform for the apps started ("Android").</summary>
        public static string RuntimePlatform { get; private set; } = Device.Android;

        /// <summary>
        /// What Forms.Init does once per process: the phone's Device.Info and idiom, the XAML
        /// assembly in the dependency scan, and the two services Application needs.
        /// </summary>
        public static void Init(string runtimePlatform = Device.Android, TargetIdiom idiom = TargetIdiom.Phone)
        {
            RuntimePlatform = runtimePlatform;
            if (initialized)
            {
                return;
            }

            initialized = true;
            Registrar.ExtraAssemblies = new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly };
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(idiom);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
            HttpWatch.Start();
            TaskWatch.Start();
        }

        /// <summary>
        /// Makes the calling thread the UI thread (a new MainLoop), installs the platform
        /// services on it, creates the app with createApp, shows its MainPage, calls SendStart
        /// and lets the start settle. Any app started before is stopped first.
        /// </summary>
        public static HeadlessApp Start(Func<Application> createApp)
        {
            Init(RuntimePlatform);
            if (Current != null)
            {
                Current.Dispose();
            }

            var loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            var services = new HeadlessPlatformServices(loop, RuntimePlatform);
            Device.PlatformServices = services;
            var ticker = (HeadlessTicker)services.CreateTicker();
            Ticker.SetDefault(ticker);
            loop.IsBusy = () => services.UnfiredTimers > 0 || HttpWatch.InFlight > 0 || TaskWatch.InFlight > 0 || ticker.IsRunning;
            Current = new HeadlessApp(loop, services);
            Current.Launch(createApp);
            return Current;
        }

        internal static void Stopped(HeadlessApp app)
        {
            if (Current == app)
            {
                Current = null;
            }
        }
    }

    /// <summary>A typed command the host adds: "name ARGS".</summary>
    public sealed class HostCommand
    {
        public HostCommand(string usage, Func<HeadlessApp, string, string> run)
        {
            Usage = usage;
            Run = run;
        }

        /// <summary>How it is typed, e.g. "network off|on".</summary>
        public string Usage { get; }

        /// <summary>Runs it with the rest of the line; returns a message to print, or null.</summary>
        public Func<HeadlessApp, string, string> Run { get; }
    }
}
