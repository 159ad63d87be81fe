/*
 * Checks that the URL cache serves a file it does not yet hold by fetching it in the background. A
 * local HttpListener answers one request with 100000 seeded random bytes. The first GetData
 * returns null and starts the download. The URLUpdated event signals when the download is done,
 * after which GetData returns the same bytes. The cache's temporary directory and the listener are
 * removed in the finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using alroVel.Cache;
using Xunit;

namespace alroVel.Tests
{
    public class CacheTests
    {
        [Fact]
        public void UrlCacheDownloadsInTheBackgroundAndServesTheFile()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
            // the port number can be handed to HttpListener.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            byte[] body = new byte[100000];
            // The fixed seed gives the same body on every run.
            new Random(5).NextBytes(body);
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // Only one request is ever answered, so the cache must fetch the URL once. A second
            // request would wait unanswered.
            http.BeginGetContext(ar =>
            {
                var ctx = http.EndGetContext(ar);
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);

            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alroVelCache" + Guid.NewGuid().ToString("N")));
            try
            {
                var cache = new dravivioURLCache(dir);
                var updated = new ManualResetEventSlim();
                GenericValueAction<dravivioURLCacheItem> onUpdated = item => updated.Set();
                cache.URLUpdated += onUpdated;
                string url = "http://127.0.0.1:" + port + "/avatar.png";

                // The file is not cached yet, so this call returns null and starts the download.
                Assert.Null(cache.GetData(url));
                // This waits up to 10 s for URLUpdated before reading the cached bytes.
                Assert.True(updated.Wait(10000));
                Assert.Equal(body, cache.GetData(url));
            }
            finally
            {
                http.Stop();
                dir.Delete(true);
            }
        }
    }
}
