namespace Plugin.LogEventSinks
{
    using System;

    using Resto.Front.Api;

    using Serilog.Core;
    using Serilog.Events;

    /// <summary>
    /// iiko sink
    /// </summary>
    public class IikoSink : ILogEventSink
    {
        /// <summary>
        /// Format data
        /// </summary>
        private readonly IFormatProvider _formatProvider;

        /// <summary>
        /// constructor
        /// </summary>
        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }
        
        /// <summary>
        /// Emit
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            // A null format provider uses the current culture when rendering.
            var message = logEvent.RenderMessage(_formatProvider);

            // Error and Fatal map to the host's Error; Verbose, Debug and Warning all go to Warn.
            if (logEvent.Level >= LogEventLevel.Error)
            {
                // The exception is passed only when there is one, so the host gets just the
                // message otherwise.
                if (logEvent.Exception != null)
                {
                    PluginContext.Log.Error(message, logEvent.Exception);
                }
                else
                {
                    PluginContext.Log.Error(message);
                }
            }
            else if (logEvent.Level == LogEventLevel.Information)
            {
                PluginContext.Log.Info(message);
            }
            else
            {
                PluginContext.Log.Warn(message);
            }
        }
    }
}
