/*
 * Background task that, when fired, logs its suspend count and awaits the OEM discovery
 * controller's freshness check with false, then completes its deferral.
 */
namespace WinStoreTasks
{
    using System;
    using Windows.ApplicationModel.Background;
    using WinStore.Instrumentation;
    using WinStore.OemDiscovery;

    internal sealed class OemDiscoveryBackgroundTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
            // Cancellation is only logged here; the awaited check is not stopped, and the deferral
            // is still completed once it returns.
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("OEMDiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            await OemDiscoveryController.EnsureFreshnessAsync(false);
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Suspended Count={0} Reason={1}", sender.SuspendedCount, reason);
        }
    }
}
