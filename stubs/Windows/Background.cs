// Stand-in for Windows' background task registry (Windows.ApplicationModel.Background): it keeps
// the app's registered tasks and writes each registration to the console.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTrigger
    {
    }

    public sealed class ToastNotificationActionTrigger : IBackgroundTrigger
    {
    }

    public sealed class BackgroundTaskRegistration
    {
        /// <summary>
        /// Registrations live only in this static dictionary for the life of the process, and there
        /// is no Unregister, whereas Windows keeps registered tasks across app launches until they
        /// are unregistered.
        /// </summary>
        private static readonly Dictionary<Guid, BackgroundTaskRegistration> tasks = new Dictionary<Guid, BackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name, IBackgroundTrigger trigger)
        {
            Name = name;
            lock (tasks)
            {
                tasks[TaskId] = this;
            }
            Stubs.HostConsole.Write(new JObject { ["backgroundTask"] = new JObject { ["registered"] = new JObject { ["name"] = name, ["taskId"] = TaskId.ToString(), ["trigger"] = trigger.GetType().Name } } });
        }

        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks
        {
            get
            {
                lock (tasks)
                {
                    return new Dictionary<Guid, BackgroundTaskRegistration>(tasks);
                }
            }
        }

        public Guid TaskId { get; } = Guid.NewGuid();
        public string Name { get; }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger trigger;

        public string Name { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) => this.trigger = trigger;

        public BackgroundTaskRegistration Register() => new BackgroundTaskRegistration(Name, trigger);
    }
}
