/*
 * Tests that the preinstall entry points register the trigger tasks, and that TaskRegistrar keeps
 * one registration for each task name however often it is called.
 */
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using WinStore.Helpers;
using Xunit;

namespace WinStoreTasks.Tests
{
    public class RegistrationTests : HostTest
    {
        /// <summary>
        /// The names are written in the same sorted order that Registered produces, so the two
        /// strings can be compared whole.
        /// </summary>
        private const string AllFive = "MODiscoveryTask2 OemDiscoveryTask StoreConfigurationTask TileUpdateTask UICCPinLockStateChangeTask";

        /// <summary>
        /// A name registered twice would appear twice in this string and fail the equality checks.
        /// </summary>
        private static string Registered => string.Join(" ", BackgroundTaskRegistration.AllTasks.Values.Select(task => task.Name).OrderBy(name => name));

        [Theory]
        [InlineData("WinStoreTasks.PreInstallRegisterBackgroundTask", AllFive)]
        [InlineData("WinStoreTasks.PreInstallRegisterTask2", AllFive)]
        [InlineData("WinStoreTasks.PreInstallRegisterTask", "MODiscoveryTask2 OemDiscoveryTask UICCPinLockStateChangeTask")]
        public async Task PreinstallRegistersTheTriggerTasks(string entryPoint, string expected)
        {
            await RunAsync(entryPoint);

            Assert.Equal(expected, Registered);
            // All three entry points write the same log line.
            Assert.Contains("PreInstallRegisterTask fired", Output);
        }

        [Fact]
        public async Task EachTaskKeepsOneRegistration()
        {
            await TaskRegistrar.RegisterFirstRunTasks();
            var before = BackgroundTaskRegistration.AllTasks.Values.Single(task => task.Name == "OemDiscoveryTask");

            // Registering again and then reregistering OemDiscoveryTask must still leave each of
            // the five names once, while NotSame shows that the OemDiscoveryTask registration was
            // replaced by a new one and not added next to the old one.
            await TaskRegistrar.RegisterFirstRunTasks();
            await TaskRegistrar.ReregisterOemDiscoveryTask();

            Assert.Equal(AllFive, Registered);
            Assert.NotSame(before, BackgroundTaskRegistration.AllTasks.Values.Single(task => task.Name == "OemDiscoveryTask"));
        }
    }
}
