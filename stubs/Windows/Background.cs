// Stand-in for Windows' background tasks: registrations in memory; Fire runs each task on that trigger.
namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask { void Run(IBackgroundTaskInstance taskInstance); }

    public interface IBackgroundTaskInstance
    {
        object TriggerDetails { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    /// <summary>
    /// Complete does nothing in this stub; on Windows it tells the system that the task's
    /// asynchronous work has finished.
    /// </summary>
    public sealed class BackgroundTaskDeferral { public void Complete() { } }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public enum BackgroundTaskCancellationReason { Abort }

    public enum BackgroundAccessStatus { Unspecified, DeniedByUser, AlwaysAllowed }

    public enum SystemConditionType { InternetAvailable }

    public interface IBackgroundTrigger { }

    public interface IBackgroundCondition { }

    public sealed class PushNotificationTrigger : IBackgroundTrigger { }

    public sealed class MaintenanceTrigger : IBackgroundTrigger { public MaintenanceTrigger(uint freshnessTime, bool oneShot) { } }

    public sealed class SystemCondition : IBackgroundCondition { public SystemCondition(SystemConditionType conditionType) { } }

    public static class BackgroundExecutionManager
    {
        /// <summary>
        /// Always allowed here with no check, whereas Windows can deny background access.
        /// </summary>
        public static Task<BackgroundAccessStatus> RequestAccessAsync() => Task.FromResult(BackgroundAccessStatus.AlwaysAllowed);
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger trigger;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) => this.trigger = trigger;

        /// <summary>
        /// Conditions are dropped, so tasks fire even without a network, unlike Windows, which
        /// waits for the condition.
        /// </summary>
        public void AddCondition(IBackgroundCondition condition) { }

        public void Register() => BackgroundTaskRegistration.Add(new BackgroundTaskRegistration(Name, TaskEntryPoint, trigger));
    }

    public sealed class BackgroundTaskRegistration(string name, string entryPoint, IBackgroundTrigger trigger)
    {
        private static readonly Dictionary<Guid, BackgroundTaskRegistration> registered = new();
        private readonly Guid taskId = Guid.NewGuid();
        private readonly IBackgroundTrigger trigger = trigger;

        public string Name { get; } = name;
        public string EntryPoint { get; } = entryPoint;

        public static Dictionary<Guid, BackgroundTaskRegistration> AllTasks => new(registered);

        internal static void Add(BackgroundTaskRegistration task) => registered[task.taskId] = task;

        /// <summary>
        /// The cancelTask argument is ignored.
        /// </summary>
        public void Unregister(bool cancelTask) => registered.Remove(taskId);

        public static void Fire<TTrigger>(object triggerDetails) where TTrigger : IBackgroundTrigger
        {
            foreach (BackgroundTaskRegistration task in AllTasks.Values.Where(task => task.trigger is TTrigger))
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(task.EntryPoint)).First(type => type != null);
                ((IBackgroundTask)Activator.CreateInstance(type)).Run(new TaskInstance(triggerDetails));
            }
        }

        private sealed class TaskInstance(object triggerDetails) : IBackgroundTaskInstance
        {
            public object TriggerDetails { get; } = triggerDetails;
            public event BackgroundTaskCanceledEventHandler Canceled { add { } remove { } }
            public BackgroundTaskDeferral GetDeferral() => new();
        }
    }
}
