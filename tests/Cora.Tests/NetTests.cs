/*
 * Tests the network helpers against a short-lived HTTP server on the loopback address. Serve
 * answers a fixed sequence of requests with JSON bodies, which drives UpdateChecker and
 * NetUtils.GetObjectFromRemoteJson. Other tests check that transfers given an already cancelled
 * token give nothing and that a log line keeps its fields through the formatter's round trip.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanlefen;
using Lanlefen.Logging;
using Lanlefen.Updates;
using Xunit;

namespace Cora.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Serves the bodies as JSON on 127.0.0.1, one a request in order, and returns the address.
        /// </summary>
        private static Uri Serve(params object[] bodies)
        {
            // A TcpListener on port 0 lets the OS pick a free port, which is read and released for
            // the HttpListener prefix; another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var prefix = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Each body answers exactly one request, in order; after the last the listener stops,
            // so a further request fails, and if fewer requests come the task stays blocked in
            // GetContext.
            Task.Run(() =>
            {
                foreach (var body in bodies)
                {
                    var context = listener.GetContext();
                    // No keep-alive and an exact length let the client read the whole body and end
                    // the connection, so each request arrives as its own context.
                    context.Response.KeepAlive = false;
                    var json = new MemoryStream();
                    new DataContractJsonSerializer(body.GetType()).WriteObject(json, body);
                    context.Response.ContentLength64 = json.Length;
                    context.Response.OutputStream.Write(json.ToArray(), 0, (int)json.Length);
                    context.Response.Close();
                }
                listener.Stop();
            });
            // The listener answers every path under the prefix; index.json is only the name
            // clients ask for.
            return new Uri(prefix + "index.json");
        }

        private static UpdateIndex IndexWith(Version version, string location)
        {
            // Each index holds an old 0.1 entry ahead of the entry under test.
            return new UpdateIndex { Updates = new[] { new UpdateInfo { UpdateVersion = new Version(0, 1), UpdateLocationUri = new Uri("http://127.0.0.1/old") },
                new UpdateInfo { UpdateVersion = version, UpdateLocationUri = new Uri(location) } } };
        }

        [Fact]
        public void UpdateCheckerFindsANewerVersionOnly()
        {
            var appVersion = Assembly.GetEntryAssembly().GetName().Version;
            UpdateInfo update;

            // Two indexes are served, one per request: the first offers the next major version
            // above the entry assembly's, the second only 0.2, so the test expects the first
            // IsUpdateAvailable call to find an update and the second, reading the next index,
            // none.
            var index = Serve(IndexWith(new Version(appVersion.Major + 1, 0), "http://127.0.0.1/new"), IndexWith(new Version(0, 2), "http://127.0.0.1/older"));

            using (var checker = new UpdateChecker(index))
            {
                Assert.True(checker.IsUpdateAvailable(out update));
                Assert.Equal(new Uri("http://127.0.0.1/new"), update.UpdateLocationUri);
                Assert.False(checker.IsUpdateAvailable(out update));
            }
        }

        [Fact]
        public void NetUtilsReadsRemoteJson()
        {
            var served = new BannerIndex();
            served.Banners.Add(new BannerItem { ImageUri = new Uri("http://127.0.0.1/a.png"), TargetUri = new Uri("http://127.0.0.1/") });

            var read = NetUtils.GetObjectFromRemoteJson<BannerIndex>(Serve(served), null, CancellationToken.None);

            Assert.Equal(new Uri("http://127.0.0.1/a.png"), Assert.Single(read.Banners).ImageUri);
        }

        [Fact]
        public void TransfersCancelledBeforeTheStartGiveNothing()
        {
            // The token is cancelled from creation and no server is started for these addresses,
            // so List must give an empty result and the upload null from the token alone.
            var cancelled = new CancellationToken(true);
            Assert.Empty(NetUtils.Ftp.List(new Uri("ftp://localhost/plates"), new NetworkCredential(), cancelled));
            Assert.Null(NetUtils.SerializeJsonAndUpload(new BannerIndex(), new Uri("http://localhost/banners"), null, cancelled));
        }

        [Fact]
        public void LogLinesRoundTrip()
        {
            // The message holds a semicolon, a newline and spaces; the expected "a b c" requires
            // all of them to end up as single spaces, so the line splits on ";" with the message
            // at index 2 and the message name at index 1.
            var line = BinaryLogFormatter.FormatForEncryption(SystemLogMessage.Action_ResetUI, "a;b \n c");
            var fields = BinaryLogFormatter.FormatAfterDecryption(line).Split(';');
            Assert.Equal("Action_ResetUI", fields[1]);
            Assert.Equal("a b c", fields[2]);
        }
    }
}
