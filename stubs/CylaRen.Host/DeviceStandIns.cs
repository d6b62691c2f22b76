// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: what the screen shows of the device stand-ins (busy indicator, toast, network,
// share sheet, players, PDF viewer, chart, combo box, chips) and the commands that play the
// device's part for them (a push notification opened, network off/on, a video's position).
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CylaRen.Host.Platform;
using FormsVideoLibrary;
using MediaManager;
using OneSignalSDK.Xamarin;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CylaRen.Host
{
    public static class DeviceStandIns
    {
        private static bool registered;

        /// <summary>Adds the stand-ins' readers, status lines and commands to the platform (once).</summary>
        public static void Register()
        {
            if (registered)
            {
                return;
            }

            registered = true;
            HeadlessPlatform.Describers.Add(Describe);
            HeadlessPlatform.StatusLines.Add(Status);
            HeadlessPlatform.Commands["notify"] = new HostCommand("notify KEY=VALUE ...", Notify);
            HeadlessPlatform.Commands["network"] = new HostCommand("network off|on", Network);
            HeadlessPlatform.Commands["video"] = new HostCommand("video +SECONDS", Video);
        }

        private static ScreenNode Describe(Element element)
        {
            switch (element)
            {
                case VideoPlayer player:
                    return new ScreenNode(player, "video: " + player.Status + " " + Time(player.Position) + "/" + Time(player.Duration) + " " + VideoName(player.Source));

                case MediaManager.Forms.VideoView view:
                    {
                        var item = CrossMediaManager.Current.CurrentItem;
                        return new ScreenNode(view, "video: " + view.State + " " + Time(view.Position) + "/" + Time(view.Duration) + " " + (item == null ? string.Empty : item.MediaUri));
                    }

                case SfPdfViewer pdf:
                    return new ScreenNode(pdf, pdf.DocumentBytes == null ? "pdf: (no document)" : "pdf: " + pdf.DocumentSize + " bytes, " + pdf.PageCount + " pages");

                case SfChart chart:
                    {
                        var node = new ScreenNode(chart, "chart: " + chart.Title?.Text) { WalkChildren = false };
                        foreach (var series in chart.Series)
                        {
                            var points = series.GetDataPoints().Select(p => p.Key + "=" + p.Value);
                            node.Children.Add(new ScreenNode(chart, series.GetType().Name + ": " + string.Join(" ", points)) { Parent = node });
                        }

                        return node;
                    }

                case SfComboBox combo:
                    {
                        var items = (combo.ComboBoxSource ?? new object[0]).Cast<object>().Select(i => i?.ToString() ?? string.Empty).ToList();
                        return Platform.Screen.Choice(combo, combo.Watermark ?? string.Empty, combo.SelectedItem?.ToString(), items, i => combo.SelectedIndex = i);
                    }

                case SfChip chip:
                    {
                        // A chip its group has chosen shows starred.
                        var group = chip.Parent?.Parent as SfChipGroup;
                        if (group == null || group.SelectedItem != chip)
                        {
                            return null;
                        }

                        return new ScreenNode(chip, "[*" + chip.Text + "*]") { Text = chip.Text, WalkChildren = false, Tap = chip.SendClicked };
                    }
            }

            return null;
        }

        private static IEnumerable<string> Status()
        {
            var parts = new List<string>();
            var dialogs = UserDialogs.Instance;
            if (dialogs.IsLoading)
            {
                parts.Add("busy: " + (string.IsNullOrEmpty(dialogs.LoadingTitle) ? "..." : dialogs.LoadingTitle));
            }

            if (dialogs.VisibleToast != null)
            {
                parts.Add("toast: " + dialogs.VisibleToast);
            }

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                parts.Add("network: " + Connectivity.NetworkAccess);
            }

            var share = Share.LastRequest;
            if (share != null)
            {
                parts.Add("shared: " + string.Join(" ", new[] { share.Title, share.Text, share.Uri }.Where(s => !string.IsNullOrEmpty(s))));
            }

            var opened = HeadlessPlatform.Current?.Services.OpenedUris.LastOrDefault();
            if (opened != null)
            {
                parts.Add("opened: " + opened);
            }

            if (CrossDeviceOrientation.Current.CurrentOrientation != DeviceOrientations.Portrait)
            {
                parts.Add("orientation: " + CrossDeviceOrientation.Current.CurrentOrientation);
            }

            return parts.Select(p => "[device] " + p);
        }

        // notify KEY=VALUE ...: the user opens a push notification carrying that data.
        private static string Notify(HeadlessApp app, string args)
        {
            var data = new Dictionary<string, object>();
            foreach (var pair in args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                {
                    return "? usage: notify KEY=VALUE ...";
                }

                data[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }

            OneSignal.Default.RaiseNotificationOpened(data);
            return "(notification opened: " + args.Trim() + ")";
        }

        private static string Network(HeadlessApp app, string args)
        {
            switch (args.Trim().ToLowerInvariant())
            {
                case "off":
                    // Xamarin.Essentials' NetworkAccess cannot be set and follows the device. The
                    // host's Connectivity keeps this value until the next network command.
                    Connectivity.NetworkAccess = NetworkAccess.None;
                    return "(network off)";
                case "on":
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                    return "(network on)";
                default:
                    return "? usage: network off|on";
            }
        }

        // video +SECONDS (or -SECONDS, or SECONDS from the start): moves the video on screen, or
        // the media player's, to that position.
        private static string Video(HeadlessApp app, string args)
        {
            string text = args.Trim();
            double seconds;
            if (!double.TryParse(text.TrimStart('+'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
            {
                return "? usage: video +SECONDS";
            }

            bool relative = text.StartsWith("+", StringComparison.Ordinal) || text.StartsWith("-", StringComparison.Ordinal);
            var player = app.Read().Nodes.Select(n => n.Element).OfType<VideoPlayer>().FirstOrDefault();
            if (player != null)
            {
                player.Seek((relative ? player.Position : TimeSpan.Zero) + TimeSpan.FromSeconds(seconds));
                return "(video at " + Time(player.Position) + ")";
            }

            var media = CrossMediaManager.Current;
            if (media.CurrentItem != null)
            {
                media.Seek((relative ? media.Position : TimeSpan.Zero) + TimeSpan.FromSeconds(seconds));
                return "(video at " + Time(media.Position) + ")";
            }

            return "? no video on the screen";
        }

        private static string Time(TimeSpan time)
        {
            return ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00");
        }

        private static string VideoName(VideoSource source)
        {
            var uri = source as UriVideoSource;
            if (uri == null)
            {
                return source == null ? "(no source)" : string.Empty;
            }

            return string.IsNullOrEmpty(uri.VideoName) ? uri.Uri : uri.VideoName;
        }
    }
}
