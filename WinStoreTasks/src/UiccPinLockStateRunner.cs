/*
 * Handles a UICC PIN lock state change in the background by awaiting a discovery freshness check
 * while holding a deferral, and logs any cancellation request.
 */
using System;
using Windows.ApplicationModel.Background;
using WinStore.Instrumentation;
using WinStore.MODiscovery;

namespace WinStoreTasks
{
    public sealed class UiccPinLockStateRunner : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCanceled;
            Log.LogInformation("UICCPinLockStateChangeTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            // The deferral stays open until this await finishes; a cancellation is only logged and
            // does not stop it.
            await MODiscoveryController.EnsureFreshnessAsync(true);

            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
