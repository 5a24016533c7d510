/*
 * Runs five controllers' EnsureDependencies calls synchronously, each with async logging enabled,
 * then completes the deferral before Run returns. Run is not async here, so the deferral is taken
 * and completed within one call.
 */
using WinStore.Instrumentation;
using Windows.ApplicationModel.Background;
using WinStore.MODiscovery;
using WinStore.OemDiscovery;
using WinStore.DeviceRaids;
using WinStore.Core.Telemetry;
using WinStore.LanguageBasedSearch;

namespace WinStoreTasks
{
    public sealed class PreInstallRegisterTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += this.OnCanceled;
            Log.LogInformation("PreInstallRegisterTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            // Each call finishes before the next starts, in this fixed order: MO discovery, OEM
            // discovery, item raids, telemetry, then language search.
            MODiscoveryController.EnsureDependencies(enableAsyncLogging: true);
            OemDiscoveryController.EnsureDependencies(enableAsyncLogging: true);
            ItemRaidController.EnsureDependencies(enableAsyncLogging: true);
            TelemetryController.EnsureDependencies(enableAsyncLogging: true);
            LanguageSearchController.EnsureDependencies(enableAsyncLogging: true);

            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("PreInstallRegisterTask: Asked to cancel. Reason={0}", reason);
        }
    }
}
