/*
 * Runs OemDiscoveryController.EnsureFreshnessAsync in the background, then keeps a run counter in
 * TaskSettings. When the counter key is absent, the task re-registers itself through TaskRegistrar
 * before saving a count of 1. Otherwise it saves the stored count plus one. The deferral taken at
 * the start holds the task open through both awaits and is completed after the count is stored.
 */
using System;
using Windows.ApplicationModel.Background;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.OemDiscovery;

namespace WinStoreTasks
{
    public sealed class OemDiscoveryTask : IBackgroundTask
    {
        const string OEMDISCOVERY_TASK_COUNT_KEY = "OemDiscoveryTaskCount";

        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCanceled;
            Log.LogInformation("OEMDiscoveryTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            await OemDiscoveryController.EnsureFreshnessAsync();

            long runCount = 0;
            if (TaskSettings.ValueExists(OEMDISCOVERY_TASK_COUNT_KEY))
            {
                runCount = TaskSettings.GetLongValue(OEMDISCOVERY_TASK_COUNT_KEY);
            }
            else
            {
                // The key is missing only before a count has been saved, so this branch
                // re-registers on the first run under these settings.
                await TaskRegistrar.ReregisterOemDiscoveryTask();
            }
            // Pre-increment stores and logs the new count, so a missing key gives 1 and a stored 7
            // gives 8.
            TaskSettings.SetLongValue(OEMDISCOVERY_TASK_COUNT_KEY, ++runCount);
            Log.LogInformation("OEMDiscoveryTask end, Run Count={0}", runCount);
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
