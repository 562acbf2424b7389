// Stand-in for Windows' toast centre and badge (Windows.UI.Notifications) and the XML document
// they take (Windows.Data.Xml.Dom): it keeps the shown and scheduled toasts and the badge, delivers
// a scheduled toast at its time, and writes what a person would see to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Windows.Data.Xml.Dom;

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        internal XDocument Document { get; private set; }

        public void LoadXml(string xml) => Document = XDocument.Parse(xml);
    }
}

namespace Windows.UI.Notifications
{
    public enum NotificationSetting
    {
        Enabled,
        DisabledForApplication,
        DisabledForUser,
        DisabledByGroupPolicy,
        DisabledByManifest,
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) { Content = content; }
        public XmlDocument Content { get; }
        public string Tag { get; set; }
    }

    public sealed class ScheduledToastNotification
    {
        public ScheduledToastNotification(XmlDocument content, DateTimeOffset deliveryTime)
        {
            Content = content;
            DeliveryTime = deliveryTime;
        }

        public XmlDocument Content { get; }
        public DateTimeOffset DeliveryTime { get; }
        public string Tag { get; set; }
    }

    public sealed class ToastNotifier
    {
        /// <summary>
        /// Whether the person lets the app show toasts: the setting EVDERIA_TOAST_SETTING, Enabled
        /// when unset.
        /// </summary>
        public NotificationSetting Setting => Enum.Parse<NotificationSetting>(Environment.GetEnvironmentVariable("EVDERIA_TOAST_SETTING") ?? "Enabled");

        public void Show(ToastNotification notification)
        {
            if (Setting != NotificationSetting.Enabled)
            {
                return;
            }
            lock (ToastNotificationManager.Shown)
            {
                // A new toast replaces a shown toast only when both have the same non-null Tag.
                // Windows matches Tag together with Group, which this stub does not model.
                ToastNotificationManager.Shown.RemoveAll(t => t.Tag != null && t.Tag == notification.Tag);
                ToastNotificationManager.Shown.Add(notification);
            }
            ToastNotificationManager.Write("shown", ToastNotificationManager.Describe(notification.Content, notification.Tag));
        }

        public void AddToSchedule(ScheduledToastNotification scheduledToast)
        {
            if (scheduledToast.DeliveryTime <= DateTimeOffset.Now)
            {
                throw new ArgumentException("The delivery time must be in the future.");
            }
            lock (ToastNotificationManager.Scheduled)
            {
                ToastNotificationManager.Scheduled.Add(scheduledToast);
            }
            var description = ToastNotificationManager.Describe(scheduledToast.Content, scheduledToast.Tag);
            description["deliveryTime"] = scheduledToast.DeliveryTime.ToString("o");
            ToastNotificationManager.Write("scheduled", description);
        }

        public void RemoveFromSchedule(ScheduledToastNotification scheduledToast)
        {
            lock (ToastNotificationManager.Scheduled)
            {
                ToastNotificationManager.Scheduled.Remove(scheduledToast);
            }
            ToastNotificationManager.Write("unscheduled", scheduledToast.Tag);
        }

        public IReadOnlyList<ScheduledToastNotification> GetScheduledToastNotifications()
        {
            lock (ToastNotificationManager.Scheduled)
            {
                return ToastNotificationManager.Scheduled.ToList();
            }
        }
    }

    /// <summary>
    /// The app's toasts in the action centre.
    /// </summary>
    public sealed class ToastNotificationHistory
    {
        public void Remove(string tag) => Remove(t => t.Tag == tag);

        public void Clear() => Remove(t => true);

        private static void Remove(Predicate<ToastNotification> match)
        {
            List<ToastNotification> removed;
            lock (ToastNotificationManager.Shown)
            {
                removed = ToastNotificationManager.Shown.FindAll(match);
                ToastNotificationManager.Shown.RemoveAll(match);
            }
            if (removed.Count > 0)
            {
                ToastNotificationManager.Write("removed", new JArray(removed.Select(t => t.Tag)));
            }
        }
    }

    public static class ToastNotificationManager
    {
        /// <summary>
        /// Shown toasts stay in this list until History removes them. Windows' action centre also
        /// drops toasts when they expire, which this stub never does.
        /// </summary>
        internal static readonly List<ToastNotification> Shown = new List<ToastNotification>();
        /// <summary>
        /// Scheduled toasts live only in this in-memory list, so they are delivered only while the
        /// process runs and are lost when it exits. Windows keeps scheduled toasts and delivers
        /// them even when the app is not running.
        /// </summary>
        internal static readonly List<ScheduledToastNotification> Scheduled = new List<ScheduledToastNotification>();

        /// <summary>
        /// Shows each scheduled toast once its delivery time has come.
        /// </summary>
        private static readonly Timer delivery = new Timer(_ =>
        {
            List<ScheduledToastNotification> due;
            lock (Scheduled)
            {
                due = Scheduled.FindAll(t => t.DeliveryTime <= DateTimeOffset.Now);
                Scheduled.RemoveAll(due.Contains);
            }
            due.ForEach(t => new ToastNotifier().Show(new ToastNotification(t.Content) { Tag = t.Tag }));
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();

        /// <summary>
        /// What a person sees of a toast: its lines of text, and the arguments it activates the
        /// app with.
        /// </summary>
        internal static JObject Describe(XmlDocument content, string tag)
        {
            return new JObject
            {
                ["tag"] = tag,
                ["text"] = new JArray(content.Document.Descendants("text").Select(t => t.Value)),
                ["arguments"] = (string)content.Document.Root.Attribute("launch"),
            };
        }

        internal static void Write(string change, JToken toast)
        {
            Stubs.HostConsole.Write(new JObject { ["toast"] = new JObject { [change] = toast } });
        }
    }

    public sealed class BadgeNotification
    {
        public BadgeNotification(XmlDocument content) { Content = content; }
        public XmlDocument Content { get; }
    }

    public sealed class BadgeUpdater
    {
        public void Update(BadgeNotification notification)
        {
            BadgeUpdateManager.Value = (string)notification.Content.Document.Root.Attribute("value");
            Stubs.HostConsole.Write(new JObject { ["badge"] = BadgeUpdateManager.Value });
        }
    }

    public static class BadgeUpdateManager
    {
        internal static string Value;

        public static BadgeUpdater CreateBadgeUpdaterForApplication() => new BadgeUpdater();
    }
}
