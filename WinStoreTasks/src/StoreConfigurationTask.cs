/*
 * Refreshes store configuration by awaiting MDConfigurationController.EnsureFreshnessAsync, with a
 * deferral around the await so the host waits for it to finish.
 */
using System;
using Windows.ApplicationModel.Background;
using WinStore.ConfigService;
using WinStore.Core.Telemetry;
using WinStore.Instrumentation;

namespace WinStoreTasks
{
    public sealed class StoreConfigurationTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            // The handler only writes a warning; it holds no state, and Run never checks for
            // cancellation.
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("StoreConfigurationTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
            await MDConfigurationController.EnsureFreshnessAsync();
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
