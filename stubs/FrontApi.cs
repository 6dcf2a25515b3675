// Stand-in for the front host's plug-in API (Resto.Front.Api), which is not served: only what the
// plug-in calls, and the host's side of it (a log to standard output, operations that return the
// terminal and restaurant they are given). The licence attribute holds its id and checks nothing.
namespace Resto.Front.Api
{
    using System;

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Error(string message);

        void Error(string message, Exception exception);

        void Warn(string message);

        void Info(string message);
    }

    public interface IOperationService
    {
        Terminal GetHostTerminal();

        Restaurant GetHostRestaurant();
    }

    public sealed class Terminal
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public sealed class Restaurant
    {
        public string Name { get; set; }

        public string DepartmentCode { get; set; }
    }

    // Set by the host before it creates a plug-in.
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }
    }

    // The host's log: each call one line, level, message and the exception where there is one.
    public sealed class ConsoleLog : ILog
    {
        public void Error(string message) => Write("ERROR", message, null);

        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        public void Warn(string message) => Write("WARN", message, null);

        public void Info(string message) => Write("INFO", message, null);

        private static void Write(string level, string message, Exception exception) =>
            Console.WriteLine($"{level} {message} {exception}".TrimEnd());
    }

    public sealed class HostOperations : IOperationService
    {
        private readonly Terminal terminal;
        private readonly Restaurant restaurant;

        public HostOperations(Terminal terminal, Restaurant restaurant)
        {
            this.terminal = terminal;
            this.restaurant = restaurant;
        }

        public Terminal GetHostTerminal() => terminal;

        public Restaurant GetHostRestaurant() => restaurant;
    }
}

namespace Resto.Front.Api.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
