using System.Net;

namespace WinStore.Network
{
    /// <summary>
    /// The status and body of a web service's answer.
    /// </summary>
    public sealed class HttpResponse
    {
        public HttpResponse(HttpStatusCode statusCode, string body)
        {
            StatusCode = statusCode;
            Body = body;
        }

        public HttpStatusCode StatusCode { get; }

        public string Body { get; }
    }
}
