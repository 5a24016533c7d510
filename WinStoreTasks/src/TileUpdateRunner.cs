/*
 * Refreshes the app's custom live tile from a Windows background task, logging the start, the
 * completion or the caught exception.
 */
using System;
using Windows.ApplicationModel.Background;
using WinStore.Instrumentation;
using WinStore.LiveTile;

namespace WinStoreTasks
{
    public sealed class TileUpdateRunner : IBackgroundTask
    {
        /// <summary>
        /// Run returns as soon as OnRun reaches its first await; the deferral taken there keeps the
        /// task alive until it is completed.
        /// </summary>
        void IBackgroundTask.Run(IBackgroundTaskInstance taskInstance)
        {
            OnRun(taskInstance);
        }

        async void OnRun(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            // Announce that this task is starting.
            Log.LogInformation("LiveTile: TileUpdateTask fired");

            try
            {
                // Wait for background update work.
                await LiveTileUpdate.UpdateCustomTileAsync();
                UpdateBadge();
            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, @"LiveTile: Failed to run TileUpdateTask. ");
				// The deferral is also completed on the failure path, so a failed update still
				// releases it.
				deferral.Complete();
				return;
            }

            // Inform the system that the task is finished.
            Log.LogInformation("LiveTile: TileUpdateTask completed");
			deferral.Complete();
		}

        private void UpdateBadge()
        {
        }
    }
}
