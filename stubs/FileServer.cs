// Stand-in for the program's web services, which can't be had here: a small file server on a free loopback
// port that answers GET /NAME with the file NAME of one folder, and 404 where there is none.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class FileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public FileServer(string folder)
        {
            _folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = ServeAsync();
        }

        public string Url { get; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                string path = Path.Combine(_folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod == "GET" && File.Exists(path))
                    {
                        byte[] body = await File.ReadAllBytesAsync(path);
                        response.ContentType = "application/json";
                        await response.OutputStream.WriteAsync(body);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
            }
        }

        public void Dispose() => _listener.Close();
    }
}
