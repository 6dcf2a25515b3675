/*
 * Adds a WriteTo.IikoSink() option to Serilog configuration that forwards log events to the iiko
 * Front host log.
 */
namespace Plugin.Extensions
{
    using System;

    using Plugin.LogEventSinks;

    using Serilog;
    using Serilog.Configuration;
    using Serilog.Events;

    /// <summary>
    /// Методы расширения для конфигурации logger
    /// </summary>
    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// IikoSink
        /// </summary>
        public static LoggerConfiguration IikoSink(
            this LoggerSinkConfiguration loggerConfiguration,
            IFormatProvider formatProvider = null)
        {
            // Registered at Verbose so that no level filtering happens at this sink, and a null
            // format provider leaves message rendering to default formatting.
            return loggerConfiguration.Sink(new IikoSink(formatProvider), LogEventLevel.Verbose);
        }
    }
}
