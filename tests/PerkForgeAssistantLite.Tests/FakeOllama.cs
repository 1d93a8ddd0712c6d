/*
 * Stands in for the model server in tests: an HttpListener on a loopback port answers requests
 * with one fixed JSON body that holds the reply given to the constructor. The constructor starts
 * the listener and a background loop that is not awaited. The loop keeps the last request's path
 * and parsed JSON body for the test to inspect, and Dispose closes the listener, which ends the
 * loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace PerkForgeAssistantLite.Tests
{
    // Answers in the model's place on a free loopback port and keeps the last request it got.
    internal sealed class FakeOllama : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _reply;

        public FakeOllama(string reply)
        {
            _reply = reply;
            Address = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            _ = ServeAsync();
        }

        public string Address { get; }

        public string? LastPath { get; private set; }

        public JsonElement LastRequest { get; private set; }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port, and the listener is stopped at once so
            // that port can be bound again elsewhere.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
                {
                    return;
                }

                LastPath = context.Request.Url?.AbsolutePath;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    LastRequest = JsonDocument.Parse(await reader.ReadToEndAsync()).RootElement;
                }

                var body = JsonSerializer.SerializeToUtf8Bytes(new { response = _reply });
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
