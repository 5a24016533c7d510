/*
 * Takes a deferral, hooks cancellation for logging only, awaits the OEM discovery refresh, then
 * releases the deferral so the host can end the task.
 */
using WinStore.Instrumentation;
using Windows.ApplicationModel.Background;
using WinStore.OemDiscovery;

namespace WinStoreTasks
{
    public sealed class OEMDiscoveryTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("OEMDiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
            await OemDiscoveryController.EnsureFreshnessAsync();
            deferral.Complete();
        }

        /// <summary>
        /// Cancellation is only logged; the awaited refresh in Run is not interrupted, so Complete
        /// still runs after it returns.
        /// </summary>
        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("OEMDiscoveryTask: Asked to cancel. Reason={0}", reason);
        }
    }
}
