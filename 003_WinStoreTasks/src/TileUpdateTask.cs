using System;
using Windows.ApplicationModel.Background;
using WinStore.Instrumentation;
using WinStore.LiveTile;

namespace WinStoreTasks
{
    /// <summary>
    /// Sealed because Windows Runtime components can only expose sealed classes, and the background
    /// task infrastructure instantiates this type by name.
    /// </summary>
    public sealed class TileUpdateTask : IBackgroundTask
    {
        void IBackgroundTask.Run(IBackgroundTaskInstance taskInstance)
        {
            this.OnRun(taskInstance);
        }

        async void OnRun(IBackgroundTaskInstance taskInstance)
        {
            // The deferral keeps the task alive across the await; without it the host may end the
            // task once Run returns.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            Log.LogInformation("LiveTile: TileUpdateTask fired");
            try
            {
                await LiveTileUpdate.UpdateCustomTileAsync();
                this.UpdateBadge();
            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, "LiveTile: Failed to run TileUpdateTask. ");
                deferral.Complete();
            }
            Log.LogInformation("LiveTile: TileUpdateTask completed");
            deferral.Complete();
        }

        private void UpdateBadge()
        {
        }
    }
}
