/*
 * Bridges local toast notifications to JavaScript as the RNBridgeModule native module. Each
 * notification is serialized whole into its toast's arguments, then shown at once or scheduled,
 * with an id string as its tag so it can be removed by that tag. When a toast is activated,
 * OnActivated parses the arguments back into a Notification. It either pushes it to JS through
 * notificationReceived, if the app was already running, or keeps it for getInitialNotification.
 * Registering actions makes sure one background task for toast actions exists and reports it
 * through remoteNotificationsRegistered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ReactNative.Managed;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Core;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace EVDERIA
{
    public class UserData : Dictionary<string, string>
    {
    }

    /// <summary>
    /// The fields are public, so Newtonsoft.Json writes and reads them by name when the whole
    /// object travels inside a toast.
    /// </summary>
    public class Notification
    {
        public string title;
        public string body;
        public int id;
        public string identifier;
        public int badge;
        public string sound;
        public string topic;
        public Dictionary<string, string> data;
        public UserData custom;
    }

    public class ScheduledNotification : Notification
    {
        /// <summary>
        /// Scheduling wraps this in a DateTimeOffset, which treats a Local or Unspecified time as
        /// local and a Utc one as UTC.
        /// </summary>
        public DateTime date;
    }

    [ReactModule("RNBridgeModule")]
    class RNPushNotificationModule
    {
        /// <summary>
        /// The fixed name is how an existing registration is found, so repeated calls never add a
        /// second task.
        /// </summary>
        private const string BackgroundTaskName = "ToastNotificationActionTask";

        /// <summary>
        /// Set only when a toast activates an app that was not running; otherwise it stays null.
        /// </summary>
        private Notification initialNotification;

        public Action<JSValue> notificationReceived;
        public Action<JSValue> remoteNotificationsRegistered;

        public RNPushNotificationModule()
        {
            // A toast's activation reaches the app after this module exists, including the one
            // that launches it.
            CoreApplication.MainView.Activated += OnActivated;
        }

        /// <summary>
        /// Toast actions reach the app in the background through this task; registered once.
        /// </summary>
        public static BackgroundTaskRegistration RegisterBackgroundNotificationTask()
        {
            var registered = BackgroundTaskRegistration.AllTasks.Values.FirstOrDefault(task => task.Name == BackgroundTaskName);
            if (registered != null)
            {
                return registered;
            }
            var builder = new BackgroundTaskBuilder { Name = BackgroundTaskName };
            builder.SetTrigger(new ToastNotificationActionTrigger());
            return builder.Register();
        }

        [ReactMethod]
        public void checkPermissions(string permission)
        {
            // Windows asks no permission: toasts are on unless the person turned them off.
            if (ToastNotificationManager.CreateToastNotifier().Setting == NotificationSetting.Enabled)
            {
                registerNotificationActions();
            }
        }

        /// <summary>
        /// The id becomes the toast's tag, which cancelLocalNotifications removes it by.
        /// </summary>
        [ReactMethod]
        public void postLocalNotification(Notification notification, int id)
        {
            // The id argument, not notification.id, sets the tag: id 7 gives tag "7", the string
            // that cancelLocalNotifications(7) later matches.
            ToastNotificationManager.CreateToastNotifier().Show(new ToastNotification(ToastContent(notification)) { Tag = id.ToString() });
        }

        [ReactMethod]
        public void scheduleLocalNotification(ScheduledNotification notification)
        {
            // Here the tag comes from notification.id, and the toast shows at date.
            var toast = new ScheduledToastNotification(ToastContent(notification), new DateTimeOffset(notification.date)) { Tag = notification.id.ToString() };
            ToastNotificationManager.CreateToastNotifier().AddToSchedule(toast);
        }

        [ReactMethod]
        public void getInitialNotification(IReactPromise<JSValue> promise)
        {
            promise.Resolve(JSValue.From(initialNotification));
        }

        [ReactMethod]
        public void setBadgeCount(int count)
        {
            var badge = new XmlDocument();
            // The count is written straight into the badge XML, so 5 gives <badge value="5"/>.
            badge.LoadXml($"<badge value=\"{count}\"/>");
            BadgeUpdateManager.CreateBadgeUpdaterForApplication().Update(new BadgeNotification(badge));
        }

        [ReactMethod]
        public void cancelLocalNotifications(int id)
        {
            // History holds toasts already shown and Unschedule handles those still waiting, so
            // both are cleared for the same tag.
            ToastNotificationManager.History.Remove(id.ToString());
            Unschedule(id.ToString());
        }

        [ReactMethod]
        public void cancelAllLocalNotifications()
        {
            ToastNotificationManager.History.Clear();
            Unschedule(null);
        }

        [ReactMethod]
        public void registerNotificationActions()
        {
            var registration = RegisterBackgroundNotificationTask();
            // TaskId is a Guid and goes to JS in its string form.
            remoteNotificationsRegistered(new JSValueObject { ["name"] = registration.Name, ["taskId"] = registration.TaskId.ToString() });
        }

        /// <summary>
        /// The toast carries the whole notification in its arguments, so its activation can hand
        /// it back even to an app that was not running.
        /// </summary>
        private static XmlDocument ToastContent(Notification notification)
        {
            // The JSON is stored under the key "notification", which OnActivated reads back; title
            // and body become the toast's two text lines.
            var content = new ToastContentBuilder()
                .AddArgument("notification", JsonConvert.SerializeObject(notification))
                .AddText(notification.title)
                .AddText(notification.body)
                .GetToastContent();
            // GetContent gives the XML as a string, which is reloaded into the
            // Windows.Data.Xml.Dom document that the toast constructors take.
            var xml = new XmlDocument();
            xml.LoadXml(content.GetContent());
            return xml;
        }

        /// <summary>
        /// Removes the scheduled toasts with that tag, or all of them when it is null.
        /// </summary>
        private static void Unschedule(string tag)
        {
            var notifier = ToastNotificationManager.CreateToastNotifier();
            foreach (var scheduled in notifier.GetScheduledToastNotifications())
            {
                if (tag == null || scheduled.Tag == tag)
                {
                    notifier.RemoveFromSchedule(scheduled);
                }
            }
        }

        private void OnActivated(CoreApplicationView sender, IActivatedEventArgs args)
        {
            if (args is ToastNotificationActivatedEventArgs toast)
            {
                var notification = JsonConvert.DeserializeObject<Notification>(ToastArguments.Parse(toast.Argument).Get("notification"));
                // A running app's JS can take the notification now; after a cold start it waits in
                // initialNotification until getInitialNotification asks for it.
                if (toast.PreviousExecutionState == ApplicationExecutionState.Running)
                {
                    notificationReceived(JSValue.From(notification));
                }
                else
                {
                    initialNotification = notification;
                }
            }
        }
    }
}
