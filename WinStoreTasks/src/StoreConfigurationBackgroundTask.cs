/*
 * App service background task that answers a request from a client connecting under the name
 * microsoft-storeconfig. Run takes a task deferral and subscribes to the connection's requests.
 * OnRequestReceived reads a Command string and runs OEM discovery, a billing token request or an
 * MO freshness check, or reads configuration values, then sends a reply. Either the reply or a
 * cancellation completes the shared task deferral.
 */
namespace WinStoreTasks
{
    using System;
    using Windows.ApplicationModel.AppService;
    using Windows.ApplicationModel.Background;
    using Windows.Foundation.Collections;
    using WinStore.Instrumentation;
    using WinStore.MOBilling;
    using WinStore.MODiscovery;
    using WinStore.OemDiscovery;

    internal sealed class StoreConfigurationBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// Taken in Run and completed by OnRequestReceived or OnCanceled, whichever runs.
        /// </summary>
        BackgroundTaskDeferral _serviceDeferral;
        AppServiceConnection _appServiceConnection;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            taskInstance.Canceled += this.OnCanceled;

            // The task deferral is held until the first request is answered or the task is
            // cancelled, keeping the connection open; for any other trigger only the cancellation
            // completes it.
            _serviceDeferral = taskInstance.GetDeferral();
            Log.LogInformation("StoreConfigurationTask fired, Suspend Count={0}", taskInstance.SuspendedCount);

            // For other triggers TriggerDetails is not an AppServiceTriggerDetails, so the as cast
            // yields null and no connection is kept.
            var details = taskInstance.TriggerDetails as AppServiceTriggerDetails;
            if (details != null && details.Name == "microsoft-storeconfig")
            {
                // Apps with Service capabilities are wholely responsible for the task (including lifetime)
                _appServiceConnection = details.AppServiceConnection;
                _appServiceConnection.RequestReceived += this.OnRequestReceived;
            }
        }

        private async void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // The request deferral keeps the request open across the awaits below until the
            // response has been sent.
            var argsDeferral = args.GetDeferral();

            var returnValue = new ValueSet();
            var messageFromClient = args.Request.Message;
            string command = null;

            // A missing message or a missing Command key leaves command null. Null falls to the
            // default branch and is echoed back as UnknownCommand with a null value.
            if ((messageFromClient != null) && messageFromClient.ContainsKey("Command"))
            {
                command = messageFromClient["Command"] as string;
            }

            switch (command)
            {
                case "OEMDiscovery":
                    await OemDiscoveryController.RunAsync();
                    break;

                case "Purchase":
                    {
                        object temp;
                        // If PIID is absent, TryGetValue leaves temp null. A non-string value also
                        // becomes null through the as cast, and that null is passed on.
                        messageFromClient.TryGetValue("PIID", out temp);
                        await BillingToken.SendRequestIfNeededAsync(temp as string);
                        break;
                    }

                // Only this command fills the response. The other known commands reply with an
                // empty ValueSet once their awaited work ends.
                case "GetConfiguration":
                    returnValue.Add("MOID", WinStore.Core.Configuration.StoreConfiguration.Moid);
                    returnValue.Add("OEMID", WinStore.Core.Configuration.StoreConfiguration.Oemid);
                    returnValue.Add("SCMID", WinStore.Core.Configuration.StoreConfiguration.Scmid);
                    returnValue.Add("DeviceFamily", WinStore.Core.Configuration.StoreConfiguration.DeviceFamily);
                    returnValue.Add("DeviceFamilyVersion", WinStore.Core.Configuration.StoreConfiguration.DeviceFamilyVersion);
                    returnValue.Add("Architecture", WinStore.Core.Configuration.StoreConfiguration.Architecture);
                    returnValue.Add("Hardware", WinStore.Core.Configuration.StoreConfiguration.Hardware);
                    returnValue.Add("UpdateDownloadLimit", WinStore.Core.Configuration.StoreConfiguration.UpdateDownloadLimit);
                    returnValue.Add("AppDownloadLimit", WinStore.Core.Configuration.StoreConfiguration.AppDownloadLimit);
                    break;

                case "MODiscovery":
                    await MODiscoveryController.EnsureFreshnessAsync(true);
                    break;

                default:
                    returnValue.Add("UnknownCommand", command);
                    break;
            }

            await args.Request.SendResponseAsync(returnValue);
            argsDeferral.Complete();

            // The response is sent and the request deferral completed before the task deferral is
            // released.
            _serviceDeferral.Complete();
        }

        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            Log.LogWarning("Asked to cancel. Suspended Count={0} Reason={1}", sender.SuspendedCount, reason);
            // Releases the task deferral on cancellation, whether or not a request has arrived.
            _serviceDeferral.Complete();
        }
    }
}
