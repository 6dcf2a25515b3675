/*
 * Writes the plug-in's start and stop lines to the static Serilog logger. Run reads the terminal
 * from SailPlayPlugin.PluginContext, so PluginContext.Initialize must run first, or reading the
 * terminal's name throws.
 */
namespace SailPlayPlugin
{
    using System;
    using System.Collections.Generic;

    using Serilog;

    /// <summary>
    /// Плагин SailPlay
    /// </summary>
    public static class Plugin
    {
        /// <summary>
        /// Запуск плагина
        /// </summary>
        public static void Run(
            Stack<IDisposable> subscriptions,
            string projectName,
            string releaseType,
            string releaseVersion)
        {
            // The :l format writes string values without the quotes Serilog otherwise adds, so the
            // line shows Till 1 rather than "Till 1".
            Log.Information(
                "SailPlay plugin {ProjectName:l} {ReleaseVersion:l} ({ReleaseType:l}) started on terminal {TerminalName:l}",
                projectName,
                releaseVersion,
                releaseType,
                PluginContext.Terminal.Name);
        }

        /// <summary>
        /// Остановка плагина
        /// </summary>
        public static void Stop()
        {
            Log.Information("SailPlay plugin stopped");
        }
    }
}
