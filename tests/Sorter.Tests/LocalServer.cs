/*
 * Serves an in-memory map from paths to bytes over HTTP for the download tests. The constructor
 * finds a free loopback port by opening a TcpListener on port 0, then starts the HttpListener on
 * that address. It runs Serve in the background, which answers requests one at a time until
 * Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sorter.Tests
{
    /// <summary>
    /// Serves the files it is given, as text/html, on 127.0.0.1; any other path is not found.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public readonly string Address;

        public LocalServer()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();

                // Keys have no leading slash, so a request for "/versions" matches the key
                // "versions". AbsolutePath also leaves out any query string.
                if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var body))
                {
                    context.Response.ContentType = "text/html";
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
