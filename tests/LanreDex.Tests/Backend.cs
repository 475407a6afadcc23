/*
 * Runs the backend server in-process for the tests. StartAsync finds a free loopback port by
 * binding a listener to port 0 and reading the port it was given. It then releases the port and
 * starts the server on that address. Test posts to the server's test-only routes.
 */
extern alias backend;

using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using backend::LanreDex.Backend;
using Microsoft.AspNetCore.Builder;

namespace LanreDex.Tests
{
    /// <summary>
    /// The backend stand-in, started in-process on a free loopback port.
    /// </summary>
    public sealed class Backend : IAsyncDisposable
    {
        readonly WebApplication app;

        Backend(string url)
        {
            Url = url;
            // "--urls" passed as command-line arguments sets the address ASP.NET Core listens on.
            app = BackendServer.Create(new[] { "--urls", url });
        }

        public string Url { get; }

        public static async Task<Backend> StartAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var backend = new Backend($"http://127.0.0.1:{port}");
            await backend.app.StartAsync();
            return backend;
        }

        /// <summary>Calls one of the stand-in's test-only routes.</summary>
        public async Task<string> Test(string path)
        {
            using var client = new HttpClient();
            var response = await client.PostAsync(Url + path, null);
            // EnsureSuccessStatusCode throws HttpRequestException on any non-2xx reply, so a
            // failing test route fails the calling test.
            return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }

        public async ValueTask DisposeAsync() => await app.DisposeAsync();
    }
}
