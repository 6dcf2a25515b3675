/*
 * Connects the plugin to the iiko Front host. The constructor sets up Serilog and the SailPlay
 * plugin context, initializes the view session, and then starts the plugin with a shared stack of
 * subscriptions. Dispose undoes this in roughly reverse order. The subscriptions stack is the
 * state the two share: it is passed to SailPlayPlugin.Plugin.Run and emptied in Dispose. Errors in
 * either direction go to the host log and are not rethrown.
 */
namespace Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    
    using Awesome.Iiko.ViewSession;
    
    using Resto.Front.Api;
    using Resto.Front.Api.Attributes;
    
    using Serilog;

    using Plugin.Extensions;

    using PluginContext = Resto.Front.Api.PluginContext;

    /// <summary>
    /// Модуль плагина
    /// </summary>
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Стэк подписок
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;
        
        /// <summary>
        /// EntryPoint
        /// </summary>
        public EntryPoint()
        {
            // Created before the try so that Dispose can still empty it even when startup fails
            // part-way.
            subscriptions = new Stack<IDisposable>();
            try
            {
                // Logger and context setup come first, so an exception here skips both the view
                // session initialization and Run.
                InitializeComponents();
                
                ViewSession.Initialize();
                SailPlayPlugin.Plugin.Run(
                    subscriptions,
                    Consts.ProjectName,
                    Consts.ReleaseType,
                    Consts.ReleaseVersion);
            }
            catch (Exception e)
            {
                // Errors go to the host log rather than Serilog, because the Serilog logger may
                // not be configured yet. The exception is swallowed, so the host still gets a
                // plugin instance.
                PluginContext.Log.Error(e.Message, e);
            }
        }
        
        /// <summary>
        /// Инициализация компонентов
        /// </summary>
        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }
        
        /// <summary>
        /// Инициализация логгера 
        /// </summary>
        private static void InitializeLogger()
        {
            // The ELK_URL and SENTRY_DSN environment variables override the constants when they
            // are set, and every event is also copied to the host log through IikoSink.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Http(Environment.GetEnvironmentVariable("ELK_URL") ?? Consts.ElkUrl, queueLimitBytes: null)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? Consts.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 100;
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    // Information and above become Sentry breadcrumbs, but only Error or Fatal
                    // events are sent to Sentry.
                    item.MinimumEventLevel = Serilog.Events.LogEventLevel.Error;
                    item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    item.DefaultTags.Add("SourceName", Consts.SourceName);
                    item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                    // Tags come from querying the host terminal and restaurant, so
                    // PluginContext.Operations must already be usable here.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }
        
        /// <summary>
        /// Добавляет iiko теги
        /// </summary>
        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The plugin is stopped before its subscriptions are released. A COM object
                // already detached from the host is ignored silently.
                SailPlayPlugin.Plugin.Stop();
            }
            catch (InvalidComObjectException)
            {
                //ignore
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
            
            // Subscriptions are popped last-in-first-out, each in its own try, so one failure does
            // not leave the rest undisposed.
            while (subscriptions.Any())
            {
                try
                {
                    subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                    //ignore
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushes buffered Serilog sinks such as HTTP and Sentry, which is why the final
            // message goes straight to the host log.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
