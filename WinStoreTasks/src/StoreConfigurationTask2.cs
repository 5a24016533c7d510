/*
 * Answers app service requests made over the "microsoft-storeconfig" connection. Run keeps the
 * task deferral and hooks the request handler. OnRequestReceived reads the "Command" string, then
 * does one of these: starts OEM discovery, runs MO discovery, or copies StoreConfiguration values
 * into the reply. It then sends the reply and completes both deferrals. OnCanceled logs the reason
 * and completes the task deferral.
 */
using System;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using WinStore.Core.Configuration;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.MODiscovery;
using WinStore.OemDiscovery;

namespace WinStoreTasks
{
    public sealed class StoreConfigurationTask2 : IBackgroundTask
    {
        /// <summary>
        /// Shared by Run, OnRequestReceived and OnCanceled, which each complete it on their own
        /// path.
        /// </summary>
        private BackgroundTaskDeferral _serviceDeferral;
        /// <summary>
        /// Kept in a field so the connection and its RequestReceived handler stay referenced while
        /// the task runs.
        /// </summary>
        private AppServiceConnection _appServiceConnection;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            taskInstance.Canceled += OnCanceled;
            // The deferral is kept in a field and completed only after a request is answered or the
            // task is cancelled, so the task lives until then.
            _serviceDeferral = taskInstance.GetDeferral();
            Log.LogInformation("StoreConfigurationTask fired, Suspend Count={0}", taskInstance.SuspendedCount);
            AppServiceTriggerDetails appServiceTrigger = taskInstance.TriggerDetails as AppServiceTriggerDetails;

            // Only connections for the "microsoft-storeconfig" service get a request handler; any
            // other trigger leaves the deferral to the cancellation.
            if (null != appServiceTrigger && appServiceTrigger.Name == "microsoft-storeconfig")
            {
                _appServiceConnection = appServiceTrigger.AppServiceConnection;
                _appServiceConnection.RequestReceived += OnRequestReceived;
            }
        }

        private async void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // The request deferral keeps the request open across the awaits below, until the
            // response has been sent.
            AppServiceDeferral appServiceDeferral = args.GetDeferral();
            ValueSet response = new ValueSet();
            ValueSet request = args.Request.Message;
            string command = null;

            // If the message is null, has no "Command" key, or holds a value that is not a string,
            // command stays null and reaches the default case.
            if ((null != request) && request.ContainsKey("Command"))
            {
                command = request["Command"] as string;
            }

            switch (command)
            {
                case "OEMDiscovery":
                    // The discovery commands add nothing to the response, so the caller gets an
                    // empty ValueSet once the work finishes.
                    await OemDiscoveryController.RunAsync();
                    break;
                case "GetConfiguration":
                    // Each StoreConfiguration property is copied under a fixed key, so callers
                    // read the reply by these names.
                    response.Add("MOID", StoreConfiguration.Moid);
                    response.Add("OEMID", StoreConfiguration.Oemid);
                    response.Add("SCMID", StoreConfiguration.Scmid);
                    response.Add("DeviceFamily", StoreConfiguration.DeviceFamily);
                    response.Add("DeviceFamilyVersion", StoreConfiguration.DeviceFamilyVersion);
                    response.Add("Architecture", StoreConfiguration.Architecture);
                    response.Add("Hardware", StoreConfiguration.Hardware);
                    response.Add("UpdateDownloadLimit", StoreConfiguration.UpdateDownloadLimit);
                    response.Add("AppDownloadLimit", StoreConfiguration.AppDownloadLimit); 
                    break;
                case "MODiscovery":
                    await MODiscoveryController.EnsureFreshnessAsync(true);
                    break;
                default:
                    // Echoes the unrecognised command back so the caller can tell it was not
                    // handled.
                    response.Add("UnknownCommand", command);
                    break;
            }

            // The response goes out first, and only then are the request deferral and the task
            // deferral completed.
            await args.Request.SendResponseAsync(response);
            appServiceDeferral.Complete();
            _serviceDeferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Reason={0}", reason);    
            // Completing the deferral here ends a task that never got a request, such as one
            // started by some other trigger.
            _serviceDeferral.Complete();
        }
    }
}
