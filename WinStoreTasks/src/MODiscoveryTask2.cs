/*
 * Runs MODiscoveryController.EnsureFreshnessAsync(true) in the background, then keeps a run
 * counter in TaskSettings. When no counter is stored yet, the task re-registers itself through
 * TaskRegistrar before saving a count of 1. Later runs read the stored count and save it plus one.
 * The deferral taken at the start keeps the task alive across both awaits and is completed once
 * the new count is saved.
 */
using System;
using Windows.ApplicationModel.Background;
using WinStore.Core.Configuration;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.MODiscovery;

namespace WinStoreTasks
{
    public sealed class MODiscoveryTask2 : IBackgroundTask
    {
        const string MODISCOVERY_TASK_COUNT_KEY = "MODiscoveryTaskCount";

        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCanceled;
            Log.LogInformation("MODiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            await MODiscoveryController.EnsureFreshnessAsync(true);

            long runCount = 0;
            if (TaskSettings.ValueExists(MODISCOVERY_TASK_COUNT_KEY))
            {
                runCount = TaskSettings.GetLongValue(MODISCOVERY_TASK_COUNT_KEY);
            }
            else
            {
                // Re-registration happens only when the counter key is absent, which marks the
                // first run with these settings.
                await TaskRegistrar.ReregisterMODiscoveryTask();
            }
            // Pre-increment saves the new value: a stored 4 becomes 5, and a first run saves 1.
            TaskSettings.SetLongValue(MODISCOVERY_TASK_COUNT_KEY, ++runCount);
            Log.LogInformation("MODiscoveryTask end, Run Count={0}", runCount);
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
