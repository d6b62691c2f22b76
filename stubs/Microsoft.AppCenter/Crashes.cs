// Stand-in for Microsoft.AppCenter.Crashes (not served here): no crash is invented, so there is
// never a report to process or send; the callbacks the app sets and its confirmation are kept.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; set; }
    }

    public class ErrorReport
    {
        public string StackTrace { get; set; }

        public AndroidErrorDetails AndroidDetails { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }

        public string ContentType { get; private set; }

        public byte[] Data { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog
            {
                FileName = fileName,
                ContentType = "text/plain",
                Data = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty)
            };
        }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType)
        {
            return new ErrorAttachmentLog { FileName = fileName, ContentType = contentType, Data = data };
        }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }

        public Exception Exception { get; set; }
    }

    public static class Crashes
    {
        // No report is ever made, so these are never raised.
#pragma warning disable CS0067
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;

        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;

        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;
#pragma warning restore CS0067

        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        /// <summary>The confirmation last given, or null.</summary>
        public static UserConfirmation? LastUserConfirmation { get; private set; }

        /// <summary>
        /// This only records the choice; App Center sends or discards the reports that were waiting
        /// on it.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation confirmation)
        {
            LastUserConfirmation = confirmation;
        }

        /// <summary>
        /// This is always false here; App Center answers whether the previous session ended in a
        /// crash.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync()
        {
            return Task.FromResult(false);
        }

        public static Task<ErrorReport> GetLastSessionCrashReportAsync()
        {
            return Task.FromResult<ErrorReport>(null);
        }
    }
}
