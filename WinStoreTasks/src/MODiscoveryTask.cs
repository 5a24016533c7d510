/*
 * Logs each start of this background task, then awaits the MODiscoveryController refresh while a
 * deferral keeps the host from ending the task early.
 */
using WinStore.Instrumentation;
using Windows.ApplicationModel.Background;
using WinStore.MODiscovery;

namespace WinStoreTasks
{
    public sealed class MODiscoveryTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("MODiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
            // Run is async void, so control returns to the host at this await; only the pending
            // deferral keeps the task alive.
            await MODiscoveryController.EnsureFreshnessAsync(true);
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
