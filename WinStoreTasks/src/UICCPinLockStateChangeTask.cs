/*
 * Runs the same MODiscoveryController refresh, with the same true argument, as MODiscoveryTask,
 * differing only in its log text; a deferral spans the await so the host keeps the task alive.
 */
using System;
using WinStore.Instrumentation;
using Windows.ApplicationModel.Background;
using WinStore.MODiscovery;

namespace WinStoreTasks
{
    public sealed class UICCPinLockStateChangeTask : IBackgroundTask
    {

        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("UICCPinLockStateChangeTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
            await MODiscoveryController.EnsureFreshnessAsync(true);
            // Reached only after the refresh completes, which lets the host end the task.
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
