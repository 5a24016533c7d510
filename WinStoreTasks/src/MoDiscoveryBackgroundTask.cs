/*
 * Background task that, when fired, logs its suspend count and awaits the MO discovery
 * controller's freshness check with true, then lets the system end the task.
 */
namespace WinStoreTasks
{
    using System;
    using Windows.ApplicationModel.Background;
    using WinStore.Instrumentation;
    using WinStore.MODiscovery;

    internal sealed class MoDiscoveryBackgroundTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // Run returns to its caller at the first await, so this deferral keeps the task alive
            // until the freshness check finishes.
            var deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("MODiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            await MODiscoveryController.EnsureFreshnessAsync(true);
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Suspended Count={0} Reason={1}", sender.SuspendedCount, reason);
        }
    }
}
