// Stand-in for Windows.ApplicationModel.AppService and the Windows.Foundation types it uses: one app service
// connection, on which a client's SendMessageAsync raises RequestReceived on the service's side and completes
// with the ValueSet that the service sends back.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceTriggerDetails
    {
        public AppServiceTriggerDetails(string name, AppServiceConnection appServiceConnection)
        {
            Name = name;
            AppServiceConnection = appServiceConnection;
        }

        public string Name { get; }
        public AppServiceConnection AppServiceConnection { get; }
    }

    public sealed class AppServiceConnection
    {
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        // The client's side: the service answers through AppServiceRequest.SendResponseAsync.
        public async Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var request = new AppServiceRequest(message);
            RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(request));
            return new AppServiceResponse(await request.Response.Task);
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request) => Request = request;

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral() => new AppServiceDeferral();
    }

    public sealed class AppServiceRequest
    {
        internal readonly TaskCompletionSource<ValueSet> Response = new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal AppServiceRequest(ValueSet message) => Message = message;

        public ValueSet Message { get; }

        public Task SendResponseAsync(ValueSet message)
        {
            Response.TrySetResult(message);
            return Task.CompletedTask;
        }
    }

    // The request stays open until the service answers; completing the deferral has nothing more to release here.
    public sealed class AppServiceDeferral
    {
        public void Complete()
        {
        }
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(ValueSet message) => Message = message;

        public ValueSet Message { get; }
    }
}
