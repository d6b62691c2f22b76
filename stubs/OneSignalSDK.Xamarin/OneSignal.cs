// Stand-in for OneSignalSDK.Xamarin (not served here): no push service is reached. What the app
// gives (app id, tags, e-mail, external user id, triggers) is kept, and the host raises what the
// device would: RaiseNotificationOpened, RaiseNotificationWillShow, RaiseInAppMessageAction.
using System.Collections.Generic;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin.Core;
using OneSignalSDK.Xamarin.Core.OneSignalSDKInternal;

namespace OneSignalSDK.Xamarin
{
    public static class OneSignal
    {
        public static OneSignalImplementation Default { get; } = new OneSignalImplementation();
    }
}

namespace OneSignalSDK.Xamarin.Core
{
    public delegate void NotificationOpenedDelegate(NotificationOpenedResult result);

    public delegate Notification NotificationWillShowDelegate(Notification notification);

    public delegate void InAppMessageTriggeredActionDelegate(InAppMessageAction action);

    public class Notification
    {
        public string groupMessage { get; set; }

        public Dictionary<string, object> additionalData { get; set; }
    }

    public class NotificationOpenedResult
    {
        public Notification notification { get; set; }
    }

    public class InAppMessageAction
    {
        public string clickName { get; set; }
    }
}

namespace OneSignalSDK.Xamarin.Core.OneSignalSDKInternal
{
    public class OneSignalImplementation
    {
        private readonly Dictionary<string, object> tags = new Dictionary<string, object>();
        private readonly Dictionary<string, string> triggers = new Dictionary<string, string>();

        public event NotificationOpenedDelegate NotificationOpened;

        public event NotificationWillShowDelegate NotificationWillShow;

        public event InAppMessageTriggeredActionDelegate InAppMessageTriggeredAction;

        /// <summary>The app id given to Initialize, or null.</summary>
        public string AppId { get; private set; }

        /// <summary>True once the app asked for permission to show notifications.</summary>
        public bool HasPrompted { get; private set; }

        public bool InAppMessagesArePaused { get; set; }

        public string Email { get; private set; }

        public string ExternalUserId { get; private set; }

        public IDictionary<string, object> Tags
        {
            get { return tags; }
        }

        public IDictionary<string, string> Triggers
        {
            get { return triggers; }
        }

        public void Initialize(string appId)
        {
            AppId = appId;
        }

        public Task<bool> PromptForPushNotificationsWithUserResponse()
        {
            HasPrompted = true;
            return Task.FromResult(true);
        }

        public Task SendTags(Dictionary<string, object> newTags)
        {
            foreach (var pair in newTags)
            {
                tags[pair.Key] = pair.Value;
            }

            return Task.CompletedTask;
        }

        public Task SetEmail(string email)
        {
            Email = email;
            return Task.CompletedTask;
        }

        public Task SetExternalUserId(string externalUserId)
        {
            ExternalUserId = externalUserId;
            return Task.CompletedTask;
        }

        public void SetTrigger(string key, string value)
        {
            triggers[key] = value;
        }

        public void RemoveTrigger(string key)
        {
            triggers.Remove(key);
        }

        /// <summary>The user opened a notification carrying this additional data.</summary>
        public void RaiseNotificationOpened(Dictionary<string, object> additionalData, string groupMessage = null)
        {
            var notification = new Notification { additionalData = additionalData, groupMessage = groupMessage };
            NotificationOpened?.Invoke(new NotificationOpenedResult { notification = notification });
        }

        /// <summary>A notification arrived while the app is in the foreground; returns what the app lets show.</summary>
        public Notification RaiseNotificationWillShow(Dictionary<string, object> additionalData, string groupMessage = null)
        {
            var notification = new Notification { additionalData = additionalData, groupMessage = groupMessage };
            var handler = NotificationWillShow;
            return handler != null ? handler(notification) : notification;
        }

        /// <summary>The user tapped an in-app message action with this click name.</summary>
        public void RaiseInAppMessageAction(string clickName)
        {
            InAppMessageTriggeredAction?.Invoke(new InAppMessageAction { clickName = clickName });
        }
    }
}
