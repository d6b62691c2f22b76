/*
 * Boots the Xamarin.Forms application. The constructor loads the XAML, registers the component
 * license and records the screen size and orientation in HoldMe.At. It then applies the saved
 * language and picks the first page according to whether any sign-in state is stored. Either path
 * starts a background database check that fetches app info, asks RestApi whether a sync is needed,
 * and runs UpdateDB if so. That task is not awaited, so the page appears before it finishes. App
 * Center analytics and crash reporting start later in OnStart, but the crash-report event handlers
 * are hooked once in the static constructor.
 */
using CylaRen.Views;
using CylaRen.Services;
using System;
using System.Globalization;
using Plugin.Multilingual;
using CylaRen.Localize;
using CylaRen.DB;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using System.Diagnostics;
using CylaRen.Views.Account;
using System.Text;
using System.Collections.Generic;
using CylaRen.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net;
using System.IO;
using System.Linq;
using Syncfusion.Licensing;
using Plugin.DeviceOrientation;

namespace CylaRen
{
    public partial class App : Xamarin.Forms.Application
    {

        /// <summary>
        /// App Center app secrets per platform; InitAppCenterAnalytics uses the Android V121 and
        /// iOS V123 keys, and InitAppCenterAnalyticsTest uses the test Android and test V123 iOS
        /// keys.
        /// </summary>
        private const string appCenterIOSKey_Test = "APP_CENTER_IOS_TEST_KEY";
        private const string appCenterIOSKey_Test_V123 = "APP_CENTER_IOS_TEST_V123_KEY";
        private const string appCenterAndroidKey_Test = "APP_CENTER_ANDROID_TEST_KEY";

        private const string appCenterIOSKey_V123 = "APP_CENTER_IOS_V123_KEY";
        private const string appCenterAndroidKey_V121 = "APP_CENTER_ANDROID_V121_KEY";

        /// <summary>
        /// A static constructor runs once, before the first App instance exists, so these handlers
        /// are attached before OnStart calls AppCenter.Start and can log reports sent during that
        /// start.
        /// </summary>
        static App()
        {
            Crashes.SendingErrorReport += SendingErrorReportHandler;
            Crashes.SentErrorReport += SentErrorReportHandler;
            Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;
        }

        public App()
        {
            this.InitializeComponent();
            this.InitApp();
        }

        private void InitApp()
        {
            #region PRODUCTION
            // Registered before any page is constructed further down in this method.
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
            #endregion

            // Width and Height come in physical pixels; dividing by Density gives
            // device-independent units, e.g. 1080 px at density 3 gives 360.
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var density = mainDisplayInfo.Density;
            HoldMe.At.ScreenWidth = mainDisplayInfo.Width / density;
            HoldMe.At.ScreenHeight = mainDisplayInfo.Height / density;
            HoldMe.At.SetDeviceOrientation();
            // The subscription is never removed, so the handler stays active for the life of the
            // application.
            CrossDeviceOrientation.Current.OrientationChanged += OnCurrentOrientationChanged;

            // The same culture is set on both the plugin and AppResources, so XAML lookups through
            // TranslateExtension and code that reads AppResources use one language.
            var lang = LocalPref.LanguageCode;
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(lang);
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            LocalPref.LanguageCode = lang;
            CustomNavigationPage customNavigationPage;

            // Sign-up is shown only when every sign-in marker is absent: not flagged as logged in,
            // and the user ID, e-mail and access token all empty or NA by Util.EmptyOrNA. Any one
            // marker present leads to MainPage instead.
            if (!LocalPref.GetIsLoggedIn() && Util.EmptyOrNA(LocalPref.GetUserID()) && Util.EmptyOrNA(LocalPref.UserEmail) && Util.EmptyOrNA(LocalPref.GetAccessToken()))
            {
                customNavigationPage = new CustomNavigationPage(new SignUpPage());
                // The discard starts the task without awaiting it, so any exception it raises is
                // not observed here.
                _ = ShouldUpdateDBAsync(false);
            }
            else
            {
                // The user fetch runs in the background and is not awaited, so MainPage can be
                // constructed before the user data arrives.
                _ = InitUserAsync();
                customNavigationPage = new CustomNavigationPage(new MainPage());
                _ = ShouldUpdateDBAsync(true);
            }


            MainPage = customNavigationPage;
        }

        protected override void OnStart()
        {
            // OnStart runs after the constructor, so App Center starts only after the first page
            // is set and the background tasks are running.
            InitServices();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        private void OnCurrentOrientationChanged(object sender, Plugin.DeviceOrientation.Abstractions.OrientationChangedEventArgs e)
        {
            // The check is on Application.Current.MainPage itself, so a PlayFormVideoLibPage
            // pushed inside the navigation page set in InitApp does not match; when it matches,
            // turning to portrait locks the device back to landscape.
            if (Application.Current.MainPage is PlayFormVideoLibPage && e.Orientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait)
            {
                CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape);
            }
        }

        private void InitServices()
        {
            // Both platforms run the same setup; any other platform starts no App Center services.
            if (Device.RuntimePlatform == Device.iOS)
            {
                InitAppCenterAnalytics();

            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                InitAppCenterAnalytics();
            }
        }

        private void InitAppCenterAnalytics()
        {
            #region PRODUCTION
            // Log output when debugger attached.
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            // The callbacks are set before AppCenter.Start so they already apply to reports from
            // the previous session, which the start processes; ShouldProcess accepts every report.
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            Crashes.GetErrorAttachments = GetErrorAttachments;
            // One secret string carries both platforms' keys, and the SDK uses the entry for the
            // platform it runs on.
            AppCenter.Start($"" +
                  $"android={appCenterAndroidKey_V121};" +
                  $"ios={appCenterIOSKey_V123}",
              typeof(Analytics), typeof(Crashes));

            // The stored user ID is DES-encrypted through FileCryptor before being set, so App
            // Center receives the encrypted form rather than the raw ID.
            if (Util.NotEmptyNotNA(LocalPref.GetUserID()))
                AppCenter.SetUserId(FileCryptor.GetInstance.EncryptDES(LocalPref.GetUserID()));
            #endregion

            // These three lookups only log; their continuations run on thread-pool threads, and
            // startup does not wait for them.
            AppCenter.GetInstallIdAsync().ContinueWith(installId =>
            {
                LogAppCenter($"AppCenter.InstallId={installId.Result}");
            });

            Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed =>
            {
                LogAppCenter($"Crashes.HasCrashedInLastSession={hasCrashed.Result}");
            });

            Crashes.GetLastSessionCrashReportAsync().ContinueWith(report =>
            {
                // The null-conditional yields an empty stack trace in the log when no crash report
                // exists from the last session.
                LogAppCenter($"Crashes.LastSessionCrashReport.StackTrace={report.Result?.StackTrace}");
            });
        }

        /// <summary>
        /// Same sequence as InitAppCenterAnalytics, but with the test keys and an added
        /// user-confirmation step before reports are sent.
        /// </summary>
        private void InitAppCenterAnalyticsTest()
        {
            // Log output when debugger attached.
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            // Returning true from ConfirmationHandler makes the SDK hold reports until
            // NotifyUserConfirmation is called.
            Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;
            Crashes.GetErrorAttachments = GetErrorAttachments;
            AppCenter.Start($"" +
                    $"android={appCenterAndroidKey_Test};" +
                    $"ios={appCenterIOSKey_Test_V123}",
                typeof(Analytics), typeof(Crashes));

            if (Util.NotEmptyNotNA(LocalPref.GetUserID()))
                AppCenter.SetUserId(FileCryptor.GetInstance.EncryptDES(LocalPref.GetUserID()));

            AppCenter.GetInstallIdAsync().ContinueWith(installId =>
            {
                LogAppCenter($"AppCenter.InstallId={installId.Result}");
            });

            Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed =>
            {
                LogAppCenter($"Crashes.HasCrashedInLastSession={hasCrashed.Result}");
            });

            Crashes.GetLastSessionCrashReportAsync().ContinueWith(report =>
            {
                LogAppCenter($"Crashes.LastSessionCrashReport.StackTrace={report.Result?.StackTrace}");
            });
        }
        /// <summary>
        /// Static so the static report event handlers can call it; every message goes out under one
        /// tag at Info level.
        /// </summary>
        static void LogAppCenter(string msg)
        {
            Microsoft.AppCenter.AppCenterLog.Info("LogAppCenter-CylaRen", msg);
        }

        bool ShouldProcess(ErrorReport report)
        {
            LogAppCenter("Determining whether to process error report");
            return true;
        }


        /// <summary>
        /// Returns true at once; the real answer reaches the SDK later, once the action sheet
        /// closes. The sheet is shown through BeginInvokeOnMainThread because UI must run on the
        /// main thread.
        /// </summary>
        bool ConfirmationHandler()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage
                    .DisplayActionSheet("Crash detected. Send anonymous crash report?", null, null, "Send", "Always Send", "Don't Send")
                    .ContinueWith(arg =>
                        {
                            var confirmation = arg.Result;
                            UserConfirmation userConfirmation;
                            // Only the two exact button texts map to sending; any other result
                            // falls to DontSend.
                            if (confirmation == "Send")
                            {
                                userConfirmation = UserConfirmation.Send;
                            }
                            else if (confirmation == "Always Send")
                            {
                                userConfirmation = UserConfirmation.AlwaysSend;
                            }
                            else
                            {
                                userConfirmation = UserConfirmation.DontSend;
                            }

                            LogAppCenter($"User selected confirmation option: \"{confirmation}\"");
                            Crashes.NotifyUserConfirmation(userConfirmation);
                        }
                    );
            });

            return true;
        }


        /// <summary>
        /// Each processed report carries the same two attachments, one text file and one binary
        /// with a JPEG MIME type.
        /// </summary>
        IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport report)
        {
            return new[]
            {
                ErrorAttachmentLog.AttachmentWithText("Hello world!", "hello.txt"),
                ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes("Fake image"), "fake_image.jpeg", "image/jpeg")
            };
        }

        private static void SendingErrorReportHandler(object sender, SendingErrorReportEventArgs e)
        {
            LogAppCenter("Sending error report");

            ErrorReport report = e.Report;
            // StackTrace is present for managed exceptions; otherwise only the Android thread name
            // is logged, and a report with neither logs just the header line.
            if (report.StackTrace != null)
            {
                LogAppCenter(report.StackTrace);
            }
            else if (report.AndroidDetails != null)
            {
                LogAppCenter(report.AndroidDetails.ThreadName);
            }
        }

        private static void SentErrorReportHandler(object sender, SentErrorReportEventArgs e)
        {
            LogAppCenter("Sending error report");

            ErrorReport report = e.Report;
            if (report.StackTrace != null)
            {
                LogAppCenter(report.StackTrace);
            }
            else
            {
                LogAppCenter("No system exception was found");
            }

            // Unlike the sending handler, this check is independent of the stack trace, so both
            // can be logged for one report.
            if (report.AndroidDetails != null)
            {
                LogAppCenter(report.AndroidDetails.ThreadName);
            }
        }

        private static void FailedToSendErrorReportHandler(object sender, FailedToSendErrorReportEventArgs e)
        {
            LogAppCenter("Failed to send error report");

            ErrorReport report = e.Report;
            if (report.StackTrace != null)
            {
                LogAppCenter(report.StackTrace);
            }
            else if (report.AndroidDetails != null)
            {
                LogAppCenter(report.AndroidDetails.ThreadName);
            }

            // Only the presence of the failure exception is logged, not its details.
            if (e.Exception != null)
            {
                LogAppCenter("There is an exception associated with the failure");
            }
        }

        /// <summary>
        /// The IP address is fetched before the user lookup, in that order; the result is true
        /// whenever both calls complete without throwing.
        /// </summary>
        private async Task<bool> InitUserAsync()
        {
            await HoldMe.At.GetIPAddressAsync();
            await HoldMe.At.GetUserByUserIdAsync();
            return true;
        }

        /// <summary>
        /// App info is fetched before the update check. The result is the sync outcome if a sync
        /// ran, and otherwise the check's false.
        /// </summary>
        private async Task<bool> ShouldUpdateDBAsync(bool isUpdateDbAndUI)
        {
            await GetAppInfoAsync();
            bool b = await RestApi.Instance.ShouldUpdateDBAsync();
            if (b)
            {
                b = await UpdateDB.Instance.DoSyncDatabase(isUpdateDbAndUI);
            }
            return b;
        }

        private async Task<bool> GetAppInfoAsync()
        {
            await RestApi.Instance.GetAppInfoAsync();
            return true;
        }
        /// <summary>
        /// Returns the local path at once, before any download finishes, so the file may not exist
        /// yet when the caller gets the path. The file name is the last segment of the URL, and a
        /// download starts only when no file exists at that path.
        /// </summary>
        public string DownloadImages()
        {
            string imageViewsZip = "https://media.example//assets/ImageViews.zip";
            Uri url = new Uri(imageViewsZip);
            String folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ImageZipFile");
            var fileName = url.ToString().Split('/').Last();
            string filePath = Path.Combine(folderPath, fileName);
            if (!File.Exists(filePath))
            {
                WebClient client = new WebClient();
                client.DownloadDataCompleted += (s, e) =>
                {
                    // The client is disposed in its own completion callback because it must stay
                    // alive until the download ends.
                    client.Dispose();
                    // A failed or cancelled download has no result to write.
                    if (e.Error != null || e.Cancelled)
                    {
                        return;
                    }
                    // The folder is created only after a successful download, so it does not exist
                    // until the first download succeeds.
                    Directory.CreateDirectory(folderPath);
                    File.WriteAllBytes(filePath, e.Result);
                };
                client.DownloadDataAsync(url);
            }
            return filePath;
        }
    }
}
