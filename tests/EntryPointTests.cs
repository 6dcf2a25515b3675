/*
 * Drives the plug-in's EntryPoint as the front host would and checks what comes out. Two things
 * are checked: host log lines, captured from standard output, and HTTP posts to one local listener
 * that both the ELK and Sentry addresses point at. Each test builds an EntryPoint, acts on it and
 * disposes it, then reads the captured lines or the recorded posts.
 */
namespace Plugin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text.Json;
    using System.Threading.Tasks;

    using Resto.Front.Api;

    using Xunit;

    // One class, so the tests run one at a time: they share Serilog's, the host's and Sentry's state.
    public sealed class EntryPointTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> posts = new List<string>();
        private readonly StringWriter hostLog = new StringWriter();
        private readonly Guid terminalId = Guid.NewGuid();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own listener, post list
        /// and captured log.
        /// </summary>
        public EntryPointTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(Serve);
            Environment.SetEnvironmentVariable("ELK_URL", address + "elk");
            Environment.SetEnvironmentVariable("SENTRY_DSN", address.Replace("//", "//key@") + "56");
            // ConsoleLog writes through Console.WriteLine, so every host log line lands in
            // hostLog.
            Console.SetOut(hostLog);
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = new HostOperations(
                new Terminal { Id = terminalId, Name = "Till 1" },
                new Restaurant { Name = "Cafe One", DepartmentCode = "D-17" });
        }

        public void Dispose() => listener.Close();

        /// <summary>
        /// The output ends in a newline, which leaves a final empty entry, so tests that want the
        /// last line skip empty ones.
        /// </summary>
        private string[] HostLines => hostLog.ToString().Split(Environment.NewLine);

        /// <summary>
        /// Records each request as its path, a space and its body. The loop has no exit of its own
        /// and ends only when an await throws.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var body = context.Request.InputStream;
                // Gzip bodies are unpacked so that the recorded text is plain.
                if (context.Request.Headers["Content-Encoding"] == "gzip")
                {
                    body = new GZipStream(body, CompressionMode.Decompress);
                }

                lock (posts)
                {
                    posts.Add(context.Request.Url.AbsolutePath + " " + new StreamReader(body).ReadToEnd());
                }

                // Answers with an empty status-200 response so the sender is not left waiting.
                context.Response.Close();
            }
        }

        private List<string> Posted(string path)
        {
            lock (posts)
            {
                // Matching on the path plus a space keeps "/elk" from matching "/elkx". An entry
                // "/elk [...]" yields "[...]".
                return posts.Where(p => p.StartsWith(path + " ")).Select(p => p.Substring(path.Length + 1)).ToList();
            }
        }

        /// <summary>
        /// Pushes three entries onto the private stack, the middle one throwing. Dispose must pop
        /// the newest first, log the throw as an error and still reach the older entry.
        /// </summary>
        [Fact]
        public void LoadsThenUnloadsDisposingSubscriptionsNewestFirst()
        {
            var plugin = new EntryPoint();
            Assert.Contains("INFO SailPlay plugin iiko-sailplay 2.0.0.662993010 (dev) started on terminal Till 1", HostLines);

            var disposed = new List<string>();
            var subscriptions = (Stack<IDisposable>)typeof(EntryPoint)
                .GetField("subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            subscriptions.Push(new Subscription(() => disposed.Add("older")));
            subscriptions.Push(new Subscription(() => throw new InvalidOperationException("broken subscription")));
            subscriptions.Push(new Subscription(() => disposed.Add("newest")));
            plugin.Dispose();

            Assert.Equal(new[] { "newest", "older" }, disposed);
            Assert.Contains(HostLines, l => l.StartsWith("ERROR broken subscription System.InvalidOperationException"));
            Assert.Equal("INFO Plugin stopped.", HostLines.Last(l => l != ""));
        }

        /// <summary>
        /// Fatal and Error must both reach the host's Error call, with the exception text after the
        /// message when there is one.
        /// </summary>
        [Fact]
        public void WritesEachLevelToTheMatchingHostLogCall()
        {
            var plugin = new EntryPoint();
            Serilog.Log.Error(new InvalidOperationException("cause"), "error with exception");
            Serilog.Log.Error("error without exception");
            Serilog.Log.Information("information");
            Serilog.Log.Warning("warning");
            Serilog.Log.Fatal(new InvalidOperationException("crash"), "fatal");
            plugin.Dispose();

            Assert.Contains(HostLines, l => l.StartsWith("ERROR error with exception System.InvalidOperationException: cause"));
            Assert.Contains("ERROR error without exception", HostLines);
            Assert.Contains("INFO information", HostLines);
            Assert.Contains("WARN warning", HostLines);
            Assert.Contains(HostLines, l => l.StartsWith("ERROR fatal System.InvalidOperationException: crash"));
        }

        /// <summary>
        /// Posts are read only after Dispose, so events must have reached ELK by then. Each body is
        /// a JSON array, and every event needs all four release properties.
        /// </summary>
        [Fact]
        public void PostsEnrichedEventsToElk()
        {
            new EntryPoint().Dispose();

            var events = Posted("/elk").SelectMany(p => JsonDocument.Parse(p).RootElement.EnumerateArray()).ToList();
            Assert.Contains(events, e => e.GetProperty("RenderedMessage").GetString().EndsWith("started on terminal Till 1"));
            Assert.All(events, e =>
            {
                var properties = e.GetProperty("Properties");
                Assert.Equal("iiko-sailplay", properties.GetProperty("ProjectName").GetString());
                Assert.Equal("plugin", properties.GetProperty("SourceName").GetString());
                Assert.Equal("2.0.0.662993010", properties.GetProperty("ReleaseVersion").GetString());
                Assert.Equal("dev", properties.GetProperty("ReleaseType").GetString());
            });
        }

        /// <summary>
        /// The envelope must hold the error, the earlier start message as a breadcrumb, and tags
        /// for the release, terminal and restaurant.
        /// </summary>
        [Fact]
        public void SendsErrorsToSentryWithHostTagsAndEarlierEventsAsBreadcrumbs()
        {
            var plugin = new EntryPoint();
            Serilog.Log.Error("payment failed");
            plugin.Dispose();

            var envelope = string.Join("\n", Posted("/api/56/envelope/"));
            Assert.Contains("payment failed", envelope);
            Assert.Matches("\"breadcrumbs\".*started on terminal Till 1", envelope);
            foreach (var tag in new[]
            {
                "\"ProjectName\":\"iiko-sailplay\"", "\"SourceName\":\"plugin\"",
                "\"ReleaseVersion\":\"2.0.0.662993010\"", "\"ReleaseType\":\"dev\"",
                $"\"TerminalId\":\"{terminalId}\"", "\"TerminalName\":\"Till 1\"",
                "\"RestaurantName\":\"Cafe One\"", "\"DepartmentCode\":\"D-17\"",
            })
            {
                Assert.Contains(tag, envelope);
            }
        }

        /// <summary>
        /// With both host calls throwing, constructing must not throw. The failure is logged, no
        /// start line appears, and Dispose still ends with the stopped line.
        /// </summary>
        [Fact]
        public void StartFailureGoesToTheHostLogAndUnloadStillWorks()
        {
            PluginContext.Operations = new BrokenOperations();

            var plugin = new EntryPoint();
            Assert.Contains(HostLines, l => l.StartsWith("ERROR host is down System.InvalidOperationException"));
            Assert.DoesNotContain(HostLines, l => l.Contains("started"));

            plugin.Dispose();
            Assert.Equal("INFO Plugin stopped.", HostLines.Last(l => l != ""));
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action dispose;

            public Subscription(Action dispose) => this.dispose = dispose;

            public void Dispose() => dispose();
        }

        private sealed class BrokenOperations : IOperationService
        {
            public Terminal GetHostTerminal() => throw new InvalidOperationException("host is down");

            public Restaurant GetHostRestaurant() => throw new InvalidOperationException("host is down");
        }
    }
}
