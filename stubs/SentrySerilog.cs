// Stand-in for the Sentry.Serilog package, which is not served: a Serilog sink that hands events on
// to the Sentry SDK (the Sentry package), as events from MinimumEventLevel and as breadcrumbs from
// MinimumBreadcrumbLevel; disposing the logger closes and flushes the SDK.
namespace Sentry.Serilog
{
    using System;

    using global::Serilog.Core;
    using global::Serilog.Events;

    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions options;
        private readonly IDisposable sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            this.options = options;
            sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= options.MinimumEventLevel)
            {
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception)
                {
                    Message = message,
                    Level = (SentryLevel)Math.Max(0, (int)logEvent.Level - 1),
                });
            }
            else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: (BreadcrumbLevel)Math.Max(-1, (int)logEvent.Level - 2));
            }
        }

        public void Dispose() => sdk.Dispose();
    }
}

namespace Serilog
{
    using System;

    using Sentry.Serilog;
    using Serilog.Configuration;

    public static class SentrySinkExtensions
    {
        // Runs configure at once, so an exception from it leaves no logger built.
        public static LoggerConfiguration Sentry(
            this LoggerSinkConfiguration writeTo,
            Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return writeTo.Sink(new SentrySink(options));
        }
    }
}
