// Stand-in for Windows.ApplicationModel.Background, the part of Windows that starts and registers background
// tasks. Windows itself is not rebuilt: these types keep the registrations in memory so the tasks can run here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public interface IBackgroundTaskInstance
    {
        event BackgroundTaskCanceledEventHandler Canceled;
        uint SuspendedCount { get; }
        object TriggerDetails { get; }
        BackgroundTaskDeferral GetDeferral();
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public enum BackgroundTaskCancellationReason
    {
        ExecutionTimeExceeded,
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource<bool> _completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Task Completed => _completed.Task;

        // Completing twice is harmless, as on Windows.
        public void Complete() => _completed.TrySetResult(true);
    }

    public interface IBackgroundTrigger
    {
    }

    // Nothing here fires on a schedule: the host runs a task when asked, so the period is not kept.
    public sealed class TimeTrigger : IBackgroundTrigger
    {
        public TimeTrigger(uint freshnessTime, bool oneShot)
        {
        }
    }

    public sealed class MobileBroadbandPinLockStateChangeTrigger : IBackgroundTrigger
    {
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) => _trigger = trigger;

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration(Name, _trigger);
            lock (BackgroundTaskRegistration.Tasks)
            {
                BackgroundTaskRegistration.Tasks.Add(registration.TaskId, registration);
            }
            return registration;
        }
    }

    public sealed class BackgroundTaskRegistration
    {
        internal static readonly Dictionary<Guid, BackgroundTaskRegistration> Tasks = new Dictionary<Guid, BackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name, IBackgroundTrigger trigger)
        {
            Name = name;
            Trigger = trigger;
        }

        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks
        {
            get
            {
                lock (Tasks)
                {
                    return new Dictionary<Guid, BackgroundTaskRegistration>(Tasks);
                }
            }
        }

        public Guid TaskId { get; } = Guid.NewGuid();
        public string Name { get; }
        public IBackgroundTrigger Trigger { get; }

        public void Unregister(bool cancelTask)
        {
            lock (Tasks)
            {
                Tasks.Remove(TaskId);
            }
        }
    }

    public enum BackgroundAccessStatus
    {
        AlwaysAllowed,
    }

    public static class BackgroundExecutionManager
    {
        // This machine has no user to ask: access is granted.
        public static Task<BackgroundAccessStatus> RequestAccessAsync() => Task.FromResult(BackgroundAccessStatus.AlwaysAllowed);
    }
}
