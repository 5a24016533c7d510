/*
 * Background task that registers the first-run tasks through TaskRegistrar, holding a deferral
 * until that registration finishes.
 */
using Windows.ApplicationModel.Background;
using WinStore.Helpers;
using WinStore.Instrumentation;

namespace WinStoreTasks
{
    public sealed class PreInstallRegisterTask2 : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCanceled;
            Log.LogInformation("PreInstallRegisterTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            // The deferral is completed only after this await returns, so the task stays alive
            // until registration ends.
            await TaskRegistrar.RegisterFirstRunTasks();

            Log.LogInformation("PreInstallRegisterTask::Run end");
            deferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);
        }
    }
}
