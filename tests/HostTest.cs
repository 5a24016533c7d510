/*
 * Gives each test a fresh temporary folder served over HTTP by a FileServer, whose URL is stored
 * in the "NexusRoot" local setting. It also wipes three settings containers, all background task
 * registrations and the app tile, and sends console output to a private writer. Tests place files
 * with Serve, run tasks with RunAsync or AskAsync, and read the captured text through Output.
 * Dispose stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Stubs;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Notifications;
using WinStore.Instrumentation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinStoreTasks.Tests
{
    /// <summary>
    /// Each test starts from empty settings, registrations and tile, with the file server over a folder of its own,
    /// and runs tasks through the task host as Windows would.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly FileServer _server;
        private readonly StringWriter _output = new StringWriter();

        protected HostTest()
        {
            _server = new FileServer(_folder);
            ApplicationData.Current.LocalSettings.Values["NexusRoot"] = _server.Url;
            foreach (string name in new[] { "StoreConfiguration", "TaskSettings", "MOBilling" })
            {
                Container(name).Values.Clear();
            }
            foreach (BackgroundTaskRegistration task in BackgroundTaskRegistration.AllTasks.Values)
            {
                // Passing true also cancels any instance of the task that is still running.
                task.Unregister(true);
            }
            TileUpdateManager.CreateTileUpdaterForApplication().Clear();
            // Flushing before the console swap keeps earlier log lines out of this test's output.
            Log.Flush();
            Console.SetOut(_output);
        }

        protected string Output
        {
            get
            {
                // Buffered log entries reach _output only after a flush.
                Log.Flush();
                return _output.ToString();
            }
        }

        protected static ApplicationDataContainer Container(string name)
        {
            return ApplicationData.Current.LocalSettings.CreateContainer(name, ApplicationDataCreateDisposition.Always);
        }

        /// <summary>
        /// Serves the content under that name; null takes the file away.
        /// </summary>
        protected void Serve(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            if (content == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, content);
            }
        }

        protected static void UseStoppedServer()
        {
            // The server is disposed at the end of the block, so the stored URL points to a server
            // that has already stopped.
            using (var stopped = new FileServer(Path.GetTempPath()))
            {
                ApplicationData.Current.LocalSettings.Values["NexusRoot"] = stopped.Url;
            }
        }

        protected static async Task RunAsync(string entryPoint)
        {
            Assert.True(await TaskHost.RunAsync(entryPoint));
        }

        /// <summary>
        /// Starts the task as the "microsoft-storeconfig" app service and sends it one request, as a client would.
        /// </summary>
        protected static async Task<ValueSet> AskAsync(string entryPoint, ValueSet message)
        {
            var connection = new AppServiceConnection();
            // The task starts before the request is sent, and run is awaited only after the
            // response arrives.
            Task<bool> run = TaskHost.RunAsync(entryPoint, new AppServiceTriggerDetails("microsoft-storeconfig", connection));
            AppServiceResponse response = await connection.SendMessageAsync(message);
            Assert.True(await run);
            return response.Message;
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            _server.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
