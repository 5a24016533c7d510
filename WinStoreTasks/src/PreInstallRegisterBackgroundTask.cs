/*
 * Background task that registers background tasks when needed, then runs OEM discovery and an MO
 * freshness check in that order, holding a deferral until both awaited steps finish.
 */
namespace WinStoreTasks
{
    using System;
    using Windows.ApplicationModel.Background;
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using WinStore.Helpers;
    using WinStore.Instrumentation;
    using WinStore.MODiscovery;
    using WinStore.OemDiscovery;

    internal sealed class PreInstallRegisterBackgroundTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("PreInstallRegisterTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            // Registration is not awaited. The two discovery steps are awaited one after the
            // other, so the MO freshness check starts only after OEM discovery completes.
            TaskRegistrar.RegisterBackgroundTasksIfNeeded();
            await OemDiscoveryController.RunAsync();
            await MODiscoveryController.EnsureFreshnessAsync(false);

            Log.LogInformation("PreInstallRegisterTask::Run end");

            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Suspended Count={0} Reason={1}", sender.SuspendedCount, reason);
        }
    }
}
