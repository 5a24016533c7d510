// Stand-in for Windows' background task host: it activates a task of the WinStoreTasks assembly by its entry
// point name, calls Run and waits for the task's deferral; past the timeout it cancels the task with
// ExecutionTimeExceeded and stops waiting.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public static class TaskHost
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        // Returns true when the task completed, false when it was cancelled for running too long.
        public static async Task<bool> RunAsync(string entryPoint, object triggerDetails = null, TimeSpan? timeout = null)
        {
            Type type = Assembly.Load("WinStoreTasks").GetType(entryPoint, throwOnError: true);
            var task = (IBackgroundTask)Activator.CreateInstance(type, nonPublic: true);
            var instance = new Instance(triggerDetails);
            task.Run(instance);
            if (instance.Deferral == null)
            {
                return true;
            }

            Task completed = instance.Deferral.Completed;
            if (await Task.WhenAny(completed, Task.Delay(timeout ?? DefaultTimeout)) == completed)
            {
                return true;
            }
            instance.Cancel(BackgroundTaskCancellationReason.ExecutionTimeExceeded);
            return false;
        }

        private sealed class Instance : IBackgroundTaskInstance
        {
            public Instance(object triggerDetails) => TriggerDetails = triggerDetails;

            public event BackgroundTaskCanceledEventHandler Canceled;
            public uint SuspendedCount => 0;
            public object TriggerDetails { get; }
            public BackgroundTaskDeferral Deferral { get; private set; }

            public BackgroundTaskDeferral GetDeferral() => Deferral ??= new BackgroundTaskDeferral();

            public void Cancel(BackgroundTaskCancellationReason reason) => Canceled?.Invoke(this, reason);
        }
    }
}
