/*
 * Registers the program's background tasks with Windows. Each task's name is also its entry-point
 * class name in WinStoreTasks and its key in Triggers. RegisterTaskIfNeeded adds a registration
 * only when no task of that name exists, so repeated calls keep one registration per name.
 * ReregisterTaskAsync instead drops every registration of that name and makes a fresh one. The
 * first-run and reregister paths ask for background access first. The access status is only
 * logged, so registration goes ahead whatever it says.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using WinStore.Instrumentation;

namespace WinStore.Helpers
{
    /// <summary>
    /// Registers the program's trigger tasks, one registration a task, named after the task's class.
    /// </summary>
    public static class TaskRegistrar
    {
        /// <summary>
        /// TimeTrigger takes minutes, so 24 × 60 = 1440 gives a daily period.
        /// </summary>
        private const uint OneDayInMinutes = 24 * 60;

        /// <summary>
        /// Held as factories, so each registration gets its own trigger object. TileUpdateTask runs
        /// every 60 minutes, and the PIN lock task runs on SIM lock state changes.
        /// </summary>
        private static readonly Dictionary<string, Func<IBackgroundTrigger>> Triggers = new Dictionary<string, Func<IBackgroundTrigger>>
        {
            { "TileUpdateTask", () => new TimeTrigger(60, false) },
            { "MODiscoveryTask2", () => new TimeTrigger(OneDayInMinutes, false) },
            { "OemDiscoveryTask", () => new TimeTrigger(OneDayInMinutes, false) },
            { "StoreConfigurationTask", () => new TimeTrigger(OneDayInMinutes, false) },
            { "UICCPinLockStateChangeTask", () => new MobileBroadbandPinLockStateChangeTrigger() },
        };

        public static void RegisterBackgroundTasksIfNeeded()
        {
            foreach (string name in Triggers.Keys)
            {
                RegisterTaskIfNeeded(name);
            }
        }

        public static async Task RegisterFirstRunTasks()
        {
            await RequestAccessAsync();
            RegisterBackgroundTasksIfNeeded();
        }

        public static Task ReregisterMODiscoveryTask()
        {
            return ReregisterTaskAsync("MODiscoveryTask2");
        }

        public static Task ReregisterOemDiscoveryTask()
        {
            return ReregisterTaskAsync("OemDiscoveryTask");
        }

        internal static void RegisterTaskIfNeeded(string name)
        {
            // Matching is by name alone, so an existing registration with a different trigger is
            // kept as it is.
            if (!BackgroundTaskRegistration.AllTasks.Values.Any(task => task.Name == name))
            {
                RegisterTask(name);
            }
        }

        private static async Task ReregisterTaskAsync(string name)
        {
            await RequestAccessAsync();
            foreach (BackgroundTaskRegistration task in BackgroundTaskRegistration.AllTasks.Values.Where(task => task.Name == name))
            {
                task.Unregister(true);
            }
            RegisterTask(name);
        }

        private static async Task RequestAccessAsync()
        {
            BackgroundAccessStatus status = await BackgroundExecutionManager.RequestAccessAsync();
            Log.LogInformation("Background access: {0}", status);
        }

        private static void RegisterTask(string name)
        {
            BackgroundTaskBuilder builder = new BackgroundTaskBuilder();
            builder.Name = name;
            builder.TaskEntryPoint = "WinStoreTasks." + name;
            // A name missing from Triggers throws KeyNotFoundException here, before anything is
            // registered.
            builder.SetTrigger(Triggers[name]());
            builder.Register();
            Log.LogInformation("Registered {0}", name);
        }
    }
}
