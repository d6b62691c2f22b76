// Stand-in for Microsoft.AppCenter (not served here): nothing is sent anywhere; what the app gives
// (the secret, the services, the user id, log lines) is recorded so the screen and tests can read it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    public static class AppCenter
    {
        private static readonly Guid InstallId = Guid.NewGuid();

        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>The secret given to Start, or null before Start.</summary>
        public static string AppSecret { get; private set; }

        /// <summary>The services given to Start.</summary>
        public static Type[] Services { get; private set; } = new Type[0];

        /// <summary>The user id last set, or null.</summary>
        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services ?? new Type[0];
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            return Task.FromResult<Guid?>(InstallId);
        }
    }

    public static class AppCenterLog
    {
        private static readonly List<string> Lines = new List<string>();

        /// <summary>Every line logged so far, as "tag: message".</summary>
        public static IList<string> Messages
        {
            get
            {
                lock (Lines)
                {
                    return Lines.ToArray();
                }
            }
        }

        public static void Info(string tag, string message)
        {
            lock (Lines)
            {
                Lines.Add(tag + ": " + message);
            }
        }
    }
}
