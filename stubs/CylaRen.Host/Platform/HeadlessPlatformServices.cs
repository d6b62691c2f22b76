// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: the services Forms.Init would install on Android (Device.PlatformServices,
// Device.Info, the ticker, system resources, the properties store), with nothing drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CylaRen.Host.Platform
{
    public sealed class HeadlessPlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private int unfiredTimers;

        public HeadlessPlatformServices(MainLoop loop, string runtimePlatform)
        {
            this.loop = loop;
            RuntimePlatform = runtimePlatform;
        }

        /// <summary>Device.StartTimer timers that have not yet fired once.</summary>
        public int UnfiredTimers
        {
            get { return Volatile.Read(ref unfiredTimers); }
        }

        /// <summary>The addresses Device.OpenUri was asked to open, oldest first.</summary>
        public List<Uri> OpenedUris { get; } = new List<Uri>();

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired
        {
            get { return !loop.IsOnLoopThread; }
        }

        /// <summary>
        /// Always Light in this stub, whereas on Android Xamarin.Forms reports whether the system
        /// is in light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme
        {
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Post(_ => action(), null);
        }

        /// <summary>The ticker made for this loop (animations), once CreateTicker has run.</summary>
        public HeadlessTicker Ticker { get; private set; }

        public Ticker CreateTicker()
        {
            Ticker = new HeadlessTicker(loop);
            return Ticker;
        }

        /// <summary>Stops every timer and the ticker: the app on this loop is gone.</summary>
        public void Stop()
        {
            lock (timers)
            {
                foreach (var timer in timers)
                {
                    timer.Dispose();
                }

                timers.Clear();
            }

            if (Ticker != null)
            {
                Ticker.Stop();
            }
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        // Android's sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Large:
                    return 18;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// Throws in this stub, whereas Android's platform services download the image stream from
        /// the address.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("No renderer loads images here: " + uri);
        }

        /// <summary>
        /// Throws in this stub, whereas Android's platform services return the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage here.");
        }

        /// <summary>
        /// Only records the address in this stub, whereas Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            OpenedUris.Add(uri);
        }

        // The callback runs on the loop every interval until it returns false. Live timers are
        // kept in a set: a System.Threading.Timer nothing refers to may be collected and stop.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Interlocked.Increment(ref unfiredTimers);
            bool fired = false;
            Timer timer = null;
            TimeSpan period = interval > TimeSpan.Zero ? interval : TimeSpan.FromMilliseconds(1);
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (timer == null)
                {
                    return;
                }

                if (!fired)
                {
                    fired = true;
                    Interlocked.Decrement(ref unfiredTimers);
                }

                if (!callback())
                {
                    lock (timers)
                    {
                        timers.Remove(timer);
                    }

                    timer.Dispose();
                    timer = null;
                }
            }, null), null, period, period);
            lock (timers)
            {
                timers.Add(timer);
            }
        }

        public void QuitApplication()
        {
        }

        // A text-length guess: 7 units a character, 20 a line; 40x40 for anything without text.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            if (view is Label label)
            {
                text = label.Text ?? (label.FormattedText != null ? label.FormattedText.ToString() : null);
            }
            else if (view is Button button)
            {
                text = button.Text;
            }
            else if (view is InputView input)
            {
                text = string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text;
            }

            if (text == null)
            {
                return new SizeRequest(new Size(40, 40));
            }

            double width = Math.Max(text.Length * 7.0, 10);
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                width = widthConstraint;
            }

            double lines = Math.Max(1, Math.Ceiling(text.Length * 7.0 / width));
            return new SizeRequest(new Size(width, lines * 20), new Size(Math.Min(width, 10), 20));
        }
    }

    /// <summary>Drives animations: a tick every 16 ms on the loop while any animation runs.</summary>
    public sealed class HeadlessTicker : Ticker
    {
        private readonly MainLoop loop;
        private Timer timer;

        public HeadlessTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsRunning
        {
            get { return timer != null; }
        }

        /// <summary>
        /// Ticks from a fixed 16 ms thread timer posted to the loop in this stub, whereas Android's
        /// ticker is driven by display frames.
        /// </summary>
        protected override void EnableTimer()
        {
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (timer != null)
                {
                    SendSignals();
                }
            }, null), null, 16, 16);
        }

        public void Stop()
        {
            DisableTimer();
        }

        protected override void DisableTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>A phone: 1080x1920 pixels, 360x640 units, scale 3, portrait.</summary>
    public sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Fixed values in this stub, whereas Android reads the screen size and scaling from the
        /// display.
        /// </summary>
        public override Size PixelScreenSize
        {
            get { return new Size(1080, 1920); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 3; }
        }
    }

    /// <summary>The Device.Styles keys, as Android's resource provider fills them.</summary>
    public sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = TextStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = TextStyle(16);
            resources[Device.Styles.BodyStyleKey] = TextStyle(14);
            resources[Device.Styles.CaptionStyleKey] = TextStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = TextStyle(14);
            resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(12);
            return resources;
        }

        private static Style TextStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>Application.Properties' store, kept in memory for the process.</summary>
    public sealed class HeadlessDeserializer : IDeserializer
    {
        /// <summary>
        /// Kept in memory only, so saved properties are lost when the process ends, whereas
        /// Xamarin.Forms on Android writes them to a file in isolated storage.
        /// </summary>
        private static IDictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
