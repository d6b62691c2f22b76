// Stand-in for Acr.UserDialogs (not served here): the busy indicator and toasts, kept as public
// state that the screen prints: whether loading is shown and its title, and the last toast's text
// and time. Nothing is drawn.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }

        bool IsShowing { get; }

        void Show();

        void Hide();
    }

    public interface IUserDialogs
    {
        bool IsLoading { get; }

        string LoadingTitle { get; }

        string LastToast { get; }

        DateTime? LastToastTime { get; }

        string VisibleToast { get; }

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        IDisposable Toast(string message);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImplementation();
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        private static readonly TimeSpan ToastDuration = TimeSpan.FromSeconds(3);

        private ProgressDialog current;

        /// <summary>True while a busy indicator is shown.</summary>
        public bool IsLoading
        {
            get { return current != null && current.IsShowing; }
        }

        /// <summary>The shown busy indicator's title, or null.</summary>
        public string LoadingTitle
        {
            get { return IsLoading ? current.Title : null; }
        }

        /// <summary>The last toast's text, or null.</summary>
        public string LastToast { get; private set; }

        /// <summary>When the last toast was shown (UTC), or null.</summary>
        public DateTime? LastToastTime { get; private set; }

        /// <summary>The last toast's text while it is still on screen (3 seconds), else null.</summary>
        public string VisibleToast
        {
            get { return LastToastTime.HasValue && DateTime.UtcNow - LastToastTime.Value < ToastDuration ? LastToast : null; }
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var dialog = new ProgressDialog(this) { Title = title };
            if (show)
            {
                dialog.Show();
            }

            return dialog;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Loading(title);
        }

        public void HideLoading()
        {
            if (current != null)
            {
                current.Hide();
            }
        }

        public IDisposable Toast(string message)
        {
            LastToast = message;
            LastToastTime = DateTime.UtcNow;
            return new ToastHandle();
        }

        private sealed class ToastHandle : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class ProgressDialog : IProgressDialog
        {
            private readonly UserDialogsImplementation owner;

            public ProgressDialog(UserDialogsImplementation owner)
            {
                this.owner = owner;
            }

            public string Title { get; set; }

            public bool IsShowing { get; private set; }

            public void Show()
            {
                IsShowing = true;
                owner.current = this;
            }

            public void Hide()
            {
                IsShowing = false;
                if (owner.current == this)
                {
                    owner.current = null;
                }
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
